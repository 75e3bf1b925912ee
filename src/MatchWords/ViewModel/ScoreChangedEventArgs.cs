/*
 * Carries the result of one scoring move from SubmitWord: the new total, the move's base score
 * before bonus and multiplier, its final score, the number of cards completed, and the word's
 * length and bingo flag.
 */
using System;
using MatchWords.ViewModel;

namespace MatchWords.ViewModel
{
    public sealed class ScoreChangedEventArgs : EventArgs
    {
        public readonly int TotalScore;
        public readonly int BaseMoveScore;
        public readonly int TotalMoveScore;
        public readonly int ComboCount;
        public readonly int WordLength;
        public readonly bool IsBingo;

        internal ScoreChangedEventArgs (int totalScore, int baseMoveScore, int totalMoveScore, int comboCount, int wordLength, bool isBingo)
        {
            TotalScore = totalScore;
            BaseMoveScore = baseMoveScore;
            TotalMoveScore = totalMoveScore;
            ComboCount = comboCount;
            WordLength = wordLength;
            IsBingo = isBingo;   
        }
    }
}

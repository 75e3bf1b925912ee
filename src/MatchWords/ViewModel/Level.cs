/*
 * Describes one level: bingo and game words stored as indexes into WordLists, plus deck type and
 * stack count. It is filled either by ReadFrom from a serialized object or by Create from word
 * strings. Seed, LevelNumber and Title are not part of the serialized data; the caller sets them
 * after loading.
 */
using System.Collections.Generic;
using NorreTo.Serialization;

namespace MatchWords.ViewModel
{
    public sealed class Level
    {
        private int[] BingoWordIndexes;
        private int[] GameWordIndexes;

        public int Seed;
        public int StackCount;
        public int DeckType;

        public int LevelNumber;
        public string Title;

        public Level()
        {
        }

        /// <summary>
        /// Lazy: each index is turned into a word only as enumeration reaches it. GetGameWords
        /// works the same way.
        /// </summary>
        public IEnumerable<string> GetBingoWords()
        {
            foreach (var wordIndex in BingoWordIndexes)
            {
                yield return WordLists.Instance.GetWordAt(wordIndex);
            }

            yield break;
        }

        public IEnumerable<string> GetGameWords()
        {
            foreach (var wordIndex in GameWordIndexes)
            {
                yield return WordLists.Instance.GetWordAt(wordIndex);
            }

            yield break;
        }

        /// <summary>
        /// Reads members by numeric key: 1 bingo word indexes, 2 game word indexes, 3 stack count,
        /// 4 deck type.
        /// </summary>
        public void ReadFrom(ObjectReader reader)
        {
            reader.ReadStartObject();
            while (reader.ReadNextMemberKey())
            {
                switch (reader.MemberKey)
                {
                    case 1:
                        BingoWordIndexes = reader.ReadValueAsInt32Array();
                        break;

                    case 2:
                        GameWordIndexes = reader.ReadValueAsInt32Array();
                        break;

                    case 3:
                        StackCount = reader.ReadValueAsInt32();
                        break;

                    case 4:
                        DeckType = reader.ReadValueAsInt32();
                        break;
                }
            }
            reader.ReadEndObject();
        }

        /// <summary>
        /// Turns each word into its WordLists index, keeping the input order.
        /// </summary>
        internal static Level Create(string[] bingoWords, string[] gameWords, int deckType, int stackCount)
        {
            var bingoWordIndexes = new List<int>(bingoWords.Length);
            foreach (var bingoWord in bingoWords)
            {
                var bingoWordIndex = WordLists.Instance.IndexOf(bingoWord);
                bingoWordIndexes.Add(bingoWordIndex);
            }

            var gameWordIndexes = new List<int>(gameWords.Length);
            foreach (var gameWord in gameWords)
            {
                var gameWordIndex = WordLists.Instance.IndexOf(gameWord);
                gameWordIndexes.Add(gameWordIndex);
            }

            return new Level
            {
                BingoWordIndexes = bingoWordIndexes.ToArray(),
                GameWordIndexes = gameWordIndexes.ToArray(),
                DeckType = deckType,
                StackCount = stackCount,
            };
        }
    }
}

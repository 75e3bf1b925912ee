/*
 * Maps a level number to a Level. In capture mode level 9 is a fixed built-in level. Numbers from
 * 4501 up are mapped back onto stored levels through a seeded permutation. All others are read
 * from asset files of 1000 levels each. Initialize must supply the game before any level is read,
 * because reading opens assets through it. GetLevel then fills in the seed, number and title.
 */
using System.IO;
using System.Runtime.CompilerServices;
using NorreTo.Game;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace MatchWords.ViewModel
{
    public sealed class LevelSelector
    {
        public static readonly LevelSelector Instance
            = new LevelSelector();

        private LevelSelector()
        {
        }

        private GameBase _game;

        /// <summary>
        /// Levels from 4501 up are played again in groups of 1999, taken from stored levels
        /// starting at 501.
        /// </summary>
        private const int _FirstExtendedLevelNumber = 4501;
        private const int _BaseExtendedLevelNumber = 501;
        private const int _PermutationSequenceLength = 1999;

        public void Initialize(GameBase game)
        {
            _game = game;
        }

        public Level GetLevel(int levelNumber)
        {
            Level level;

            // Capture mode replaces level 9 with a fixed word set and seed 2.
            if (Settings.IsCaptureModeEnabled && (levelNumber == 9))
            {
                level = Level.Create(
                    bingoWords: new string[] { "BINGO" },
                    gameWords: new string[] { "BIG", "BIN", "BOG", "GIN", "ION", "NIB" },
                    deckType: 5,
                    stackCount: 4);
                level.Seed = 2;
            }
            else if (levelNumber >= _FirstExtendedLevelNumber)
            {
                var extendedLevelNumber = GetExtendedLevelNumber(levelNumber);
                level = ReadLevel(extendedLevelNumber);
            }
            else
            {
                level = ReadLevel(levelNumber);
            }

            // A level with no seed of its own uses its level number as the seed.
            if (level.Seed == 0)
            {
                level.Seed = levelNumber;
            }

            level.LevelNumber = levelNumber;
            level.Title = LocalizableString.Formattable($"LEVEL {levelNumber}");

            return level;
        }

        internal Level ReadLevel(int levelNumber)
        {
            Level level = null;

            // Level 1 is index 0; numbers of 0 or less also clamp to index 0.
            var levelIndex = System.Math.Max(0, levelNumber - 1);

            string assetName;
            int levelIndexInPage;
            // With the alternate onboarding option, the first 10 levels come from their own asset
            // file.
            if ((Settings.Instance.OnboardingOption == OnboardingOption.Alternate)
                && (levelIndex < 10))
            {
                assetName = "Data/levels-alt.pbon";
                levelIndexInPage = levelIndex;
            }
            else
            {
                // Example: level 2345 has index 2344, so it is read from levels_3.pbon at position
                // 344.
                assetName = System.FormattableString.Invariant($"Data/levels_{levelIndex / 1000 + 1}.pbon");
                levelIndexInPage = levelIndex % 1000;
            }

            using (var stream = _game.Assets.OpenContentStream(assetName))
            {
                var reader = new LevelReader(new PortableBinaryObjectReader(stream));
                level = reader.ReadLevelAt(levelIndexInPage);
            }

            return level;
        }

        private static int GetExtendedLevelNumber(int levelNumber)
        {
            int levelIteration;
            int sequenceIndex;
            // Example: level 4501 is iteration 0, position 0; level 6500 gives 1999 / 1999, so
            // iteration 1, position 0.
            levelIteration = System.Math.DivRem(levelNumber - _FirstExtendedLevelNumber, _PermutationSequenceLength, out sequenceIndex);

            // Odd iterations add 1999 and even ones add 0, and each iteration gets its own
            // permutation seeded by its number, so every pass of 1999 levels has a different
            // order.
            var permutationOffset = levelIteration & 1;
            var permutation = RandomSequencePermutation.Create(
                 _PermutationSequenceLength,
                 seed: levelIteration);

            return _BaseExtendedLevelNumber + (permutationOffset * _PermutationSequenceLength) + permutation.GetValueAt(sequenceIndex);
        }
    }
}

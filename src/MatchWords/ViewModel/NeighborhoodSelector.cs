/*
 * Chooses which neighborhood, from 1 to 41, the game shows, using the player's level number and
 * the selection stored in PlayerStatistics.Shared. The level decides how many neighborhoods are
 * open: below 11 only one, below 25 two, then one more for every 50 levels. Current computes the
 * choice once and caches it in _current; SelectNext and TryUnlockNext store new statistics and
 * clear the cache so the next read recomputes it. A stored selection of 0 shows the newest open
 * neighborhood, and other selections index a shuffle of the older ones, seeded from a SHA-1 hash
 * of the player id and the locked number.
 */
using System;
using System.Text;
using NorreTo.PlatformServices;
using static MatchWords.Model.StatisticsRecord;

namespace MatchWords.ViewModel
{
    internal sealed class NeighborhoodSelector
    {
        /// <summary>
        /// Zero in _current means no cached value, while a stored selection of zero means the
        /// newest open neighborhood.
        /// </summary>
        private const int NoNeighborhood = 0;
        /// <summary>
        /// The locked number is the first neighborhood not yet open, so 2 means only neighborhood 1
        /// is open.
        /// </summary>
        private const int FirstLockedNeighborhood = 2;
        internal const int MaxNeighborhood = 41;
        public static readonly NeighborhoodSelector Instance = new NeighborhoodSelector();
        
        private int _current;
        
        private NeighborhoodSelector()
        {
        }
        
        public int Current
        {
            get
            {
                if (this._current != NoNeighborhood)
                    return this._current;
                var shared = PlayerStatistics.Shared;
                int lockedNeighborhood = this.GetLockedNeighborhood(shared.LevelNumber);
                bool isAllUnlocked = lockedNeighborhood > NeighborhoodSelector.MaxNeighborhood;
                // Stored selections run from 0 to locked-2; the upper bound is never below 0,
                // because the locked number is at least 2.
                int selection = Math.Clamp(shared.Neighborhood, 0, lockedNeighborhood - 2);
                int neighborhood;
                if (!isAllUnlocked && selection == 0)
                {
                    neighborhood = lockedNeighborhood - 1;
                }
                else
                {
                    // Without a player id the seed is just the locked number, so every such player
                    // gets the same order.
                    int seed = lockedNeighborhood;
                    string playerId = Settings.Instance.PlayerId;
                    if (!string.IsNullOrEmpty(playerId))
                    {
                        byte[] playerIdBytes = System.Text.Encoding.UTF8.GetBytes(playerId);
                        byte[] lockedNeighborhoodBytes = BitConverter.GetBytes(lockedNeighborhood);
                        using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
                        {
                            // The locked number's bytes are hashed before the player id, so the
                            // order changes whenever a neighborhood unlocks; the first four digest
                            // bytes become the seed.
                            sha1.TransformBlock(lockedNeighborhoodBytes, 0, lockedNeighborhoodBytes.Length, lockedNeighborhoodBytes, 0);
                            sha1.TransformFinalBlock(playerIdBytes, 0, playerIdBytes.Length);
                            seed = BitConverter.ToInt32(sha1.Hash, 0);
                        }
                    }
                    int totalCount;
                    int index;
                    // With all unlocked, selections 0 to 40 index a shuffle of all 41. Otherwise
                    // selections 1 to locked-2 index a shuffle of the older neighborhoods: at
                    // level 120 the locked number is 6, so selection 0 shows 5 and selection 3
                    // shows the third value of a shuffle of 1 to 4.
                    if (isAllUnlocked)
                    {
                        totalCount = lockedNeighborhood - 1;
                        index = selection;
                    }
                    else
                    {
                        totalCount = lockedNeighborhood - 2;
                        index = selection - 1;
                    }
                    neighborhood = this.GetShuffledValueAt(seed, totalCount, index);
                }
                // Forced into 1 to 41, then cached until SelectNext or TryUnlockNext clears it.
                if (neighborhood <= 0)
                    neighborhood = 1;
                else if (neighborhood > NeighborhoodSelector.MaxNeighborhood)
                    neighborhood = NeighborhoodSelector.MaxNeighborhood;
                this._current = neighborhood;
                return neighborhood;
            }
        }
        
        private int GetLockedNeighborhood(int levelNumber)
        {
            // Levels 0 to 10 give 2 and 11 to 24 give 3. After that it is level/50 + 4, so 25 to
            // 49 give 4 and 50 to 99 give 5, capped at 42 from level 1900 on, which means all 41
            // are open.
            if (levelNumber < 11)
                return FirstLockedNeighborhood;
            if (levelNumber < 25)
                return 3;
            return Math.Clamp(levelNumber / 50 + 2 + 2, FirstLockedNeighborhood, 42);
        }
        
        private int GetNextUnlockLevel(int levelNumber)
        {
            if (levelNumber < 11)
                return 11;
            if (levelNumber < 25)
                return 25;
            // The next multiple of 50 strictly above the level, so both 50 and 60 give 100.
            return levelNumber + (50 - levelNumber % 50);
        }
        
        private int GetPreviousUnlockLevel(int levelNumber)
        {
            if (levelNumber < 11)
                return 0;
            if (levelNumber < 25)
                return 11;
            if (levelNumber < 50)
                return 25;
            // The multiple of 50 at or below the level, so 60 gives 50.
            return levelNumber - levelNumber % 50;
        }
        
        public bool TryGetProgress(int levelNumber, out int currentProgress, out int completeProgress, out int percentComplete)
        {
            // At level 60 this gives previous 50 and next 100, so current is 10, complete is 50
            // and the percentage is 20. Once all neighborhoods are unlocked it returns false with
            // zeros.
            if (this.GetLockedNeighborhood(levelNumber) <= NeighborhoodSelector.MaxNeighborhood)
            {
                int previousUnlockLevel = this.GetPreviousUnlockLevel(levelNumber);
                int nextUnlockLevel = this.GetNextUnlockLevel(levelNumber);
                currentProgress = levelNumber - previousUnlockLevel;
                completeProgress = nextUnlockLevel - previousUnlockLevel;
                if (completeProgress > 0)
                {
                    percentComplete = 100 * (levelNumber - previousUnlockLevel) / completeProgress;
                    return true;
                }
                percentComplete = 0;
                return false;
            }
            currentProgress = 0;
            completeProgress = 0;
            percentComplete = 0;
            return false;
        }
        
        public void SelectNext()
        {
            var shared = PlayerStatistics.Shared;
            int lockedNeighborhood = this.GetLockedNeighborhood(shared.LevelNumber);
            // Cycles the selection: with locked number 6 it steps 0, 1, 2, 3, 4 and then back to
            // 0; a negative stored value becomes 0.
            int selection = Math.Max(0, shared.Neighborhood + 1);
            if (selection >= lockedNeighborhood - 1 || selection > NeighborhoodSelector.MaxNeighborhood)
                selection = 0;
            PlayerStatistics.SetValue(shared, neighborhood: selection);
            this._current = NoNeighborhood;
        }
        
        public bool TryUnlockNext()
        {
            bool isUnlocked = false;
            var shared = PlayerStatistics.Shared;
            int lockedNeighborhood = this.GetLockedNeighborhood(shared.LevelNumber);
            // Unlocks only when the level's locked number exceeds the stored one. The selection is
            // reset to 0, so the newly opened neighborhood is shown next.
            if (lockedNeighborhood > shared.LockedNeighborhood)
            {
                PlayerStatistics.SetValue(shared, neighborhood: 0, lockedNeighborhood: lockedNeighborhood);
                this._current = NoNeighborhood;
                isUnlocked = true;
            }
            return isUnlocked;
        }
        
        private int GetShuffledValueAt(int seed, int count, int index)
        {
            // Shuffles the values 1 to count and returns the one at the index, after clamping it
            // into range; a count of zero or less gives 1.
            if (count <= 0)
                return 1;
            if (index < 0)
                index = 0;
            else if (index >= count)
                index = count - 1;
            int[] items = new int[count];
            for (int i = 0; i < items.Length; ++i)
                items[i] = i + 1;
            RandomSequenceGenerator sequenceGenerator = new RandomSequenceGenerator(seed, false);
            sequenceGenerator.Shuffle<int>(items);
            return items[index];
        }
    }
}

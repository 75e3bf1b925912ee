using System;
using NorreTo.Serialization;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// Reads one level from a level file, which holds an array of level objects.
    /// </summary>
    internal sealed class LevelReader
    {
        readonly ObjectReader _reader;

        public LevelReader(ObjectReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        /// <summary>
        /// Reads the level at the zero-based index, skipping the levels before it.
        /// </summary>
        public Level ReadLevelAt(int indexInPage)
        {
            if (indexInPage >= 0 && _reader.ReadStartArray())
            {
                for (int i = 0; _reader.MoveToNextArrayValue(); i++)
                {
                    if (i == indexInPage)
                    {
                        var level = new Level();
                        level.ReadFrom(_reader);
                        return level;
                    }
                }
            }

            throw new ArgumentOutOfRangeException(nameof(indexInPage));
        }
    }
}

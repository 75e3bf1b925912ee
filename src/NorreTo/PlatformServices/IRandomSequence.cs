/*
 * Random sequence source giving integers and shuffling lists or arrays in place.
 */
using System.Collections.Generic;

namespace NorreTo.PlatformServices
{
    public interface IRandomSequence
    {
        int Next();
        int Next(int minValue, int maxValue);

        void Shuffle<TItem>(List<TItem> items);
        void Shuffle<TItem>(TItem[] items);
    }
}

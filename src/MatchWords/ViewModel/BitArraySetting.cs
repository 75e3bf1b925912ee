using System.Collections;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// A growable set of flags stored as bytes in the settings; setting a flag to a new value
    /// calls back so the settings are saved.
    /// </summary>
    internal sealed class BitArraySetting
    {
        readonly NotifySettingChangedDelegate _onChanged;
        BitArray _bits = new BitArray(0);

        internal BitArraySetting(NotifySettingChangedDelegate onChanged)
        {
            _onChanged = onChanged;
        }

        /// <summary>
        /// Flags beyond the stored ones read as false.
        /// </summary>
        public bool this[int index]
        {
            get
            {
                return index < _bits.Length && _bits[index];
            }
            set
            {
                if (this[index] != value)
                {
                    if (index >= _bits.Length)
                    {
                        _bits.Length = (index / 8 + 1) * 8;
                    }

                    _bits[index] = value;
                    _onChanged?.Invoke();
                }
            }
        }

        public void Clear()
        {
            var wasSet = false;
            foreach (bool bit in _bits)
            {
                wasSet |= bit;
            }

            _bits = new BitArray(0);
            if (wasSet)
            {
                _onChanged?.Invoke();
            }
        }

        public byte[] ToBytes()
        {
            var bytes = new byte[(_bits.Length + 7) / 8];
            _bits.CopyTo(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// Loads stored flags; it does not call back, since it runs while the settings are read.
        /// </summary>
        public void FromBytes(byte[] bytes)
        {
            _bits = new BitArray(bytes ?? new byte[0]);
        }
    }
}

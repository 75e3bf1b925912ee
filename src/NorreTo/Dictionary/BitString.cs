/*
 * Stores a growable bit string right-aligned in a byte array, with the newest bit in the lowest
 * bit of the last byte and _bitLength counting the bits in use. Bits are added at the low end by
 * shifting everything left and ORing the new bits in, and removed from the low end by RightShift.
 * ToByteArray and FromByteArray write and read a compact form in which one marker bit just above
 * the highest data bit records the length. CompareTo orders by length first and then by value, and
 * EnumerateBits and ToString read the bits from oldest to newest.
 */
namespace NorreTo.Dictionary
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using System.Text;

  // Big-endian representation of a bit string.
  // Big-endian indicates that the most significant byte is stored at the lowest memory address
  // Each byte has the most significant bit (MSB) on the left-most (bit 7) and least significant bit (LSB) on the right-most (bit 0).
  // Bytes are indexed from right to left
  internal sealed class BitString : IComparable<BitString>
  {
    /// <summary>
    /// Upper bound on the requested capacity in bits; the default of 127 bits allocates 16 bytes.
    /// </summary>
    const int MaxCapacity = 16383;
    Int32 _bitLength;
    Byte[] _values;

    /// <summary>
    /// Zero-byte storage makes this shared instance read-only, so every mutating method throws on
    /// it.
    /// </summary>
    public static readonly BitString Empty = new BitString(0);

    public BitString(Int32 capacity = 127)
    {
      if (capacity < 0 || capacity > MaxCapacity)
      {
        throw new ArgumentOutOfRangeException("capacity");
      }
      if (capacity == 0)
      {
        _values = new Byte[0];
      }
      else
      {
        // Rounds the bit capacity up to whole bytes, for example 127 gives ((126 >> 3) + 1) = 16
        // and 8 gives 1.
        _values = new Byte[((capacity - 1) >> 3) + 1];
      }
    }

    public BitString(BitString other)
    {
      if (other == null) { throw new ArgumentNullException("other"); }
      _bitLength = other._bitLength;
      _values = new Byte[other._values.Length];
      Buffer.BlockCopy(other._values, 0, _values, 0, other._values.Length);
    }

    public Int32 Length { get { return _bitLength; } }

    Boolean IsReadOnly { get { return _values.Length == 0; } }

    public void Clear()
    {
      if (this.IsReadOnly) { throw new InvalidOperationException(); }
      // With zero bits the first significant index equals the array length, so nothing is zeroed;
      // otherwise only the bytes that can hold set bits are cleared.
      Int32 index = this.GetFirstSignificantByteIndex();
      while (index < _values.Length)
      {
        if (_values[index] != 0)
        {
          _values[index] = 0;
        }
        index++;
      }
      _bitLength = 0;
    }

    // normal left shift plus OR
    // 0x00 << 0x01 | 0x01 = 0x01
    // 0x01 << 0x01 | 0x01 = 0x03
    // 0x03 << 0x01 | 0x01 = 0x07
    // 0x07 << 0x01 | 0x00 = 0x0E
    public void Append(Byte bit)
    {
      if (this.IsReadOnly) { throw new InvalidOperationException(); }
      if (bit != 0 && bit != 1) { throw new ArgumentOutOfRangeException("bit"); }
      // LeftShift throws OverflowException when the bits already fill the storage, before
      // anything moves.
      LeftShift();
      // After the shift the lowest bit of the last byte is zero, so ORing the bit places it there.
      _values[_values.Length - 1] |= bit;
    }

    public void Append(BitString bitString)
    {
      if (this.IsReadOnly) { throw new InvalidOperationException(); }
      if (bitString == null) { throw new ArgumentNullException("bitString"); }
      Int32 shift = bitString._bitLength;
      if (shift == 0) { return; }
      // Shifting by the other string's length frees exactly that many low bits, which Or then
      // fills; e.g. "101" appended with "11" shifts to "10100" and ORs to "10111".
      this.LeftShift(shift);
      this.Or(bitString);
    }

    private void LeftShift()
    {
      if (this.IsReadOnly) { throw new InvalidOperationException(); }
      if (_bitLength >= (_values.Length << 3)) { throw new OverflowException(); }
      // Starts one byte before the first significant byte so that byte can receive the carry from
      // it.
      var index = GetFirstSignificantByteIndex() - 1;
      if (index < 0)
      {
        index = 0;
      }
      for (Int32 i = index; i < _values.Length - 1; i++)
      {
        if (_values[i] != 0b0)
        {
          _values[i] <<= 1;
        }
        // Carries the top bit of the next byte into the low bit of this one; for [0x00, 0x80] with
        // 8 bits the result is [0x01, 0x00] with 9 bits.
        if ((_values[i + 1] & 0x80) == 0x80)
        {
          _values[i] |= 0x01;
        }
      }
      _values[_values.Length - 1] <<= 1;
      _bitLength++;
    }

    private void LeftShift(Int32 count)
    {
      if (this.IsReadOnly) { throw new InvalidOperationException(); }
      if (count < 0) { throw new ArgumentOutOfRangeException("count"); }
      if (count == 0) { return; }
      // This check uses GetCapacity, which is one bit less than the storage size, while the
      // single-bit LeftShift checks against the full storage size.
      if (_bitLength + count > this.GetCapacity()) { throw new OverflowException(); }
      if (count == 1)
      {
        LeftShift();
        return;
      }
      // get byte shifts and append bytes
      var byteShiftCount = count >> 3;
      if (byteShiftCount > 0)
      {
        for (Int32 i = 0; i < _values.Length; i++)
        {
          if (i + byteShiftCount < _values.Length)
          {
            _values[i] = _values[i + byteShiftCount];
          }
          else
          {
            _values[i] = 0;
          }
        }
      }
      // append with bit shifts
      var bitShiftCount = count & 0b0111;
      if (bitShiftCount > 0)
      {
        for (Int32 i = 0; i < _values.Length - 1; i++)
        {
          _values[i] <<= bitShiftCount;
          // Each byte takes the top bitShiftCount bits of the next byte into its low end, so bits
          // cross byte boundaries.
          _values[i] |= (Byte)(_values[i + 1] >> (8 - bitShiftCount));
        }
        _values[_values.Length - 1] <<= bitShiftCount;
      }
      _bitLength += count;
    }

    private void Or(BitString other)
    {
      if (this.IsReadOnly) { throw new InvalidOperationException(); }
      // The other string must be no longer than this one; its significant bytes are ORed into the
      // same positions counted from the right.
      if (other._bitLength > _bitLength) { throw new NotImplementedException(); }
      var significantByteCount = other.GetSignificantByteCount();
      var index = 0;
      while (index < significantByteCount)
      {
        _values[_values.Length - index - 1] |= other._values[other._values.Length - index - 1];
        index++;
      }
    }

    public void RightShift()
    {
      if (this.IsReadOnly) { throw new InvalidOperationException(); }
      if (_bitLength == 0) { return; }
      var firstIndex = this.GetFirstSignificantByteIndex();
      // Walks from the last byte back to the first significant byte, carrying each earlier byte's
      // lowest bit into the top of the later one, which drops the newest bit.
      Int32 i = _values.Length - 1;
      while (i > firstIndex)
      {
        _values[i] >>= 1;
        if ((_values[i - 1] & 0b0000_0001) != 0)
        {
          _values[i] |= 0b1000_0000;
        }
        i--;
      }
      _values[firstIndex] >>= 1;
      if (_bitLength > 0)
      {
        _bitLength -= 1;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Int32 GetCapacity()
    {
      // Storage size in bits minus one; used as the limit for multi-bit shifts.
      return (_values.Length << 3) - 1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Int32 GetSignificantByteCount()
    {
      // Bytes needed for the current bits, rounding up: 9 bits gives 2, 8 gives 1, 0 gives 0.
      return ((_bitLength - 1) >> 3) + 1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Int32 GetFirstSignificantByteIndex()
    {
      return _values.Length - (((_bitLength - 1) >> 3) + 1);
    }

    internal IEnumerable<bool> EnumerateBits()
    {
      if (_bitLength == 0) { yield break; }
      var index = this.GetFirstSignificantByteIndex();
      // Selects the oldest bit inside the first significant byte; with 10 bits that is bit 1, mask
      // 0x02, of the second-to-last byte.
      var mask = (Byte)(1 << ((_bitLength - 1) & 7));
      var bitsRemaining = _bitLength;
      while (bitsRemaining > 0)
      {
        yield return (_values[index] & mask) != 0;
        bitsRemaining--;
        // After bit 0 of a byte the walk moves to the top bit of the next byte.
        if (mask == 1)
        {
          index++;
          mask = 0x80;
        }
        else
        {
          mask >>= 1;
        }
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal Int32 GetSerializedByteLength()
    {
      // One byte more than the whole bytes of data, leaving room for the marker bit; 10 bits gives
      // 2 bytes and 8 bits gives 2.
      return (_bitLength >> 3) + 1;
    }

    public Byte[] ToByteArray()
    {
      Int32 byteCount = this.GetSerializedByteLength();
      if (byteCount == 0)
      {
        throw new Exception();
      }
      Byte[] serializedBytes = new byte[byteCount];
      var index = this.GetFirstSignificantByteIndex();
      var significantByteCount = this.GetSignificantByteCount();
      // Copies the significant bytes right-aligned into the output, so leading output bytes stay
      // zero until the marker is set.
      Buffer.BlockCopy(_values, index, serializedBytes, serializedBytes.Length - significantByteCount, significantByteCount);
      var bitShift = _bitLength & 7;
      // Sets the marker just above the highest data bit; with 10 bits it is bit 2 of byte 0, and
      // with 8 bits it is bit 0 of a leading byte of its own.
      serializedBytes[0] |= (Byte)(1 << bitShift);
      return serializedBytes;
    }

    internal static BitString FromByteArray(Byte[] bytes)
    {
      if (bytes == null) { return null; }
      // Starts from all bits and subtracts the marker bit and the zero bits above it once the
      // highest set bit of byte 0 is found.
      Int32 bitLength = (bytes.Length << 3);
      Byte topByteMask = 0x7F;

      if (bytes.Length > 0)
      {
        Byte firstByte = bytes[0];
        for (Int32 bit = 7; bit >= 0; bit--)
        {
          Byte bitMask = (Byte)(1 << bit);
          if ((firstByte & bitMask) != 0)
          {
            bitLength -= (8 - bit);
            break;
          }
          // Each step down narrows the mask, so at the marker it keeps only the bits below it;
          // [0x04, 0xCE] gives 10 bits and mask 0x03.
          topByteMask >>= 1;
        }
      }

      if (bitLength == 0)
      {
        return BitString.Empty;
      }

      BitString instance = new BitString(bitLength);
      // Copies the trailing bytes that hold data; for [0x01, 0xAB] the length is 8, one byte is
      // copied and the marker byte is left out, with the mask reduced to zero.
      Buffer.BlockCopy(bytes, (bytes.Length - instance._values.Length), instance._values, 0, instance._values.Length);
      if (topByteMask != 0x0)
      {
        (instance._values[0]) &= topByteMask;
      }
      instance._bitLength = bitLength;

      return instance;
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      foreach (Boolean bit in this.EnumerateBits())
      {
        if (bit)
        {
          sb.Append('1');
        }
        else
        {
          sb.Append('0');
        }
      }
      return sb.ToString();
    }

    public Int32 CompareTo(BitString other)
    {
      if (other == null) { return 1; }
      // A shorter string sorts first regardless of content; equal lengths compare the significant
      // bytes from most significant, as unsigned values.
      Int32 compare = _bitLength.CompareTo(other._bitLength);
      if (compare == 0)
      {
        Int32 significantByteCount = this.GetSignificantByteCount();
        for (Int32 i = significantByteCount; i > 0; i--)
        {
          compare = _values[_values.Length - i].CompareTo(other._values[other._values.Length - i]);
          if (compare != 0) { break; }
        }
      }
      return compare;
    }
  }
}

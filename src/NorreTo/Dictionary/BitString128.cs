/*
 * Holds up to 127 bits as one 128-bit value split across two UInt64 fields, _high for bits 64 and
 * up and _low for bits 0 to 63, with _bitLength counting the bits in use. New bits enter at the
 * low end by shifting the whole value left, and RightShift removes the newest bit. ToBytes and
 * FromBytes use the same marker-bit form as BitString, so the length travels inside the bytes.
 * CompareTo orders by length first and then by the 128-bit value.
 */
namespace NorreTo.Dictionary
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using System.Text;

  // Big-endian representation of a 128-bit bit string using two UInt64 fields.
  // Bits are indexed from right to left; least significant bit is indexed at 0
  internal sealed class BitString128 : IComparable<BitString128>
  {
    /// <summary>
    /// Kept below 128 so the serialized form can hold one marker bit above the data.
    /// </summary>
    const Int32 MaxBitLength = 127;
    Byte _bitLength = 0;
    UInt64 _high = 0;
    UInt64 _low = 0;

    public BitString128()
    {
    }

    public BitString128(BitString128 other)
    {
      if (other == null) { throw new ArgumentNullException("other"); }
      _bitLength = other._bitLength;
      _high = other._high;
      _low = other._low;
    }

    public void Clear()
    {
      _low = 0UL;
      _high = 0UL;
      _bitLength = 0;
    }

    // normal left shift plus OR
    // 0x00 << 0x01 | 0x01 = 0x01
    // 0x01 << 0x01 | 0x01 = 0x03
    // 0x03 << 0x01 | 0x01 = 0x07
    // 0x07 << 0x01 | 0x00 = 0x0E
    public void Append(Byte bit)
    {
      if (bit != 0 && bit != 1) { throw new ArgumentOutOfRangeException("bit"); }
      _high <<= 1;
      // Moves bit 63 of _low into bit 0 of _high so the two fields shift as one 128-bit value.
      _high |= _low >> 63;
      _low <<= 1;
      _low |= bit;
      _bitLength++;
    }

    public void Append(BitString128 bitString)
    {
      if (bitString == null) { throw new ArgumentNullException("bitString"); }
      Int32 shift = bitString._bitLength;
      if (shift == 0) { return; }
      // The combined length is checked before any field changes.
      if (_bitLength + shift > MaxBitLength) { throw new OverflowException(); }
      // perform left shift and OR bit string
      if (shift < 64)
      {
        _high <<= shift;
        // Brings the top shift bits of _low into the bottom of _high; with a shift of 3, bits 61
        // to 63 of _low become bits 0 to 2 of _high.
        _high |= _low >> (64 - shift);
        _low <<= shift;
        _low |= bitString._low;
      }
      else
      {
        // For shifts of 64 or more, _low moves wholly into _high and is shifted by the remainder,
        // so a shift of 70 gives _high = old _low << 6 and an empty _low before the OR.
        shift -= 64;
        _high = _low;
        _high <<= shift;
        _low = 0UL;
        _high |= bitString._high;
        _low |= bitString._low;
      }
      _bitLength += bitString._bitLength;
    }

    public void RightShift()
    {
      if (_bitLength > 0)
      {
        _low >>= 1;
        // _high can only hold bits once the length exceeds 64, so only then does its lowest bit
        // carry into the top of _low.
        if (_bitLength > 64)
        {
          if ((_high & 0b1) == 1)
          {
            _low |= 0x8000_0000_0000_0000;
          }
          _high >>= 1;
        }
        _bitLength--;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Int32 GetByteLength()
    {
      var extraBits = _bitLength + 1;
      // Bytes needed for the bits plus the marker, rounding up: 10 bits gives 11, that is 2 bytes,
      // and 127 bits gives 16.
      return (extraBits >> 3) + ((extraBits & 0b0111) == 0 ? 0 : 1);
    }

    public IEnumerable<Boolean> EnumerateBits()
    {
      Int32 shift = _bitLength;
      while (shift > 0)
      {
        shift--;
        if (shift < 64)
        {
          // Yields bits from the oldest down to bit 0; casting to Int64 keeps bit 63 testable
          // through the sign bit of 1L << 63.
          yield return ((Int64)_low & (1L << shift)) != 0;
        }
        else
        {
          yield return ((Int64)_high & (1L << (shift - 64))) != 0;
        }
      }
    }

    public Byte[] ToBytes()
    {
      Int32 byteCount = this.GetByteLength();
      if (byteCount == 0) { return null; }
      Byte[] bytes = new Byte[byteCount];
      // for bit shift
      Int32 byteShift = bytes.Length;
      Int32 highSegmentLength = 0;
      // Up to 8 trailing bytes come from _low and any bytes beyond that come from _high, written
      // most significant first.
      if (byteShift > 8)
      {
        highSegmentLength = byteShift - 8;
        byteShift = 8;
      }
      // copy bits to byte array in big-endian byte order
      Int32 i = 0;
      for (Int32 shift = highSegmentLength - 1; shift >= 0; shift--)
      {
        bytes[i] = (Byte)((_high >> (shift << 3)) & 0xFF);
        i++;
      }
      for (Int32 shift = byteShift - 1; shift >= 0; shift--)
      {
        bytes[i] = (Byte)((_low >> (shift << 3)) & 0xFF);
        i++;
      }
      // set 'one' bit at end of serialized bit string
      var bitShift = _bitLength & 7;
      // Places the marker just above the highest data bit, as in BitString.ToByteArray, so 10 bits
      // put it at bit 2 of byte 0.
      bytes[0] |= (Byte)(1 << bitShift);
      // return the byte array
      return bytes;
    }

    public static BitString128 FromBytes(Byte[] bytes)
    {
      if (bytes == null) { throw new ArgumentNullException("bytes"); }
      // Same marker decode as BitString.FromByteArray: bits below the highest set bit of byte 0
      // are data, and topByteMask ends up keeping only those bits.
      Int32 bitLength = (bytes.Length << 3);
      Byte topByteMask = 0b0111_1111;
      // extract bit length and bit mask
      if (bytes.Length > 0)
      {
        Byte firstByte = bytes[0];
        // find highest bit as 'zero' value
        for (Int32 shift = 7; shift >= 0; shift--)
        {
          // byte with only highest bit set to zero
          Byte mask = (Byte)(1 << shift);
          if ((firstByte & mask) != 0)
          {
            bitLength -= (8 - shift);
            break;
          }
          topByteMask >>= 1;
        }
      }
      if (bitLength > MaxBitLength)
      {
        throw new OverflowException();
      }
      // begin big-endian byte order
      var byteShift = bytes.Length;
      Int32 highSegmentLength = 0;
      // Mirrors ToBytes: the last 8 bytes at most fill _low and the leading bytes fill _high, each
      // shifted in most significant first.
      if (byteShift > 8)
      {
        highSegmentLength = byteShift - 8;
        byteShift = 8;
      }
      Int32 i = 0;
      BitString128 instance = new BitString128();
      for (Int32 shift = 0; shift < highSegmentLength; shift++)
      {
        instance._high <<= 8;
        if (i == 0)
        {
          // Byte 0 carries the marker, so it is masked before being ORed into whichever field it
          // lands in.
          instance._high |= (Byte)(bytes[0] & topByteMask);
        }
        else
        {
          instance._high |= bytes[i];
        }
        i++;
      }
      for (Int32 shift = 0; shift < byteShift; shift++)
      {
        instance._low <<= 8;
        if (i == 0)
        {
          instance._low |= (Byte)(bytes[0] & topByteMask);
        }
        else
        {
          instance._low |= bytes[i];
        }
        i++;
      }
      instance._bitLength = (Byte)bitLength;
      return instance;
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      // Zero or negative when the length is 64 or less, in which case the _high loop runs no
      // times.
      var highBitCount = (_bitLength - 64);
      UInt64 mask = (((UInt64)1) << (highBitCount - 1));
      for (int i = 0; i < highBitCount; i++)
      {
        if ((_high & mask) != 0UL)
        {
          sb.Append('1');
        }
        else
        {
          sb.Append('0');
        }
        mask >>= 1;
      }
      // Reads at most 64 bits from _low, starting at the mask for its highest used bit.
      var lowBitCount = (int)(_bitLength > 64 ? 64 : _bitLength);
      mask = (((UInt64)1) << (lowBitCount - 1));
      for (int i = 0; i < lowBitCount; i++)
      {
        if ((_low & mask) != 0UL)
        {
          sb.Append('1');
        }
        else
        {
          sb.Append('0');
        }
        mask >>= 1;
      }
      return sb.ToString();
    }

    public Int32 CompareTo(BitString128 other)
    {
      if (other == null) { return 1; }
      // Length decides first; equal lengths compare _high and then _low as unsigned values.
      int compare = _bitLength.CompareTo(other._bitLength);
      if (compare == 0)
      {
        compare = _high.CompareTo(other._high);
        if (compare == 0)
        {
          compare = _low.CompareTo(other._low);
        }
      }
      return compare;
    }
  }
}

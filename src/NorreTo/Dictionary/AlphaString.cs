/*
 * Wraps a non-null string and exposes each of its UTF-16 chars as an int code between 0 and 65535.
 * Instances are built only through FromString, which checks every char, or FromCharCodes, which
 * turns codes back into chars through GetChar. The static Enumerate overloads give the same codes
 * straight from a string or StringBuilder without building an instance. Equality, hashing and the
 * == operator all compare the wrapped strings ordinally, so two instances with the same text are
 * interchangeable as keys.
 */
namespace NorreTo.Dictionary
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Text;

  /// <summary>
  /// Sequence of char codes backed by an immutable string; indexer and Length read the string
  /// directly, while enumeration yields the codes.
  /// </summary>
  public sealed class AlphaString : IEnumerable<int>
  {
    const char MinChar = '\0'; // = 0
    const char MaxChar = '\uFFFF'; // = 65535
    string _stringValue;

    /// <summary>
    /// Private so that callers go through the factories; the null check keeps _stringValue
    /// non-null, which Length, the indexer, GetHashCode and Equals rely on.
    /// </summary>
    private AlphaString(string stringValue)
    {
      if (stringValue == null) { throw new ArgumentNullException("stringValue"); }
      _stringValue = stringValue;
    }

    /// <summary>
    /// A null input yields an empty sequence rather than throwing; the code is produced lazily as
    /// the caller iterates.
    /// </summary>
    public static IEnumerable<int> Enumerate(string stringValue)
    {
      if (stringValue == null) { yield break; }
      foreach (char charValue in stringValue)
      {
        yield return GetCharValue(charValue);
      }
    }

    /// <summary>
    /// Reads the builder by index on each step, so changes to the builder made during iteration
    /// show up in the yielded codes.
    /// </summary>
    public static IEnumerable<int> Enumerate(StringBuilder stringBuilder)
    {
      if (stringBuilder == null) { yield break; }
      for (Int32 i = 0; i < stringBuilder.Length; i++)
      {
        char charValue = stringBuilder[i];
        yield return GetCharValue(charValue);
      }
    }

    /// <summary>
    /// A null string counts as valid, and so does an empty one, since the loop finds nothing to
    /// reject.
    /// </summary>
    public static Boolean IsValid(String stringValue)
    {
      Boolean isValid = true;
      if (stringValue != null)
      {
        foreach (Char c in stringValue)
        {
          if (!IsValidChar(c))
          {
            isValid = false;
            break;
          }
        }
      }
      return isValid;
    }

    public Int32 Length { get { return _stringValue.Length; } }

    public Char this[Int32 index]
    {
      get { return _stringValue[index]; }
    }

    /// <summary>
    /// Enumerates the codes once, converting each through GetChar; for example 72, 105 gives "Hi".
    /// A code below 0 or above 65535 throws NotSupportedException and no instance is built. A null
    /// sequence returns null.
    /// </summary>
    public static AlphaString FromCharCodes(IEnumerable<Int32> charCodes)
    {
      if (charCodes == null) { return null; }
      StringBuilder sb = new StringBuilder();
      foreach (Int32 charCode in charCodes)
      {
        Char c = GetChar(charCode);
        sb.Append(c);
      }
      return new AlphaString(sb.ToString());
    }

    /// <summary>
    /// Null in gives null out rather than an exception, matching FromCharCodes.
    /// </summary>
    public static AlphaString FromString(string word)
    {
      if (word == null) { return null; }
      foreach (char c in word)
      {
        if (!IsValidChar(c))
        {
          throw new NotSupportedException();
        }
      }
      return new AlphaString(word);
    }

    /// <summary>
    /// Yields one code per char in order, for example "Ab" gives 65 then 98.
    /// </summary>
    public IEnumerator<Int32> GetEnumerator()
    {
      if (_stringValue == null) { yield break; }
      foreach (char charValue in _stringValue)
      {
        if (!IsValidChar(charValue))
        {
          throw new NotSupportedException();
        }
        yield return GetCharValue(charValue);
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      if (_stringValue == null) { yield break; }
      foreach (char charValue in _stringValue)
      {
        if (!IsValidChar(charValue))
        {
          throw new NotSupportedException();
        }
        yield return GetCharValue(charValue);
      }
    }

    public override string ToString()
    {
      return _stringValue;
    }

    /// <summary>
    /// Static-style comparison that ignores this instance; two nulls count as equal, and a null x
    /// with a non-null y does not.
    /// </summary>
    public bool Equals(AlphaString x, AlphaString y)
    {
      if (null == x) { return null == y; }
      return x.Equals(y);
    }

    public bool Equals(AlphaString other)
    {
      if (null == other) { return false; }
      // String == compares ordinally, char by char, with no culture rules.
      return _stringValue == other._stringValue;
    }

    public override bool Equals(Object obj)
    {
      // A non-AlphaString argument becomes null through the as cast, so the typed Equals returns
      // false for it.
      var other = obj as AlphaString;
      return this.Equals(other);
    }

    /// <summary>
    /// Uses the wrapped string's hash so that instances equal under Equals hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      return _stringValue.GetHashCode();
    }

    public static bool operator ==(AlphaString x, AlphaString y)
    {
      // The object casts call reference equality instead of recursing into this operator; they
      // also make two nulls equal.
      if ((object)x == (object)y)
      {
        return true;
      }
      if ((object)x == null || (object)y == null)
      {
        return false;
      }
      return x._stringValue.Equals(y._stringValue);
    }

    public static bool operator !=(AlphaString pos1, AlphaString pos2)
    {
      return !(pos1 == pos2);
    }

    private static Int32 GetCharValue(Char c)
    {
      if (MinChar <= c && c <= MaxChar)
      {
        return (Int32)c;
      }
      else
      {
        throw new NotSupportedException();
      }
    }

    private static Boolean IsValidChar(Char c)
    {
      return MinChar <= c && c <= MaxChar;
    }
    
    /// <summary>
    /// The int argument is compared against the char constants after they widen to int, so 65536 or
    /// -1 throws NotSupportedException and 65 becomes 'A'.
    /// </summary>
    internal static Char GetChar(Int32 value)
    {
      if (value < MinChar || value > MaxChar) { throw new NotSupportedException(); }
      return (Char)value;
    }
  }
}

/*
 * Extension methods that forward to the AlphaString statics, so a string, a StringBuilder or a
 * sequence of int codes can be converted, enumerated as codes or validated with method-call
 * syntax. Each method adds no checks of its own and passes back what the static returns, including
 * null for null input where the static allows it.
 */
namespace NorreTo.Dictionary
{
  using System;
  using System.Collections.Generic;
  using System.Text;

  public static class AlphaStringExtensions
  {
    public static AlphaString ToAlphaString(this IEnumerable<int> charCodes)
    {
      return AlphaString.FromCharCodes(charCodes);
    }

    /// <summary>
    /// Goes through the builder's text and FromString, so every char is validated and a
    /// NotSupportedException from FromString passes straight to the caller.
    /// </summary>
    public static AlphaString ToAlphaString(this StringBuilder stringBuilder)
    {
      return AlphaString.FromString(stringBuilder.ToString());
    }

    public static AlphaString ToAlphaString(this string stringValue)
    {
      return AlphaString.FromString(stringValue);
    }

    public static IEnumerable<int> EnumerateAlphaStringCharCodes(this string stringValue)
    {
      return AlphaString.Enumerate(stringValue);
    }

    public static IEnumerable<int> EnumerateAlphaStringCharCodes(this StringBuilder stringBuilder)
    {
      return AlphaString.Enumerate(stringBuilder);
    }

    /// <summary>
    /// Null and empty strings report as valid, because AlphaString.IsValid only rejects a char it
    /// finds.
    /// </summary>
    public static Boolean IsValidAlphaString(this string stringValue)
    {
      return AlphaString.IsValid(stringValue);
    }
  }
}

/*
 * Looks up translated text from the current Translation, using the English source string as the
 * key, and formats results with the translation's culture. Formattable uses the format text of an
 * interpolated string as its key, so $"LEVEL {levelNumber}" is looked up as "LEVEL {0}".
 * Translations must keep the same argument positions.
 */
using System;
using System.Runtime.CompilerServices;
using MatchWords.Localization;

namespace MatchWords.ViewModel
{
    internal static class LocalizableString
    {
        internal static System.Globalization.CultureInfo CurrentCulture
            => Translation.Current.CultureInfo;

        internal static string ToUpper(string text)
            => CurrentCulture.TextInfo.ToUpper(text);

        /// <summary>
        /// Returns the text unchanged, with no lookup.
        /// </summary>
        internal static string WillLocalize(this string localizable)
            => localizable;

        internal static string Localize(this string localizable)
            => LocalizeString(localizable);

        internal static string LocalizePlural(string singular, string plural, int count)
            => LocalizePluralString(singular, plural, count);

        /// <summary>
        /// The format text is translated first, then the original arguments are placed into it.
        /// </summary>
        internal static string Formattable(FormattableString formattable)
            => String.Format(Translation.Current.CultureInfo, LocalizeString(formattable.Format), formattable.GetArguments());

        internal static string FormattablePlural(FormattableString singular, FormattableString plural, int count)
        {
            var localizable = LocalizePluralString(singular.Format, plural.Format, count);
            // Only the singular string's arguments are used, whichever form the count selects.
            return String.Format(Translation.Current.CultureInfo,  localizable, singular.GetArguments());
        }

        internal static string FormatPlural(this string singular, string plural, int count)
        {
            var localizable = LocalizePluralString(singular, plural, count);
            // The count is the only argument, so both forms refer to it as {0}.
            return String.Format(Translation.Current.CultureInfo, localizable, count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string LocalizeString(string localizable)
            => Translation.Current.GetTranslationOrDefault(localizable);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string LocalizePluralString(string singular, string plural, int count)
            => Translation.Current.GetTranslationOrDefault(singular, plural, count);
    }
}

/*
 * Holds a language's culture and plural rule and looks up translated strings, falling back to the
 * given English text when no translation is found. The base TryGetTranslations finds nothing, so
 * Default returns the input strings. Subclasses supply strings by overriding TryGetTranslations,
 * and the array it returns is indexed by the plural rule's result. Current starts out as Default.
 */
using System;
using System.Globalization;

namespace MatchWords.Localization
{
    // A Translation contains the strings to use, plus some extra metadata, such
    // as the culture information and plural rules.
    internal class Translation
    {
        // The default English language package.
        internal static readonly Translation Default;

        // The language currently in use.
        internal static Translation Current;

        internal readonly CultureInfo CultureInfo;

        internal readonly Func<int, int> PluralRule;

        static Translation()
        {
            // English culture with number formatting taken from the current UI culture. The plural
            // rule maps a count of 1 to form 0 and every other count, including 0, to form 1.
            Default = new Translation(
                new CultureInfo("en-us") { NumberFormat = CultureInfo.CurrentUICulture.NumberFormat },
                n => n == 1 ? 0 : 1);

            Current = Default;
        }

        protected Translation(CultureInfo cultureInfo, Func<int, int> pluralRule)
        {
            CultureInfo = cultureInfo;
            PluralRule = pluralRule;
        }

        internal virtual string GetTranslationOrDefault(string defaultString)
        {
            string[] translations;
            if (TryGetTranslations(defaultString, out translations))
            {
                string result = translations[0];
                if (result != null)
                {
                    return result;
                }
            }

            return defaultString;
        }

        internal virtual string GetTranslationOrDefault(string defaultSingularString, string defaultPluralString, int count)
        {
            string result = null;
            // Example with the English rule: count 3 gives index 1, so the plural entry is used,
            // or defaultPluralString if that entry is null.
            int index = PluralRule(count);

            string[] translations;
            if (TryGetTranslations(defaultSingularString, out translations))
            {
                result = translations[index];
            }

            if (result == null)
            {
                if (index == 0)
                {
                    result = defaultSingularString;
                }
                else
                {
                    result = defaultPluralString;
                }
            }

            return result;
        }

        protected virtual bool TryGetTranslations(string key, out string[] translations)
        {
            translations = null;
            return false;
        }

        public override string ToString()
        {
            return CultureInfo.DisplayName + " (" + CultureInfo.Name + ")";
        }
    }
}

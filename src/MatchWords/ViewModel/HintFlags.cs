/*
 * Names a fixed set of one-time tutorial and prompt flags, each stored as a boolean under its
 * integer key in Settings.Instance.HintFlags. Set and Clear write the stored value, and ClearAll
 * empties the whole collection. The implicit conversion to bool lets a flag be tested directly in
 * a condition. Because the constructor is private, the flags are limited to the static instances
 * declared here.
 */
using System.Runtime.CompilerServices;

namespace MatchWords.ViewModel
{
    internal sealed class HintFlags
    {
        /// <summary>
        /// Index into Settings.Instance.HintFlags. The declared flags use keys 0 to 21 with no
        /// repeats, and two flags given the same key would share one stored value.
        /// </summary>
        int _key;

        public static readonly HintFlags HasIntroducedHintButton = new HintFlags(0);
        public static readonly HintFlags HasIntroducedBingo = new HintFlags(1);
        public static readonly HintFlags HasExplainedBingo = new HintFlags(2);
        public static readonly HintFlags HasExplainedNoMatch = new HintFlags(3);
        public static readonly HintFlags HasExplainedCombo = new HintFlags(4);
        public static readonly HintFlags HasExplainedAlreadyUsed = new HintFlags(5);
        public static readonly HintFlags HasExplainedHint = new HintFlags(6);
        public static readonly HintFlags HasIntroducedMatchExactCard = new HintFlags(7);
        public static readonly HintFlags HasIntroducedMatchCornersCard = new HintFlags(8);
        public static readonly HintFlags HasIntroducedMatchSequenceCard = new HintFlags(9);
        public static readonly HintFlags HasIntroducedMatchAllCard = new HintFlags(10);
        public static readonly HintFlags HasIntroducedMatchFirstAndLastCard = new HintFlags(11);
        public static readonly HintFlags HasExplainedCardHelp = new HintFlags(12);
        public static readonly HintFlags HasExplainedDaily = new HintFlags(13);
        public static readonly HintFlags HasExplainedDailyTimer = new HintFlags(14);
        public static readonly HintFlags HasExplainedGiftButton = new HintFlags(15);
        public static readonly HintFlags HasIntroducedDaily = new HintFlags(16);
        public static readonly HintFlags HasRequestedReview = new HintFlags(17);
        public static readonly HintFlags HasShownRemoveAds = new HintFlags(18);
        public static readonly HintFlags HasIntroducedOvertime = new HintFlags(19);
        public static readonly HintFlags HasTriggeredOnboardingEvent = new HintFlags(20);
        public static readonly HintFlags HasIntroducedQuota = new HintFlags(21);

        private HintFlags(int key)
        {
            _key = key;
        }

        public static void ClearAll()
        {
            // Removes every stored entry, including any that no declared flag uses.
            Settings.Instance.HintFlags.Clear();
        }

        public void Set()
        {
            Settings.Instance.HintFlags[_key] = true;
        }

        public void Clear()
        {
            Settings.Instance.HintFlags[_key] = false;
        }

        /// <summary>
        /// A null flag reads as false. While Settings.IsCaptureModeEnabled is on, every flag reads
        /// as true regardless of what is stored.
        /// </summary>
        public static implicit operator bool(HintFlags flag)
        {
            if (flag == null)
            {
                return false;
            }
            if (Settings.IsCaptureModeEnabled)
            {
                return true;
            }
            return Settings.Instance.HintFlags[flag._key];
        }
    }
}

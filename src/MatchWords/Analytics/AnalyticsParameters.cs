/*
 * Defines fixed string-valued analytics parameters as typed constants, so callers pick from a
 * closed set instead of passing free text. Each subclass has a private constructor and exposes
 * only static instances. The base class converts any instance to its name implicitly wherever a
 * string is expected, such as in FirebaseAnalyticsEvent.SetParameter.
 */
namespace MatchWords.Analytics
{
    internal abstract class AnalyticsParameterBase
    {
        public readonly string Name;

        protected AnalyticsParameterBase(string name)
        {
            Name = name;
        }

        /// <summary>
        /// A null parameter converts to null rather than throwing here; the receiving method
        /// decides what null means.
        /// </summary>
        public static implicit operator string(AnalyticsParameterBase parameter)
        {
            if (parameter == null)
                return null;

            return parameter.Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    internal sealed class VirtualCurrencyName : AnalyticsParameterBase
    {
        public static readonly VirtualCurrencyName Hints = new VirtualCurrencyName("hints");

        private VirtualCurrencyName(string name) : base(name)
        {
        }
    }

    internal sealed class SourceCategory : AnalyticsParameterBase
    {
        public static readonly SourceCategory DailyReward = new SourceCategory("reward_daily");
        public static readonly SourceCategory RewardedAd = new SourceCategory("reward_ad");
        public static readonly SourceCategory InAppPurchase = new SourceCategory("purchase_inapp");

        private SourceCategory(string name) : base(name)
        {
        }
    }
}

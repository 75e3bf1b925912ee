namespace MatchWords.ViewModel
{
    /// <summary>
    /// Values of <see cref="Settings.OnboardingOption"/>: which first levels a new player gets.
    /// </summary>
    internal static class OnboardingOption
    {
        internal const int Default = Settings.OnboardingOptionDefaultValue;

        /// <summary>
        /// The first ten levels come from Data/levels-alt.pbon.
        /// </summary>
        internal const int Alternate = 1;
    }
}

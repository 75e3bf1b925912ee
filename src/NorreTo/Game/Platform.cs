using System;
using Android.Widget;

namespace NorreTo.Game
{
    /// <summary>
    /// Manages configuration of platform-specific features.
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// Initializes the platform module.
        /// </summary>
        /// <param name="rootLayout">The <see cref="FrameLayout"/> that is the root Android
        /// user interface element.</param>
        /// <remarks>
        /// This configures the platform module to use the specified <see cref="FrameLayout"/>
        /// to add native controls.
        /// </remarks>
        public static void Initialize(FrameLayout rootLayout)
        {
            // Must run before any TextBox is loaded, because TextBox.Load adds its native view to
            // RootLayout. A second call replaces the layout.
            if (rootLayout == null) throw new ArgumentNullException(nameof(rootLayout));
            RootLayout = rootLayout;
        }

        /// <summary>
        /// Gets the module's <see cref="FrameLayout"/>.
        /// </summary>
        internal static FrameLayout RootLayout { get; private set; }
    }
}

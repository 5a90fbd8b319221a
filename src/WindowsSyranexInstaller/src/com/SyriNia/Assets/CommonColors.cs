/*
 * Defines the installer's fixed colour palette and font, plus a Theme that picks a dark or light
 * variant of each UI colour from a single Windows registry check. Theme reads the setting once, on
 * first use of the class, and caches it in sIsDarkMode. Each Theme property is then a choice
 * between a CommonColors dark value and a light value, which is mostly a system or named colour.
 */
using Microsoft.Win32;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsSyranexInstaller.src.com.SyriNia.Assets
{
    /// <summary>
    /// Each value is created once at type initialization and shared; DefaultFont is one Font
    /// instance handed to every caller.
    /// </summary>
    public static class CommonColors
    {
        // Light Mode Colors
        public static Color SyranexBlue { get; } = ColorTranslator.FromHtml("#334CA6");
        public static Color StepsCompleteGreen { get; } = ColorTranslator.FromHtml("#03873E");
        public static Color BeginProgressBarBlue { get; } = ColorTranslator.FromHtml("#1A66AB");
        public static Color FinishProgressBarBlue { get; } = ColorTranslator.FromHtml("#03387E");
        public static Color BackgroundIconBlue { get; } = ColorTranslator.FromHtml("#DDE5FF");

        /// <summary>
        /// The dark values are plain RGB; Theme pairs each of them with a light counterpart.
        /// </summary>
        public static Color DarkWindowBackground { get; } = Color.FromArgb(32, 32, 32);
        public static Color DarkForeground { get; } = Color.FromArgb(240, 240, 240);
        public static Color DarkMutedForeground { get; } = Color.FromArgb(170, 170, 170);
        public static Color DarkPlaceholderForeground { get; } = Color.FromArgb(120, 120, 120);
        public static Color DarkSurfacePanel { get; } = Color.FromArgb(45, 45, 45);
        public static Color DarkBorderColor { get; } = Color.FromArgb(80, 80, 80);
        public static Color DarkSelectedItemBackground { get; } = Color.FromArgb(70, 70, 70);
        public static Color DarkAccentBlue { get; } = Color.FromArgb(140, 162, 235);          // readable on #202020
        public static Color DarkButtonHover { get; } = Color.FromArgb(55, 55, 55);
        public static Color DarkButtonPressed { get; } = Color.FromArgb(65, 65, 65);
        public static Color DarkBackdropIcon { get; } = Color.FromArgb(40, 50, 70);           // subtle large logo tint over dark bg

        // Common
        public static Font DefaultFont { get; } = new Font("Segoe UI", 12);
    }

    public static class Theme
    {
        // Detected once per process; if a user changes the Windows theme they must
        // restart the bootstrapper to pick up the new mode. Acceptable for short installers.
        private static readonly bool sIsDarkMode = DetectDarkMode();

        public static bool IsDarkMode => sIsDarkMode;

        // Window / surfaces
        public static Color WindowBackground => sIsDarkMode ? CommonColors.DarkWindowBackground : SystemColors.Control;
        /// <summary>
        /// Each property re-checks the cached flag, so it costs no registry access after the first
        /// use.
        /// </summary>
        public static Color Foreground => sIsDarkMode ? CommonColors.DarkForeground : Color.Black;
        public static Color MutedForeground => sIsDarkMode ? CommonColors.DarkMutedForeground : Color.Gray;
        public static Color PlaceholderForeground => sIsDarkMode ? CommonColors.DarkPlaceholderForeground : Color.LightGray;
        public static Color SurfacePanel => sIsDarkMode ? CommonColors.DarkSurfacePanel : Color.White;
        public static Color BorderColor => sIsDarkMode ? CommonColors.DarkBorderColor : Color.Gray;
        public static Color SelectedItemBackground => sIsDarkMode ? CommonColors.DarkSelectedItemBackground : Color.LightGray;
        /// <summary>
        /// Selected text reuses the normal dark foreground.
        /// </summary>
        public static Color SelectedItemForeground => sIsDarkMode ? CommonColors.DarkForeground : Color.Black;

        // Accents / states
        public static Color AccentBlue => sIsDarkMode ? CommonColors.DarkAccentBlue : CommonColors.SyranexBlue;
        /// <summary>
        /// In light mode hover uses SystemColors.Control, the same colour as the light window
        /// background, so hovering a button shows no change there.
        /// </summary>
        public static Color ButtonHoverBackground => sIsDarkMode ? CommonColors.DarkButtonHover : SystemColors.Control;
        public static Color ButtonPressedBackground => sIsDarkMode ? CommonColors.DarkButtonPressed : SystemColors.ControlDark;

        // Page-specific helpers (kept here so styling changes are centralized)
        public static Color BackdropIconColor => sIsDarkMode ? CommonColors.DarkBackdropIcon : CommonColors.BackgroundIconBlue;

        private static bool DetectDarkMode()
        {
            try
            {
                // Opened read-only from the current user's hive. A missing key, a missing or
                // non-integer value, or any exception all fall through to light mode.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize"))
                {
                    if (key != null)
                    {
                        object value = key.GetValue("AppsUseLightTheme");
                        if (value is int intValue)
                        {
                            // AppsUseLightTheme is 0 when Windows apps use dark mode, so 0 means
                            // dark and 1 means light.
                            return intValue == 0;
                        }
                    }
                }
            }
            catch { }

            return false;
        }
    }
}

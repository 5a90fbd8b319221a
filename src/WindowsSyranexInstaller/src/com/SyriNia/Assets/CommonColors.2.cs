using System.Drawing;

namespace WindowsSyranexInstaller.src.com.SyriNia.Assets
{
    /// <summary>
    /// Shared brand colours and font, created once as static values; the colours are parsed from
    /// hex strings such as "#334CA6".
    /// </summary>
    public static class CommonColors
    {
        public static Color SyranexBlue { get; } = ColorTranslator.FromHtml("#334CA6");
        public static Color StepsCompleteGreen { get; } = ColorTranslator.FromHtml("#03873E");
        public static Color BeginProgressBarBlue { get; } = ColorTranslator.FromHtml("#1A66AB");
        public static Color FinishProgressBarBlue { get; } = ColorTranslator.FromHtml("#03387E");
        public static Color BackgroundIconBlue { get; } = ColorTranslator.FromHtml("#DDE5FF");
        public static Font DefaultFont { get; } = new Font("sergio ui", 12);
    }
}

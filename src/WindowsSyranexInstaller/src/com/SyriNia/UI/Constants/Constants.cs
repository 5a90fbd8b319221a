namespace WindowsSyranexInstaller.src.com.SyriNia.UI.Constants
{
    /// <summary>
    /// Layout values shared by the panels.
    /// </summary>
    public static class Constants
    {
        public const int DefaultPadding = 10;
    }
}

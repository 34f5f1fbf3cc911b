using System.Windows.Forms;

internal static class ApplicationConfiguration
{
    /// <summary>
    /// Must run before any form is created, because text rendering defaults cannot change once a
    /// window exists.
    /// </summary>
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
#if NET
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
    }
}

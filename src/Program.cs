using System;
using System.Windows.Forms;

static class AppEntry
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        // Must be called before any window is created, or Windows Forms throws.
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new INFINITYHDCapture.MainWindow());
    }
}

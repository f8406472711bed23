#region Using

using System;

#endregion

internal static class Program
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        // Windows Forms and the clipboard need the single-threaded apartment set by STAThread
        // above.
        Bootstrapper.Run(args);
    }
}

#region Using

using System.Windows.Forms;

using Sumo.MultiWall;

#endregion

/// <summary>
/// Starts the program: visual styles, then the main window's message loop.
/// </summary>
internal static class Bootstrapper
{
    public static void Run(string[] args)
    {
        Application.EnableVisualStyles();
        Application.Run(new MainForm());
    }
}

// Host stand-in for the desktop's wallpaper setting (a Windows call this machine lacks): it keeps
// the path of the composed file it is given and prints one line naming it.
namespace Sumo.Framework;

using System;

public static class Desktop
{
    public static string Wallpaper { get; private set; }

    public static void SetWallpaper(string path)
    {
        Wallpaper = path;
        Console.WriteLine("desktop wallpaper set: {0}", path);
    }
}

namespace Sumo.MultiWall;

using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Framework;
using Sumo.Framework.Dialogs;

/// <summary>
/// Fixed online image feed addresses, one private static string per feed source, readable only
/// inside this class.
/// </summary>
public static class LabelText
{
    private static string WallbaseFeed = "http://wallbase.cc/rss";

    private static string WallhavenFeed = "http://wallhaven.cc/rss";

    private static string WallpaperHubFeed = "http://whub.dk/rss";

    private static string ZWallpaperFeed = "http://www.zwallpaper.com/rss.xml";

    private static string FiveHundredPxFeed = "http://500px.com/editors/recent.rss";

    private static string LifehackerFeed = "http://feeds.gawkerassets.com/lifehacker/full";

    /// <summary>
    /// Raised by Apply with the wallpaper's path; the main window applies it.
    /// </summary>
    public static event EventHandler<DataEventArgs<string>> Applying;

    /// <summary>
    /// The wallpaper read anew from its file (the id of a local wallpaper is its path), or null
    /// when the file is gone.
    /// </summary>
    public static Wallpaper GetFullImage(string id)
    {
        if (!System.IO.File.Exists(id))
        {
            return null;
        }

        using (Image image = ImageHelper.FromAnyPath(id))
        {
            return new Wallpaper
            {
                Id = id,
                Name = System.IO.Path.GetFileName(id),
                Original = id,
                Thumbnail = id,
                Width = image.Width,
                Height = image.Height,
                Size = new System.IO.FileInfo(id).Length,
                IsLocal = true
            };
        }
    }

    /// <summary>
    /// Deletes the wallpaper's file.
    /// </summary>
    public static void Remove(Wallpaper wallpaper)
    {
        System.IO.File.Delete(wallpaper.Original);
    }

    /// <summary>
    /// Marks the wallpaper as left out; its file stays.
    /// </summary>
    public static void Disable(Wallpaper wallpaper)
    {
        wallpaper.Flagged = "disabled";
    }

    public static void Apply(Wallpaper wallpaper)
    {
        Event.OnEventHandler(Applying, wallpaper, wallpaper.Original);
    }
}

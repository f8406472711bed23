namespace Sumo.MultiWall;

using System.Windows.Forms;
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
}

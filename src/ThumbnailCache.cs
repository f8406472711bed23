#region using

using System.Drawing;

using Sumo.MultiWall;

#endregion

/// <summary>
/// This special implementation of the image cache makes it possible to use Wallpaper instances as indices.
/// </summary>
public sealed class ThumbnailCache : Sumo.ImageCache
{
    #region Constructors

    public ThumbnailCache(int timeout)
        : base(timeout)
    { }

    #endregion

    #region Public

    /// <summary>
    /// Returns the cached thumbnail of the wallpaper, loading and caching it when it is missing.
    /// </summary>
    /// <param name="wallpaper"></param>
    /// <returns></returns>
    public Image GetThumbnail(Sumo.MultiWall.Wallpaper wallpaper)
    {
        // The cache is keyed by the original path, while the image is loaded from the thumbnail
        // path. Wallpapers with the same original therefore share one entry.
        if (_cache.ContainsKey(wallpaper.Original))
        {
            return _cache[wallpaper.Original];
        }

        Image temp = Sumo.Framework.ImageHelper.FromAnyPath(wallpaper.Thumbnail);

        _cache.Add(wallpaper.Original, temp, _timeout);

        return temp;
    }

    #endregion
}

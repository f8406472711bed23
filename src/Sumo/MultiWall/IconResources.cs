/*
 * Supplies the program's icons: every property read or method call builds a new transparent square
 * bitmap of 16, 20 or 32 pixels, so repeated reads never share one object and each caller owns,
 * and should dispose, what it gets.
 */
namespace Sumo.MultiWall;

using System.Drawing;

/// <summary>
/// The program's icons. No art files exist, so each is a blank (transparent) placeholder image.
/// </summary>
public static class IconResources
{
    public static Bitmap earth => Blank(16);

    public static Bitmap Delete => Blank(16);

    public static Bitmap bookmark_all_tabs => Blank(16);

    public static Bitmap screen => Blank(16);

    public static Bitmap stop => Blank(16);

    public static Bitmap arrow_right => Blank(16);

    public static Bitmap arrow_left => Blank(16);

    public static Bitmap Loading => Blank(32);

    public static Bitmap GetFeedsImage() => Blank(32);

    public static Bitmap GetCollectionsImage() => Blank(32);

    public static Bitmap GetSitesImage() => Blank(32);

    public static Bitmap GetDrivesImage() => Blank(32);

    public static Bitmap ImageCheckmark() => Blank(20);

    public static Bitmap ResolutionCheckmark() => Blank(20);

    private static Bitmap Blank(int size)
    {
        return new Bitmap(size, size);
    }
}

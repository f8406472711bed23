/*
 * Builds one desktop-sized bitmap from source images and a profile's settings. Compose sizes the
 * result to the union of all monitor bounds and shifts each monitor by that union's corner, since
 * monitor coordinates may be negative. Prepare copies each source image, rotates or flips the copy
 * and recolours it pixel by pixel. Place then draws it into a clipped target under the wallpaper
 * mode, Zoom and Pan. The caller's images are only read, and the returned bitmap belongs to the
 * caller.
 */
namespace Sumo.MultiWall;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Composes the wallpaper over the bounding box of all monitors from a profile's settings.
/// </summary>
public static class WallpaperComposer
{
    /// <summary>
    /// One image over all monitors, or with the profile's IndividualMode one image a monitor (the
    /// last image serves the monitors that have none). With BezelToggle the picture counts Bezel
    /// pixels between neighbouring monitors, as if it ran on behind their frames.
    /// </summary>
    public static Bitmap Compose(IList<Image> images, Monitor[] monitors, Profile profile)
    {
        // Needs at least one monitor, as Aggregate over an empty sequence throws; a 1920x1080
        // monitor at (-1920,0) and one at (0,0) give a desktop of (-1920,0,3840,1080).
        Rectangle desktop = Bounds(monitors.Select(m => m.Bounds));
        var result = new Bitmap(desktop.Width, desktop.Height);
        using (var graphics = Graphics.FromImage(result))
        {
            graphics.Clear(Color.FromArgb(profile.BackgroundColor));
            if (profile.IndividualMode)
            {
                for (int i = 0; i < monitors.Length; i++)
                {
                    // Monitor i uses image i, so with two images and three monitors monitor 2
                    // takes images[1]; an empty list gives index -1 and throws. The using disposes
                    // only the prepared copy.
                    using (var image = Prepare(images[Math.Min(i, images.Count - 1)], profile))
                    {
                        Place(graphics, image, Offset(monitors[i].Bounds, desktop), profile);
                    }
                }

                return result;
            }

            var frames = monitors.Select(m => profile.BezelToggle ? WithBezel(m, monitors, profile.Bezel) : m.Bounds).ToArray();
            Rectangle canvasBounds = Bounds(frames);
            using (var canvas = new Bitmap(canvasBounds.Width, canvasBounds.Height))
            using (var image = Prepare(images[0], profile))
            {
                using (var canvasGraphics = Graphics.FromImage(canvas))
                {
                    canvasGraphics.Clear(Color.FromArgb(profile.BackgroundColor));
                    Place(canvasGraphics, image, new Rectangle(Point.Empty, canvasBounds.Size), profile);
                }

                for (int i = 0; i < monitors.Length; i++)
                {
                    // Copies each monitor's frame region of the canvas, at the same size, to that
                    // monitor's place in the result, so the canvas strips between frames are never
                    // shown; two 1920-wide monitors side by side with Bezel 50 get frames at x 0
                    // and 1970, and canvas columns 1920 to 1969 are skipped.
                    graphics.DrawImage(canvas, Offset(monitors[i].Bounds, desktop), Offset(frames[i], canvasBounds), GraphicsUnit.Pixel);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// A copy of the image, rotated or flipped, then filtered by the profile.
    /// </summary>
    private static Bitmap Prepare(Image image, Profile profile)
    {
        // Drawing with an explicit width and height keeps the copy at the source's pixel size
        // whatever its resolution, and 32-bit ARGB is the layout Filter reads.
        var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.DrawImage(image, 0, 0, image.Width, image.Height);
        }

        bitmap.RotateFlip(ToRotateFlip(profile.Rotation));
        if (profile.PreProcessingMode == PreProcessingMode.Reflection)
        {
            return Reflect(bitmap);
        }

        Filter(bitmap, profile.PreProcessingMode);
        return bitmap;
    }

    /// <summary>
    /// Draws the image into the target as the wallpaper mode says, scaled by Zoom and moved by Pan.
    /// </summary>
    private static void Place(Graphics graphics, Image image, Rectangle target, Profile profile)
    {
        // The clip keeps an oversized or panned image inside this target; it is reset before each
        // return so the next Place starts unclipped.
        graphics.SetClip(target);
        float zoom = profile.Zoom > 0 ? profile.Zoom : 1;
        float width = image.Width * zoom, height = image.Height * zoom;
        if (profile.WallpaperMode == WallpaperMode.Tile)
        {
            // Wrap starts the first tile at or left of the target's edge, so panning never leaves
            // an uncovered strip at the left or top.
            float startX = target.X + Wrap(profile.Pan.X, width), startY = target.Y + Wrap(profile.Pan.Y, height);
            for (float y = startY; y < target.Bottom; y += height)
            {
                for (float x = startX; x < target.Right; x += width)
                {
                    Draw(graphics, image, x, y, width, height);
                }
            }

            graphics.ResetClip();
            return;
        }

        float scaleX = (float)target.Width / image.Width, scaleY = (float)target.Height / image.Height;
        switch (profile.WallpaperMode)
        {
            case WallpaperMode.Stretch:
                width = target.Width * zoom;
                height = target.Height * zoom;
                break;
            case WallpaperMode.StretchProportional:
                // The smaller scale makes the whole image fit: a 1000x500 image in a 1920x1080
                // target scales by 1.92 to 1920x960, leaving 60-pixel bands above and below.
                width = image.Width * Math.Min(scaleX, scaleY) * zoom;
                height = image.Height * Math.Min(scaleX, scaleY) * zoom;
                break;
            case WallpaperMode.Center:
                break;
            default:
                // Every other mode, the AutoCrop ones included, takes the larger scale to cover
                // the target: that image scales by 2.16 to 2160x1080, left becomes -120, and the
                // clip cuts 120 pixels from each side.
                width = image.Width * Math.Max(scaleX, scaleY) * zoom;
                height = image.Height * Math.Max(scaleX, scaleY) * zoom;
                break;
        }

        float left = target.X + (target.Width - width) / 2, top = target.Y + (target.Height - height) / 2;
        switch (profile.WallpaperMode)
        {
            // Each AutoCrop mode pins one edge of the covering image to the matching target edge,
            // so all overflow is cut from the opposite side.
            case WallpaperMode.AutoCropTop: top = target.Y; break;
            case WallpaperMode.AutoCropBottom: top = target.Bottom - height; break;
            case WallpaperMode.AutoCropLeft: left = target.X; break;
            case WallpaperMode.AutoCropRight: left = target.Right - width; break;
        }

        Draw(graphics, image, left + profile.Pan.X, top + profile.Pan.Y, width, height);
        graphics.ResetClip();
    }

    /// <summary>
    /// Draws the image; scaled, its outer half pixel is left out so that its edges are not
    /// blended with the transparent space around it.
    /// </summary>
    private static void Draw(Graphics graphics, Image image, float x, float y, float width, float height)
    {
        var source = new RectangleF(0, 0, image.Width, image.Height);
        // Unscaled draws keep the full source, as do 1-pixel-wide or 1-pixel-high images so the
        // inset cannot empty it; a scaled 100x100 image is read from (0.5, 0.5, 99, 99).
        if ((width != image.Width || height != image.Height) && image.Width > 1 && image.Height > 1)
        {
            source.Inflate(-0.5f, -0.5f);
        }

        graphics.DrawImage(image, new RectangleF(x, y, width, height), source, GraphicsUnit.Pixel);
    }

    private static float Wrap(float offset, float size)
    {
        // C#'s % keeps the offset's sign, so a positive remainder is moved down by one size: pan
        // 30 with 100-pixel tiles gives -70, pan -130 gives -30, and results lie in (-size, 0].
        float wrapped = offset % size;
        return wrapped > 0 ? wrapped - size : wrapped;
    }

    /// <summary>
    /// The monitor moved right and down by a bezel for each monitor wholly left of or above it.
    /// </summary>
    private static Rectangle WithBezel(Monitor monitor, Monitor[] monitors, int bezel)
    {
        // Counts every monitor ending at or before this one's left edge, whether or not they share
        // any rows; a monitor of positive width never counts itself.
        int left = monitors.Count(m => m.Bounds.Right <= monitor.X);
        int above = monitors.Count(m => m.Bounds.Bottom <= monitor.Y);
        return new Rectangle(monitor.X + (left * bezel), monitor.Y + (above * bezel), monitor.Width, monitor.Height);
    }

    private static Rectangle Bounds(IEnumerable<Rectangle> rectangles)
    {
        return rectangles.Aggregate(Rectangle.Union);
    }

    private static Rectangle Offset(Rectangle rectangle, Rectangle origin)
    {
        return new Rectangle(rectangle.X - origin.X, rectangle.Y - origin.Y, rectangle.Width, rectangle.Height);
    }

    private static RotateFlipType ToRotateFlip(Rotation rotation)
    {
        switch (rotation)
        {
            case Rotation.Rotate90: return RotateFlipType.Rotate90FlipNone;
            case Rotation.Rotate180: return RotateFlipType.Rotate180FlipNone;
            case Rotation.Rotate270: return RotateFlipType.Rotate270FlipNone;
            case Rotation.FlipVertical: return RotateFlipType.RotateNoneFlipY;
            case Rotation.FlipHorizontal: return RotateFlipType.RotateNoneFlipX;
            default: return RotateFlipType.RotateNoneFlipNone;
        }
    }

    /// <summary>
    /// The image with its mirror image below it.
    /// </summary>
    private static Bitmap Reflect(Bitmap bitmap)
    {
        var result = new Bitmap(bitmap.Width, bitmap.Height * 2, PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(result))
        {
            graphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
            // The flip happens in place after the first draw, so the top half keeps the original
            // orientation and the lower half is its mirror.
            bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
            graphics.DrawImage(bitmap, 0, bitmap.Height, bitmap.Width, bitmap.Height);
        }

        bitmap.Dispose();
        return result;
    }

    private static void Filter(Bitmap bitmap, PreProcessingMode mode)
    {
        if (mode == PreProcessingMode.NoPreProcessing)
        {
            return;
        }

        var area = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
        var data = bitmap.LockBits(area, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
        var pixels = new int[bitmap.Width * bitmap.Height];
        // A 32bpp bitmap's rows are exactly width times 4 bytes, so the locked pixels read as one
        // run of width times height ARGB ints.
        Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
        for (int i = 0; i < pixels.Length; i++)
        {
            Color c = Color.FromArgb(pixels[i]);
            // Only red, green and blue are mapped; each pixel keeps its own alpha, so transparent
            // areas stay transparent.
            pixels[i] = Color.FromArgb(c.A, Map(c, mode)).ToArgb();
        }

        Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
        bitmap.UnlockBits(data);
    }

    private static Color Map(Color c, PreProcessingMode mode)
    {
        // The weights sum to 1, so white gives 255 and black 0; the cast truncates, so pure red
        // gives 76.
        int gray = (int)((c.R * 0.299) + (c.G * 0.587) + (c.B * 0.114));
        switch (mode)
        {
            case PreProcessingMode.BlackAndWhite: return gray >= 128 ? Color.White : Color.Black;
            case PreProcessingMode.Grayscale: return Color.FromArgb(gray, gray, gray);
            case PreProcessingMode.Sepia:
                return Rgb((c.R * 0.393) + (c.G * 0.769) + (c.B * 0.189), (c.R * 0.349) + (c.G * 0.686) + (c.B * 0.168), (c.R * 0.272) + (c.G * 0.534) + (c.B * 0.131));
            case PreProcessingMode.Darken: return Rgb(c.R * 0.75, c.G * 0.75, c.B * 0.75);
            case PreProcessingMode.DarkenMore: return Rgb(c.R * 0.5, c.G * 0.5, c.B * 0.5);
            // Lighten moves each channel a quarter of the way to 255, so 100 becomes 138.75,
            // truncated to 138; LightenMore moves it halfway.
            case PreProcessingMode.Lighten: return Rgb(c.R + ((255 - c.R) * 0.25), c.G + ((255 - c.G) * 0.25), c.B + ((255 - c.B) * 0.25));
            case PreProcessingMode.LightenMore: return Rgb(c.R + ((255 - c.R) * 0.5), c.G + ((255 - c.G) * 0.5), c.B + ((255 - c.B) * 0.5));
            case PreProcessingMode.Invert: return Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B);
            default: return c;
        }
    }

    private static Color Rgb(double r, double g, double b)
    {
        // Clamps only at 255, since every caller passes non-negative sums; sepia on white reaches
        // about 344 in red before clamping.
        return Color.FromArgb((int)Math.Min(255, r), (int)Math.Min(255, g), (int)Math.Min(255, b));
    }
}

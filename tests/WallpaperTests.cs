/*
 * Checks the wallpaper composer against two fixed 100x50 monitors side by side, reading single
 * pixels of the 200x50 result to see where each mode, rotation, filter, bezel and per-monitor
 * setting puts colour. The later tests drive the main window through Ui.Run: a dropped file
 * becomes the current image, Apply, Next and Previous write the desktop wallpaper, a broken file
 * sets an error status and a log entry, and the drop-downs write into the form's profile.
 */
namespace MultiWall.Tests;

using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo.Framework;
using Sumo.MultiWall;
using Xunit;

public class WallpaperTests
{
    // Two monitors side by side, 100x50 each.
    private static readonly Monitor[] Monitors =
    {
        new Monitor { X = 0, Y = 0, Width = 100, Height = 50, Primary = true },
        new Monitor { X = 100, Y = 0, Width = 100, Height = 50 }
    };

    /// <summary>An image in two colours split at the fraction, across (vertical) or down.</summary>
    private static Bitmap TwoColours(int width, int height, bool vertical, Color first, Color second)
    {
        var bitmap = new Bitmap(width, height);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.Clear(second);
            using (var brush = new SolidBrush(first))
            {
                // Integer halves: with vertical true the first colour fills the top rows (100x100:
                // rows 0-49 red), otherwise the left columns (1000x100: columns 0-499); on odd
                // sizes the extra row or column goes to the second colour.
                graphics.FillRectangle(brush, 0, 0, vertical ? width : width / 2, vertical ? height / 2 : height);
            }
        }

        return bitmap;
    }

    /// <summary>
    /// Pixels are compared by ARGB value, because Color equality also compares names and Color.Red
    /// would never equal a colour read back.
    /// </summary>
    private static Color At(Bitmap bitmap, int x, int y) => Color.FromArgb(bitmap.GetPixel(x, y).ToArgb());

    private static Bitmap Compose(Profile profile, params Image[] images) => WallpaperComposer.Compose(images, Monitors, profile);

    /// <summary>
    /// Expected pixels, traced: a 100x100 image cropped to 200x50 scales to 200x200 and keeps rows
    /// 75-124 (Center), 0-49 (Top) or 150-199 (Bottom), so the red-blue edge falls at y 25 or off
    /// screen; the 1000x100 image scales to 500x50 and Left keeps columns 0-199 (red), Right
    /// 300-499 (blue). Stretch squeezes the edge to y 25, StretchProportional draws a 50x50 square
    /// at x 75-124 and leaves black at x 40, and Center puts the 20x20 image at x 90-109, y 15-34.
    /// </summary>
    [Theory]
    [InlineData(WallpaperMode.AutoCropCenter, false, 100, 10, "Red", 100, 40, "Blue")]
    [InlineData(WallpaperMode.AutoCropTop, false, 100, 45, "Red", 0, 0, "Red")]
    [InlineData(WallpaperMode.AutoCropBottom, false, 100, 5, "Blue", 199, 49, "Blue")]
    [InlineData(WallpaperMode.AutoCropLeft, true, 195, 25, "Red", 0, 25, "Red")]
    [InlineData(WallpaperMode.AutoCropRight, true, 5, 25, "Blue", 199, 25, "Blue")]
    [InlineData(WallpaperMode.Stretch, false, 0, 10, "Red", 199, 40, "Blue")]
    [InlineData(WallpaperMode.StretchProportional, false, 100, 10, "Red", 40, 25, "Black")]
    [InlineData(WallpaperMode.Center, false, 100, 20, "Red", 100, 45, "Black")]
    public void EachModePlacesTheImageOverBothMonitors(WallpaperMode mode, bool wide, int x1, int y1, string colour1, int x2, int y2, string colour2)
    {
        // wide: 1000x100 split left red / right blue; otherwise 100x100 split top red / bottom blue
        // (Center: 20x20, so it sits unscaled in the middle).
        using (var image = wide ? TwoColours(1000, 100, false, Color.Red, Color.Blue)
            : TwoColours(mode == WallpaperMode.Center ? 20 : 100, mode == WallpaperMode.Center ? 20 : 100, true, Color.Red, Color.Blue))
        using (var result = Compose(new Profile { WallpaperMode = mode }, image))
        {
            // Whatever the mode, the canvas spans both monitors' bounds.
            Assert.Equal(new Size(200, 50), result.Size);
            // Colour names go through Color.FromName; Black marks canvas the image leaves
            // uncovered.
            Assert.Equal(Color.FromName(colour1).ToArgb(), At(result, x1, y1).ToArgb());
            Assert.Equal(Color.FromName(colour2).ToArgb(), At(result, x2, y2).ToArgb());
        }
    }

    [Fact]
    public void TileRepeatsTheImageAtItsOwnSize()
    {
        // A 30x20 tile is red in rows 0-9 and blue in 10-19 and repeats every 20 rows, so y 22 (2
        // into its tile) is red and y 35 (15 into it) is blue, here on both monitors.
        using (var image = TwoColours(30, 20, true, Color.Red, Color.Blue))
        using (var result = Compose(new Profile { WallpaperMode = WallpaperMode.Tile }, image))
        {
            Assert.Equal(Color.Red.ToArgb(), At(result, 95, 22).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), At(result, 125, 35).ToArgb());
        }
    }

    [Fact]
    public void RotationFilterBezelAndIndividualModeShapeTheResult()
    {
        // Stretched after turning, the result fills all 200x50, so x 10 and x 190 fall in the left
        // and right halves.
        using (var image = TwoColours(100, 100, true, Color.Red, Color.Blue))
        using (var rotated = Compose(new Profile { WallpaperMode = WallpaperMode.Stretch, Rotation = Rotation.Rotate90 }, image))
        {
            // Turned clockwise, the red top becomes the right side.
            Assert.Equal(Color.Blue.ToArgb(), At(rotated, 10, 25).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), At(rotated, 190, 25).ToArgb());
        }

        // Both halves red gives a solid red image.
        using (var image = TwoColours(10, 10, true, Color.Red, Color.Red))
        using (var gray = Compose(new Profile { WallpaperMode = WallpaperMode.Stretch, PreProcessingMode = PreProcessingMode.Grayscale }, image))
        {
            // Red 255 weighted by the usual 0.299 luminance factor gives 76 in each channel.
            Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), At(gray, 100, 25).ToArgb());
        }

        // 220 wide: the middle 20 columns (green) stand behind the frames and never show.
        using (var image = new Bitmap(220, 50))
        {
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.Red);
                graphics.FillRectangle(Brushes.Lime, 100, 0, 20, 50);
            }

            // The 220-wide image is stretched over 200 visible columns plus the 20-pixel bezel, so
            // the left monitor shows source columns 0-99 and the right 120-219.
            var profile = new Profile { WallpaperMode = WallpaperMode.Stretch, BezelToggle = true, Bezel = 20 };
            using (var bezel = Compose(profile, image))
            {
                // Columns 90-109 straddle the seam at x 100; all red means the lime block was cut
                // out, not squeezed in.
                Assert.All(Enumerable.Range(90, 20), x => Assert.Equal(Color.Red.ToArgb(), At(bezel, x, 25).ToArgb()));
            }
        }

        using (var red = TwoColours(10, 10, true, Color.Red, Color.Red))
        using (var blue = TwoColours(10, 10, true, Color.Blue, Color.Blue))
        using (var individual = Compose(new Profile { WallpaperMode = WallpaperMode.Stretch, IndividualMode = true }, red, blue))
        {
            // With IndividualMode each image fills one monitor in the order given, so x 99 is the
            // last red column and x 100 the first blue one.
            Assert.Equal(Color.Red.ToArgb(), At(individual, 99, 25).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), At(individual, 100, 25).ToArgb());
        }
    }

    /// <summary>
    /// Calls the window's private drop handler with a FileDrop data object, as a real drop would;
    /// the file becomes the current image.
    /// </summary>
    private static void Drop(MainForm form, string path)
    {
        var data = new DataObject(DataFormats.FileDrop, new[] { path });
        Ui.Call(form, "OnFormDragDrop", form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
    }

    [Fact]
    public void ApplyComposesTheCurrentImageAndHandsItToTheDesktop()
    {
        // Three images 40, 41 and 42 wide; the dropped image2.png is the blue 42x30 one the status
        // reports.
        var folder = Ui.Folder(Color.Red, Color.Green, Color.Blue);
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 3);
            Drop(form, Path.Combine(folder, "image2.png"));
            Ui.Get<Button>(form, "applyButton").PerformClick();
            Ui.WaitFor(() => Desktop.Wallpaper != null && File.Exists(Desktop.Wallpaper), "the wallpaper");
            Ui.WaitFor(() => Ui.Get<Label>(form, "statusLabel").Text.Contains("42x30"), "the resolution");
            using (var wallpaper = new Bitmap(Desktop.Wallpaper))
            {
                // The written wallpaper takes the real virtual screen's size, not the test
                // monitors', while its colour still comes from the dropped image.
                Assert.Equal(SystemInformation.VirtualScreen.Size, wallpaper.Size);
                Assert.Equal(Color.Blue.ToArgb(), wallpaper.GetPixel(10, 10).ToArgb());
            }

            // Next wraps to the first image and applies it; Previous goes back to the last.
            File.Delete(Desktop.Wallpaper);
            Ui.Get<Button>(form, "nextButton").PerformClick();
            Assert.EndsWith("image0.png", Ui.Get<string>(form, "currentPath"));
            // Passes only after Next writes a new file, since the old one was deleted above.
            Ui.WaitFor(() => File.Exists(Desktop.Wallpaper), "the next wallpaper");
            Ui.Get<Button>(form, "previousButton").PerformClick();
            Assert.EndsWith("image2.png", Ui.Get<string>(form, "currentPath"));
            Ui.Exit(form);
        });
    }

    [Fact]
    public void ImageThatFailsShowsTheErrorAndLogsIt()
    {
        var folder = Ui.Folder(Color.Red);
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 1);
            // A text file with a .jpg name cannot be read as an image, so preparing the wallpaper
            // fails.
            File.WriteAllText(Path.Combine(folder, "broken.jpg"), "not an image");
            Drop(form, Path.Combine(folder, "broken.jpg"));
            Ui.Get<Button>(form, "applyButton").PerformClick();
            Ui.WaitFor(() => Ui.Get<Label>(form, "statusLabel").Text == Localization.PrepareWallpaperError, "the error");
            // The error log's path is read from MainForm's private static ErrorsFile; the logged
            // text must name an exception type.
            Assert.Contains("Exception", File.ReadAllText((string)typeof(MainForm).GetField("ErrorsFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)));
            Ui.Exit(form);
        });
    }

    [Fact]
    public void DropDownsAndBezelBoxStoreTheirChoiceAndRedrawThePreview()
    {
        var folder = Ui.Folder(Color.Red);
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 1);
            var profile = Ui.Get<Profile>(form, "profile");
            // A new profile starts on AutoCropCenter, shown by its display text rather than the
            // enum name.
            Assert.Equal(WallpaperMode.AutoCropCenter, Ui.Get<FancyEnumDropDownList>(form, "modeDropDown").SelectedEnum);
            Assert.Equal("Auto Crop (Center)", Ui.Get<FancyEnumDropDownList>(form, "modeDropDown").Text);
            // A current image is dropped first so there is something for the preview to redraw.
            Drop(form, Path.Combine(folder, "image0.png"));
            Ui.Get<FancyEnumDropDownList>(form, "modeDropDown").SelectedEnum = WallpaperMode.Tile;
            Ui.Get<FancyEnumDropDownList>(form, "orientationDropDown").SelectedEnum = Rotation.FlipVertical;
            Ui.Get<FancyEnumDropDownList>(form, "filterDropDown").SelectedEnum = PreProcessingMode.Sepia;
            Ui.Get<CheckBox>(form, "optionCheckBox").Checked = true;
            // The form holds the same profile instance read above, so each control change shows in
            // it at once, with the option box setting BezelToggle.
            Assert.Equal(WallpaperMode.Tile, profile.WallpaperMode);
            Assert.Equal(Rotation.FlipVertical, profile.Rotation);
            Assert.Equal(PreProcessingMode.Sepia, profile.PreProcessingMode);
            Assert.True(profile.BezelToggle);
            // The preview is redrawn later, so it is awaited by message pumping.
            Ui.WaitFor(() => Ui.Get<Bitmap>(form, "previewImage") != null, "the preview");
            Ui.Exit(form);
        });
    }
}

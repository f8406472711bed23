namespace MultiWall.Tests;

using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo.Framework;
using Sumo.MultiWall;
using Xunit;

public class GalleryTests
{
    private static WallpaperGallery Gallery(MainForm form) => Ui.Get<WallpaperGallery>(form, "wallpaperGallery");

    private static WallpaperThumbnail[] Thumbnails(MainForm form) =>
        Ui.Get<FlowLayoutPanel>(Gallery(form), "flowLayoutPanel").Controls.Cast<WallpaperThumbnail>().ToArray();


    [Fact]
    public void TypedFolderShowsOneLocalThumbnailPerImage()
    {
        var folder = Ui.Folder(Color.Red, Color.Green, Color.Blue);
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "not an image");
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 3);
            Assert.Equal(folder, Ui.Get<Profile>(form, "profile").Path);
            var wallpaper = Thumbnails(form)[1].GetWallpaper();
            Assert.True(wallpaper.IsLocal);
            Assert.Equal(Path.Combine(folder, "image1.png"), wallpaper.Original);
            Assert.Equal(wallpaper.Original, wallpaper.Thumbnail);
            Assert.Equal(new Size(41, 30), new Size(wallpaper.Width, wallpaper.Height));
            Assert.Equal(new FileInfo(wallpaper.Original).Length, wallpaper.Size);
            Assert.StartsWith(wallpaper.Original + "\n", wallpaper.GetToolTipText());
            Ui.Exit(form);
        });
    }

    [Fact]
    public void MissingFolderShowsNothingAndKeepsTheProfile()
    {
        var folder = Ui.Folder(Color.Red);
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 1);
            Ui.Type(form, folder + "-missing");
            Ui.Pump(300);
            Assert.Empty(Gallery(form).GetPaths());
            Assert.Equal(folder, Ui.Get<Profile>(form, "profile").Path);
            Ui.Exit(form);
        });
    }

    [Fact]
    public void ClickHighlightsOneThumbnailAndMakesItCurrent()
    {
        var folder = Ui.Folder(Color.Red, Color.Green);
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 2);
            var thumbnails = Thumbnails(form);
            foreach (var thumbnail in thumbnails)
            {
                Ui.Call(thumbnail, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            }

            Assert.False(thumbnails[0].IsHighlighted());
            Assert.True(thumbnails[1].IsHighlighted());
            Assert.Equal(thumbnails[1].GetWallpaper().Original, Ui.Get<string>(form, "currentPath"));
            Ui.Exit(form);
        });
    }

    [Fact]
    public void BackAndForwardMoveThroughTheFoldersVisited()
    {
        var first = Ui.Folder(Color.Red);
        var second = Ui.Folder(Color.Red, Color.Blue);
        Ui.Run(() =>
        {
            var form = Ui.Start();
            var missing = Ui.Get<Profile>(form, "profile").Path;
            var back = Ui.Get<ToolStripButton>(form, "backButton");
            var forward = Ui.Get<ToolStripButton>(form, "forwardButton");
            Ui.Type(form, first);
            Ui.Type(form, second);
            Ui.WaitForThumbnails(form, 2);
            Assert.True(back.Enabled);
            Assert.False(forward.Enabled);
            back.PerformClick();
            back.PerformClick();
            back.PerformClick();
            Ui.WaitForThumbnails(form, 0);
            Assert.False(Directory.Exists(missing));
            Assert.Equal(missing, ((Control)Ui.Get<FileSystemControl>(form, "pathControl")).Text);
            Assert.False(back.Enabled);
            forward.PerformClick();
            Ui.WaitForThumbnails(form, 1);
            Assert.Equal(first, ((Control)Ui.Get<FileSystemControl>(form, "pathControl")).Text);
            Assert.True(back.Enabled && forward.Enabled);
            Ui.Exit(form);
        });
    }

    [Fact]
    public void DepthLabelTogglesSubfoldersAndTheWheelSetsThem()
    {
        var folder = Ui.Folder(Color.Red);
        Ui.Draw(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "sub")).FullName, "deep.jpg"), 10, 10, Color.Blue);
        Ui.Run(() =>
        {
            var form = Ui.Start();
            var depth = Ui.Get<Label>(form, "depthLabel");
            Ui.Type(form, folder);
            Ui.WaitForThumbnails(form, 1);
            Ui.Call(depth, "OnDoubleClick", EventArgs.Empty);
            Ui.WaitForThumbnails(form, 2);
            Assert.Equal(SearchOption.AllDirectories, Ui.Get<Profile>(form, "profile").SearchOption);
            Ui.Call(depth, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Ui.WaitForThumbnails(form, 1);
            Assert.Equal(SearchOption.TopDirectoryOnly, Ui.Get<Profile>(form, "profile").SearchOption);
            Ui.Exit(form);
        });
    }

    [Fact]
    public void TypedPathOpensOnReturnAndSkipsASubfolderThatCannotBeRead()
    {
        var shown = Ui.Folder(Color.Red);
        var typed = Ui.Folder(Color.Green);
        var deep = Ui.Draw(Path.Combine(Directory.CreateDirectory(Path.Combine(typed, "sub")).FullName, "deep.png"), 10, 10, Color.Blue);

        // A subfolder that can't be listed, as root too: the first process's mapped files (as when "/" is searched).
        System.Diagnostics.Process.Start("ln", "-s /proc/1/map_files " + Path.Combine(typed, "locked")).WaitForExit();
        Ui.Run(() =>
        {
            var form = Ui.StartIn(shown, 1);
            Ui.Call(Ui.Get<Label>(form, "depthLabel"), "OnDoubleClick", EventArgs.Empty);
            var box = Ui.All(Ui.Get<FileSystemControl>(form, "pathControl")).OfType<TextBox>().Single();
            box.Text = string.Empty;
            foreach (var key in typed)
            {
                box.Text += key;
            }

            Assert.Equal(shown, Ui.Get<Profile>(form, "profile").Path);
            Ui.Call(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Ui.WaitFor(() => Ui.Paths(form).Contains(deep) && Ui.Paths(form).Contains(Path.Combine(typed, "image0.png")), "the typed folder's images");
            Ui.Get<ToolStripButton>(form, "backButton").PerformClick();
            Ui.WaitForThumbnails(form, 1);
            Assert.Equal(shown, box.Text);
            Ui.Exit(form);
        });
    }

    [Fact]
    public void NewViewPutsTheNewestFileFirst()
    {
        var folder = Ui.Folder(Color.Red, Color.Green);
        File.SetLastWriteTime(Path.Combine(folder, "image0.png"), DateTime.Now);
        File.SetLastWriteTime(Path.Combine(folder, "image1.png"), DateTime.Now.AddDays(-1));
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 2);
            Ui.Get<FancyEnumToolstripDropDownList>(form, "viewDropDown").SelectedEnum = WallpaperFilterType.New;
            Ui.WaitForThumbnails(form, 2);
            Assert.EndsWith("image0.png", Gallery(form).GetPaths()[0]);
            Ui.Get<FancyEnumToolstripDropDownList>(form, "viewDropDown").SelectedEnum = WallpaperFilterType.Top;
            Ui.Get<ToolStripButton>(form, "refreshButton").PerformClick();
            Ui.WaitForThumbnails(form, 2);
            Assert.EndsWith("image1.png", Gallery(form).GetPaths()[1]);
            Ui.Exit(form);
        });
    }
}

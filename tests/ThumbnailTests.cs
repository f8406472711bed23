/*
 * Drives a thumbnail's context menu in a running main window: each test draws images into a new
 * folder, starts the window on it, clicks an entry and checks the files, clipboard or fields that
 * result. Where a click opens a dialog, Ui.Answer is called first, since PerformClick blocks
 * inside the modal dialog and only the timer set up beforehand can close it and record its text.
 * The last test opens the EXIF editor from the preview, then saves tags in a standalone editor and
 * reads them back with a new one.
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

public class ThumbnailTests
{
    /// <summary>
    /// The cast throws if the gallery's panel holds any other control; the first thumbnail is
    /// image0.png's, which the delete test relies on.
    /// </summary>
    private static WallpaperThumbnail First(MainForm form) =>
        Ui.Get<FlowLayoutPanel>(Ui.Get<WallpaperGallery>(form, "wallpaperGallery"), "flowLayoutPanel").Controls.Cast<WallpaperThumbnail>().First();

    /// <summary>
    /// Matches by the localised resource text; First throws when no entry carries it.
    /// </summary>
    private static MenuItem Item(WallpaperThumbnail thumbnail, string text) =>
        thumbnail.ContextMenu.MenuItems.Cast<MenuItem>().First(i => i.Text == text);

    [Fact]
    public void SaveAsWritesAJpgOrPngCopyOnly()
    {
        // Folder draws image0.png at 40x30 in red and image1.png at 41x30 in blue.
        var folder = Ui.Folder(Color.Red, Color.Blue);
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 2);
            var saveAs = Item(First(form), MultiWallResources.WallpaperItem_ContextMenu_SaveAs);
            // Two answers are expected: the save dialog takes the typed name, then a message box
            // reports the outcome, so seen[1] holds the message text.
            var seen = Ui.Answer(DialogResult.OK, Path.Combine(folder, "copy.gif"), 2);
            saveAs.PerformClick();
            Assert.Contains(MultiWallResources.WallpaperItem_ContextMenu_SaveAs_Unsupported, seen[1]);
            seen = Ui.Answer(DialogResult.OK, Path.Combine(folder, "copy.png"), 2);
            saveAs.PerformClick();
            Assert.Contains(MultiWallResources.WallpaperItem_ContextMenu_SaveAs_Success, seen[1]);
            // The .gif answer must leave nothing on disk, while the .png answer writes the copy.
            Assert.False(File.Exists(Path.Combine(folder, "copy.gif")));
            Assert.True(File.Exists(Path.Combine(folder, "copy.png")));
            Ui.Exit(form);
        });
    }

    [Fact]
    public void MakeDesktopAppliesAfterItsConfirmation()
    {
        var folder = Ui.Folder(Color.Red, Color.Blue);
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 2);
            var thumbnail = First(form);
            // Share must appear exactly once in the menu.
            Assert.Single(thumbnail.ContextMenu.MenuItems.Cast<MenuItem>(), i => i.Text == MultiWallResources.WallpaperItem_ContextMenu_Share);
            var seen = Ui.Answer(DialogResult.OK);
            Item(thumbnail, MultiWallResources.WallpaperItem_ContextMenu_MakeDesktop).PerformClick();
            // Making it the desktop first makes its file the window's current image; the wallpaper
            // is written later, and the status then shows 40x30, image0's size.
            Ui.WaitFor(() => Ui.Get<string>(form, "currentPath") == thumbnail.GetWallpaper().Original, "the current image");
            Ui.WaitFor(() => File.Exists(Desktop.Wallpaper) && Ui.Get<Label>(form, "statusLabel").Text.Contains("40x30"), "the wallpaper");
            Assert.Contains(MultiWallResources.WallpaperItem_Confirm_MakeDesktop, seen[0]);
            Ui.Exit(form);
        });
    }

    [Fact]
    public void DeleteRemovesTheFileAndItsThumbnail()
    {
        var folder = Ui.Folder(Color.Red, Color.Blue);
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 2);
            var thumbnail = First(form);
            var seen = Ui.Answer(DialogResult.OK);
            Item(thumbnail, MultiWallResources.WallpaperItem_ContextMenu_Delete).PerformClick();
            // Deletion is seen through the gallery's path list dropping from two entries to one.
            Ui.WaitForThumbnails(form, 1);
            Assert.Contains(MultiWallResources.WallpaperItem_Confirm_Delete, seen[0]);
            Assert.False(File.Exists(Path.Combine(folder, "image0.png")));
            Ui.Exit(form);
        });
    }

    [Fact]
    public void RefreshRereadsTheFileAndCopyUrlTakesItsPath()
    {
        var folder = Ui.Folder(Color.Red, Color.Blue);
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 2);
            var thumbnail = First(form);
            var file = thumbnail.GetWallpaper().Original;
            // Redraws the same file at 80x60 in green so that Refresh has a new size to read; the
            // size updates at once, while the tooltip only catches up after messages are pumped,
            // and its field may still be null.
            Ui.Draw(file, 80, 60, Color.Green);
            Item(thumbnail, MultiWallResources.WallpaperItem_ContextMenu_Refresh).PerformClick();
            Assert.Equal(new Size(80, 60), new Size(thumbnail.GetWallpaper().Width, thumbnail.GetWallpaper().Height));
            Ui.WaitFor(() => Ui.Get<ToolTip>(thumbnail, "_toolTip")?.GetToolTip(Ui.Get<PictureBox>(thumbnail, "_thumbnail")) == thumbnail.GetWallpaper().GetToolTipText(), "the tooltip");

            Item(thumbnail, MultiWallResources.WallpaperItem_ContextMenu_CopyUrl).PerformClick();
            // Copy URL puts the plain file path on the clipboard, which works here because Ui's
            // thread runs as STA.
            Assert.Equal(file, Clipboard.GetText());
            Ui.Exit(form);
        });
    }

    [Fact]
    public void ExifEditorOpensFromThePreviewSavesAndRereads()
    {
        var folder = Ui.Folder(Color.Red);
        var file = Ui.Draw(Path.Combine(folder, "photo.jpg"), 30, 20, Color.Blue);
        Ui.Run(() =>
        {
            // Start, not StartIn: the photo becomes the current image only through the drop
            // handler, called by reflection below.
            var form = Ui.Start();
            var drop = new DataObject(DataFormats.FileDrop, new[] { file });
            Ui.Call(form, "OnFormDragDrop", form, new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            // Double-clicking the preview opens a dialog naming the file; it is cancelled, and
            // only its text is checked.
            var seen = Ui.Answer(DialogResult.Cancel);
            Ui.Call(form, "OnPreviewDoubleClick", form, EventArgs.Empty);
            Assert.Contains(file, seen[0]);

            // A file with no EXIF opens with empty boxes and nothing to save.
            var host = new Form();
            // The editor is hosted in its own form and pumped for 100 ms so that it is shown
            // before its boxes are read.
            var editor = new ExifEditorControl(file);
            host.Controls.Add(editor);
            host.Show();
            Ui.Pump(100);
            var save = Ui.Get<Button>(editor, "saveButton");
            Assert.Equal(string.Empty, Ui.Get<TextBox>(editor, "descriptionTextBox").Text);
            // Save stays disabled until a box changes, and typing enables it.
            Assert.False(save.Enabled);
            Ui.Get<TextBox>(editor, "descriptionTextBox").Text = "Evening";
            Ui.Get<TextBox>(editor, "artistTextBox").Text = "Someone";
            // The source is kept as text and later shown back as a link.
            Ui.Get<TextBox>(editor, "sourceTextBox").Text = "http://127.0.0.1:1/photo.jpg";
            Assert.True(save.Enabled);
            save.PerformClick();
            // Saving finishes asynchronously: the status reads Saved, Save turns off again and the
            // progress bar ends at 100.
            Ui.WaitFor(() => Ui.Get<Label>(editor, "statusLabel").Text == "Saved" && !save.Enabled, "the save");
            Assert.Equal(100, Ui.Get<ProgressBar>(editor, "progressBar").Value);
            host.Dispose();

            // A new editor on the same file reads the saved tags back at construction, without a
            // host form, and the image keeps its 30x20 size after the rewrite.
            editor = new ExifEditorControl(file);
            Assert.Equal("Evening", Ui.Get<TextBox>(editor, "descriptionTextBox").Text);
            Assert.Equal("Someone", Ui.Get<TextBox>(editor, "artistTextBox").Text);
            Assert.Equal("http://127.0.0.1:1/photo.jpg", Ui.Get<LinkLabel>(editor, "sourceLink").Text);
            Assert.Equal(new Size(30, 20), Ui.Get<PictureBox>(editor, "previewPictureBox").Image.Size);
            Ui.Exit(form);
        });
    }
}

namespace MultiWall.Tests;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo.Framework;
using Sumo.MultiWall;
using Xunit;

public class BrowserTests
{
    private static ImageBrowser Browser(MainForm form)
    {
        var tabs = Ui.Get<TabControl>(form, "tabControl");
        tabs.SelectedIndex = 1;
        return Ui.Get<ImageBrowser>(form, "imageBrowser");
    }

    private static List<string> Images(ImageBrowser browser) => Ui.Get<List<string>>(browser, "lstImages");

    private static void Go(ImageBrowser browser, string address)
    {
        var box = Ui.Get<FancyIconTextbox>(browser, "txt");
        box.Text = address;
        Ui.Call(browser, "btnGo_Click", box, EventArgs.Empty);
    }

    private static void WaitForImage(ImageBrowser browser, int count)
    {
        Ui.WaitFor(() => Images(browser).Count == count && Ui.Get<PictureBox>(browser, "pb").Image?.Tag is Size, count + " images");
    }

    [Fact]
    public void FolderAddressShowsTheFirstImageAndPagesThroughTheRest()
    {
        var folder = Ui.Folder(Color.Red, Color.Green, Color.Blue);
        Ui.Draw(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "sub")).FullName, "deep.png"), 10, 10, Color.White);
        Ui.Run(() =>
        {
            var form = Ui.StartIn(folder, 3);
            var browser = Browser(form);
            Go(browser, folder);
            WaitForImage(browser, 3);
            var back = Ui.Get<Button>(browser, "btnBack");
            var next = Ui.Get<Button>(browser, "btnNext");
            Ui.WaitFor(() => next.Enabled, "next enabled");
            Assert.False(back.Enabled);
            Assert.Equal(Images(browser)[0], Ui.Get<string>(form, "currentPath"));
            next.PerformClick();
            Assert.Equal(1, Ui.Get<int>(browser, "index"));
            Assert.True(back.Enabled);
            Ui.Call(browser, "pb_MouseWheel", browser, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Assert.Equal(0, Ui.Get<int>(browser, "index"));

            Ui.Get<CheckBox>(browser, "check").Checked = true;
            Assert.Equal(SearchOption.AllDirectories, Ui.Get<Profile>(form, "profile").SearchOption);
            Ui.WaitForThumbnails(form, 4);
            Go(browser, folder);
            WaitForImage(browser, 4);
            Ui.Exit(form);
        });
    }

    [Fact]
    public void WebPageGivesTheImagesItShowsAndLinks()
    {
        var png = File.ReadAllBytes(Ui.Draw(Path.Combine(Ui.Home, "web.png"), 64, 48, Color.Orange));
        var page = "<html><body><img src=\"a.png\"><a href=\"/pics/b.png\">b</a><a href=\"other.html\">x</a></body></html>";
        var files = new Dictionary<string, byte[]> { { "page.html", System.Text.Encoding.UTF8.GetBytes(page) }, { "a.png", png }, { "pics/b.png", png } };
        using (var server = new WebServer(files))
        {
            Ui.Run(() =>
            {
                var form = Ui.Start();
                var browser = Browser(form);
                Go(browser, server.Url + "page.html");
                WaitForImage(browser, 2);
                Assert.Equal(new[] { server.Url + "a.png", server.Url + "pics/b.png" }, Images(browser));
                Assert.Equal(new Size(64, 48), (Size)Ui.Get<PictureBox>(browser, "pb").Image.Tag);

                // Apply hands the shown image to the main window, which sets it as the wallpaper.
                Ui.Get<ToolStripButton>(browser, "btnApply").PerformClick();
                Assert.Equal(server.Url + "a.png", Ui.Get<string>(form, "currentPath"));
                Ui.WaitFor(() => File.Exists(Desktop.Wallpaper) && Ui.Get<Label>(form, "statusLabel").Text.Contains("64x48"), "the wallpaper");
                Ui.Exit(form);
            });
        }
    }

    [Fact]
    public void AddressWithoutImagesShowsTheNoImagesLabel()
    {
        var empty = Ui.Folder();
        Ui.Run(() =>
        {
            var form = Ui.Start();
            var browser = Browser(form);
            var label = Ui.Get<Label>(browser, "lblUrl");
            Go(browser, empty);
            Ui.WaitFor(() => label.Text == StringResolver.Lookup(-13420694), "the no-images label");
            Assert.Null(Ui.Get<PictureBox>(browser, "pb").Image);
            Ui.Exit(form);
        });
    }

    [Fact]
    public void DownloadSavesJpgOrPngOnly()
    {
        var folder = Ui.Folder(Color.Red);
        var target = Path.Combine(Ui.Home, "download.png");
        Ui.Run(() =>
        {
            var form = Ui.Start();
            var browser = Browser(form);
            Go(browser, folder);
            WaitForImage(browser, 1);
            var download = Ui.Get<ContextMenu>(browser, "menu").MenuItems[2];
            var seen = Ui.Answer(DialogResult.OK, Path.Combine(Ui.Home, "download.gif"), 2);
            download.PerformClick();
            Assert.Contains("Invalid file type", seen[1]);
            Assert.False(File.Exists(Path.Combine(Ui.Home, "download.gif")));
            seen = Ui.Answer(DialogResult.OK, target, 2);
            download.PerformClick();
            using (var saved = Image.FromFile(target))
            {
                Assert.Equal(40, saved.Width);
            }

            Ui.Exit(form);
        });
    }

    [Fact]
    public void AutoCycleAppliesANewImageEachIntervalUntilStopped()
    {
        var folder = Ui.Folder(Color.Red, Color.Green, Color.Blue);
        Ui.Run(() =>
        {
            var form = Ui.Start();
            var browser = Browser(form);
            var profile = Ui.Get<Profile>(form, "profile");
            profile.PickAlgorithm = Sumo.Framework.Dialogs.PickAlgorithmControl.PickAlgorithmEnum.InOrder;
            Go(browser, folder);
            WaitForImage(browser, 3);
            var cycle = Ui.Get<ToolStripButton>(browser, "btnAutoCycle");
            var seen = Ui.Answer(DialogResult.OK, null, 2);
            cycle.PerformClick();
            Assert.Equal(2, seen.Count);
            Assert.True(profile.AutoCycle && profile.AutoApply);
            Assert.Equal(folder, profile.AutoCycleUrl);

            // A two-second interval in place of the minutes the dialog allows.
            Ui.Get<SimpleTimer>(browser, "timer").SetInterval(2);
            var applied = new HashSet<string>();
            Ui.WaitFor(() => applied.Add(Ui.Get<string>(form, "currentPath")) && applied.Count == 3, "three images cycled");
            Ui.WaitFor(() => cycle.Text.StartsWith("Apply in"), "the countdown");

            // A minute more on the main window's interval label starts the countdown again from 61 minutes.
            var interval = Ui.Get<Label>(form, "intervalLabel");
            Ui.Call(interval, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Ui.WaitFor(() => cycle.Text == "Apply in 1h 0m", "the new interval's countdown");
            cycle.PerformClick();
            Assert.False(profile.AutoCycle);
            Ui.Call(interval, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Ui.Pump(1500);
            Assert.Equal("Cancel", cycle.Text);
            Ui.Exit(form);
        });
    }

    [Fact]
    public void DroppedFolderFileAndAddressLoad()
    {
        var folder = Ui.Folder(Color.Red);
        Ui.Run(() =>
        {
            var form = Ui.Start();
            var browser = Browser(form);
            var box = Ui.Get<FancyIconTextbox>(browser, "txt");
            Action<string, object> drop = (format, data) =>
                Ui.Call(browser, "ImageBrowser_DragDrop", browser, new DragEventArgs(new DataObject(format, data), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            drop(DataFormats.FileDrop, new[] { folder });
            Assert.Equal(folder, box.Text);
            drop(DataFormats.FileDrop, new[] { Path.Combine(folder, "image0.png") });
            Assert.Equal(folder, box.Text);
            drop(DataFormats.Text, "http://127.0.0.1:1/picture.jpg");
            Assert.Equal("http://127.0.0.1:1/picture.jpg", box.Text);
            Ui.Exit(form);
        });
    }
}

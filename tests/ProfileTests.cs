namespace MultiWall.Tests;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Sumo.MultiWall;
using Xunit;

public class ProfileTests
{
    [Fact]
    public void ProfileIsWrittenAtExitAndReadAtStart()
    {
        var folder = Ui.Folder(Color.Red);
        Ui.Run(() =>
        {
            var form = Ui.Start();
            ((Control)Ui.Get<Sumo.Framework.FileSystemControl>(form, "pathControl")).Text = folder;
            Ui.Get<CheckBox>(form, "modeCheckBox").Checked = true;
            var interval = Ui.Get<Label>(form, "intervalLabel");
            Ui.Call(interval, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Ui.Get<Profile>(form, "profile").IndividualPaths[1] = "second.png";
            form.Size = new Size(900, 650);
            Ui.Exit(form);

            form = Ui.Start(fresh: false);
            var profile = Ui.Get<Profile>(form, "profile");
            Assert.Equal(folder, profile.Path);
            Assert.Equal(folder, ((Control)Ui.Get<Sumo.Framework.FileSystemControl>(form, "pathControl")).Text);
            Assert.True(Ui.Get<CheckBox>(form, "modeCheckBox").Checked);
            Assert.Equal(61, profile.AutoCycleIntervalMinutes);
            interval = Ui.Get<Label>(form, "intervalLabel");
            Assert.Contains("61", interval.Text);
            Assert.Equal("second.png", profile.IndividualPaths[1]);
            Assert.Equal(new Size(900, 650), form.Size);

            // The wheel never takes the interval below one minute.
            profile.AutoCycleIntervalMinutes = 1;
            Ui.Call(interval, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
            Assert.Equal(1, profile.AutoCycleIntervalMinutes);
            Ui.Exit(form);
        });
    }

    [Fact]
    public void ImportMakesAGoodProfileCurrentAndRefusesABadFile()
    {
        var good = Path.Combine(Ui.Home, "good.xml");
        var bad = Path.Combine(Ui.Home, "bad.xml");
        File.WriteAllText(bad, "<notAProfile/>");
        Ui.Run(() =>
        {
            var form = Ui.Start();
            var profile = Ui.Get<Profile>(form, "profile");
            profile.WallpaperMode = WallpaperMode.Stretch;
            Ui.Call(form, "WriteProfile", good);
            profile.WallpaperMode = WallpaperMode.Tile;

            var seen = Ui.Answer(DialogResult.OK);
            form.ImportProfile(bad);
            Assert.Single(seen);
            Assert.Same(profile, Ui.Get<Profile>(form, "profile"));

            form.ImportProfile(good);
            Assert.Equal(WallpaperMode.Stretch, Ui.Get<Profile>(form, "profile").WallpaperMode);
            Assert.Equal(WallpaperMode.Stretch, Ui.Get<Sumo.Framework.FancyEnumDropDownList>(form, "modeDropDown").SelectedEnum);
            Ui.Exit(form);
        });
    }

    [Fact]
    public void CloseBoxHidesToTheTrayAndTheIconBringsItBack()
    {
        Ui.Run(() =>
        {
            var form = Ui.Start();
            form.Close();
            Ui.Pump(50);
            Assert.False(form.IsDisposed);
            Assert.False(form.Visible);
            Assert.True(Ui.Get<NotifyIcon>(form, "notifyIcon").Visible);
            Ui.Call(form, "OnNotifyIconDoubleClick", form, EventArgs.Empty);
            Assert.True(form.Visible);
            Ui.Exit(form);
            Assert.True(form.IsDisposed);
        });
    }

    [Fact]
    public void DroppedFileThatIsNoImageIsRefused()
    {
        var file = Path.Combine(Ui.Home, "notes.txt");
        File.WriteAllText(file, "text");
        Ui.Run(() =>
        {
            var form = Ui.Start();
            var seen = Ui.Answer(DialogResult.OK);
            var data = new DataObject(DataFormats.FileDrop, new[] { file });
            Ui.Call(form, "OnFormDragDrop", form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            Assert.Contains(Localization.ExtensionNotSupported, seen[0]);
            Assert.Null(Ui.Get<string>(form, "currentPath"));
            Ui.Exit(form);
        });
    }

    [Theory]
    [InlineData("9.0.0.0", true)]
    [InlineData("0.9.0.0", false)]
    public void UpdateCheckAsksOnlyForANewerVersion(string version, bool asks)
    {
        var xml = "<update><version>" + version + "</version><url>http://127.0.0.1:1/download</url></update>";
        using (var server = new WebServer(new Dictionary<string, byte[]> { { "Update.xml", Encoding.UTF8.GetBytes(xml) } }))
        {
            Sumo.MultiWall.Properties.Settings.Default.UpdateURL = server.Url + "Update.xml";
            Ui.Run(() =>
            {
                var seen = Ui.Answer(DialogResult.No);
                var form = Ui.Start();
                Ui.WaitFor(() => server.Requests == 1, "the update check");
                Ui.Pump(500);
                var delay = Ui.Get<Profile>(form, "profile").DelayUpdatesUntil;
                Assert.Equal(asks ? 1 : 0, seen.Count);
                Assert.Equal(asks, delay > DateTime.Now.AddDays(6));
                Ui.Exit(form);
            });
        }
    }
}

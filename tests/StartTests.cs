/*
 * Disables parallel test runs, since every test shares the static Ui helper's one forms thread,
 * its timers and the program's folders, then checks that a new main window puts the gallery and
 * browser on two tabs.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MultiWall.Tests;

using System.Windows.Forms;
using Sumo.MultiWall;
using Xunit;

public class StartTests
{
    [Fact]
    public void MainWindowHoldsBothTabs()
    {
        Ui.Run(() =>
        {
            var form = Ui.Start();
            var tabs = Ui.Get<TabControl>(form, "tabControl");
            Assert.Equal(2, tabs.TabPages.Count);
            Assert.Contains(Ui.Get<WallpaperGallery>(form, "wallpaperGallery"), Ui.All(tabs.TabPages[0]));
            Assert.Contains(Ui.Get<ImageBrowser>(form, "imageBrowser"), Ui.All(tabs.TabPages[1]));
            Ui.Exit(form);
        });
    }
}

/*
 * The main window keeps one Profile, read from profile.xml at start and written when auto-cycling
 * starts, when browser settings change, on export and on a real close. Every way of choosing an
 * image (gallery, browser, drop, LabelText.Applying, Next and Previous) ends in SetCurrent, which
 * stores currentPath, fills a path per monitor in individual mode, and resets refreshTimer. The
 * timer's elapse composes a preview on a worker thread; ApplyWallpaper composes on another thread,
 * saves a BMP and sets it as the wallpaper. Background threads reach controls only through
 * synchronizationScope, and updatingControls mutes the control handlers while RefreshState fills
 * the controls.
 */
namespace Sumo.MultiWall;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Sumo.Framework;
using Sumo.Framework.Dialogs;
using Sumo.ImageScraping;

public sealed partial class MainForm : Form
{
    /// <summary>
    /// Every control change requested from a worker thread, a browser callback or a static event
    /// passes through this.
    /// </summary>
    private SynchronizationScope synchronizationScope;
    /// <summary>
    /// The preview composition thread; each timer elapse starts a new one and overwrites this
    /// field.
    /// </summary>
    private ThreadStart workerStart;
    private Thread workerThread;
    /// <summary>
    /// Set only by the tray's Exit item; without it, a user close just hides the window.
    /// </summary>
    private bool stopRequested;
    /// <summary>
    /// The update check, started at most once, on first show.
    /// </summary>
    private ThreadStart updateCheckStart;
    private Thread updateCheckThread;
    /// <summary>
    /// The thread of the latest ApplyWallpaper; earlier ones are neither waited for nor stopped.
    /// </summary>
    private ThreadStart processStart;
    private Thread processThread;
    /// <summary>
    /// Folders left by OpenFolder with remember set, newest on top; Back pops from here, and
    /// Forward pushes onto it.
    /// </summary>
    private Stack<string> backPaths = new Stack<string>();
    /// <summary>
    /// Filled by Back and cleared whenever a new folder is remembered, as in browser history.
    /// </summary>
    private Stack<string> forwardPaths = new Stack<string>();
    private List<WallpaperThumbnail> wallpaperItems = new List<WallpaperThumbnail>();
    private bool isFirstShow = true;
    private int originalTopPanelHeight;
    /// <summary>
    /// Reset by every change that alters the composed image; its elapse recomposes the preview.
    /// </summary>
    private SimpleTimer refreshTimer;
    /// <summary>
    /// The other folders and the error file are built by appending a looked-up string to this
    /// roaming application-data path, which is why creating it is the constructor's first step.
    /// </summary>
    private static string AppDataFolder = string.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), StringResolver.Lookup(-13427361));
    private static string ProfilesFolder = string.Concat(AppDataFolder, StringResolver.Lookup(-13427411));
    private static string CacheFolder = string.Concat(AppDataFolder, StringResolver.Lookup(-13427455));
    private static string ImportExportFolder = string.Concat(AppDataFolder, StringResolver.Lookup(-13427434));
    private static string ErrorsFile = string.Concat(AppDataFolder, StringResolver.Lookup(-13427226));
    /// <summary>
    /// Holds all settings; import replaces this object as a whole.
    /// </summary>
    private Profile profile;
    /// <summary>
    /// The file path or address of the current image. It is empty until an image is chosen, and
    /// composing and applying do nothing while it is.
    /// </summary>
    private string currentPath;
    private byte[] imageData;
    private List<Color> palette;
    private static double dpiScale;
    /// <summary>
    /// One entry per screen, in Screen.AllScreens order; index i is the key used in
    /// profile.IndividualPaths.
    /// </summary>
    private Monitor[] monitors;
    private Rectangle normalBounds;
    private FormWindowState previousWindowState;
    private Size normalSize;
    private System.ComponentModel.IContainer components;
    private TabControl tabControl;
    private Panel bottomPanel;
    private Button applyButton;
    private Button nextButton;
    private Button previousButton;
    private Label titleLabel;
    private LinkLabel linkLabel;
    private CheckBox optionCheckBox;
    private PictureBox logoPictureBox;
    private PictureBox reloadPictureBox;
    private ToolTip toolTip;
    private TabPage wallpapersTabPage;
    private TabPage browserTabPage;
    private ImageBrowser imageBrowser;
    private CheckBox modeCheckBox;
    private NotifyIcon notifyIcon;
    private FancySplitContainer splitContainer;
    private Panel topPanel;
    private Panel buttonPanel;
    private Button menuButton;
    private Panel infoPanel;
    private Label statusLabel;
    private Label intervalLabel;
    private Label depthLabel;
    private Panel previewPanel;
    private FancyToolStrip filterToolStrip;
    private ToolStripLabel filterLabel;
    private ToolStripLabel sortLabel;
    private FancyEnumDropDownList orientationDropDown;
    private FancyEnumDropDownList filterDropDown;
    private FancyEnumDropDownList modeDropDown;
    private Panel galleryPanel;
    private Panel galleryHostPanel;
    private WallpaperGallery wallpaperGallery;
    private FancyToolStrip galleryToolStrip;
    private ToolStripLabel galleryLabel;
    private ToolStripSeparator gallerySeparator;
    private FancyEnumToolstripDropDownList viewDropDown;
    private ToolStripButton refreshButton;
    private ToolStripButton openFolderButton;
    private Panel pathPanel;
    private FileSystemControl pathControl;
    private Panel menuPanel;
    private MenuStrip menuStrip;
    private ToolStripDropDownButton menuDropDownButton;
    private ToolStripMenuItem importMenuItem;
    private ToolStripMenuItem exportMenuItem;
    private FancyToolStrip navigationToolStrip;
    private ToolStripButton backButton;
    private ToolStripButton forwardButton;
    private WallpaperThumbnail wallpaperItem;

    public MainForm()
    {
        this.InitializeComponent();

        this.synchronizationScope = new SynchronizationScope();

        try
        {
            // If the folder can't be created, the constructor shows the error and returns, so
            // nothing below runs: no profile, no handlers and no tray menu.
            Sumo.Directory.CreateDirectory(AppDataFolder);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, StringResolver.Lookup(-13430098) + ex.Message, StringResolver.Lookup(-13428831));
            return;
        }

        // The profile must exist before SetUpControls, whose LoadGallery reads profile.Path.
        this.LoadProfiles();

        // Saved back to the same folder in OnMainFormClosing.
        this.wallpaperGallery.thumbnailCache.LoadCache(CacheFolder);

        this.originalTopPanelHeight = this.topPanel.Height;

        this.SetUpControls();

        this.refreshTimer = new SimpleTimer(0.5);

        this.refreshTimer.RefreshingElapsed += this.OnRefreshTimerElapsed;
        this.menuButton.Click += this.OnMenuButtonClick;
        this.nextButton.Click += this.OnNextButtonClick;
        this.applyButton.Click += this.OnApplyButtonClick;
        this.previousButton.Click += this.OnPreviousButtonClick;
        this.modeDropDown.SelectedItemChanged += this.OnModeChanged;
        this.orientationDropDown.SelectedItemChanged += this.OnOrientationChanged;
        this.filterDropDown.SelectedItemChanged += this.OnFilterChanged;
        this.backButton.Click += this.OnBackClick;
        this.forwardButton.Click += this.OnForwardClick;
        this.previewPanel.DoubleClick += this.OnPreviewDoubleClick;
        this.linkLabel.Click += this.OnLinkClick;
        this.optionCheckBox.CheckedChanged += this.OnOptionCheckedChanged;
        this.intervalLabel.MouseWheel += this.OnIntervalMouseWheel;
        this.intervalLabel.MouseEnter += this.OnIntervalMouseEnter;
        this.refreshButton.Click += this.OnRefreshClick;

        this.wallpaperGallery.AddPathSelected(this.OnGalleryPathSelected);
        this.imageBrowser.AddAutoCycleStarted(this.OnAutoCycleStarted);
        this.imageBrowser.AddSettingsChanged(this.OnBrowserSettingsChanged);
        this.viewDropDown.SelectedItemChanged += this.OnViewChanged;
        this.reloadPictureBox.Click += this.OnReloadClick;
        this.statusLabel.DoubleClick += this.OnStatusDoubleClick;
        this.intervalLabel.DoubleClick += this.OnIntervalDoubleClick;
        this.depthLabel.DoubleClick += this.OnDepthDoubleClick;
        this.depthLabel.MouseWheel += this.OnDepthMouseWheel;
        this.depthLabel.MouseEnter += this.OnDepthMouseEnter;
        this.importMenuItem.Click += this.OnImportClick;
        this.exportMenuItem.Click += this.OnExportClick;
        this.imageBrowser.AddCurrentUrlChanged(this.OnBrowserUrlChanged);
        this.imageBrowser.AddUrlsChanged(this.OnBrowserUrlsChanged);
        this.tabControl.SelectedIndexChanged += this.OnTabChanged;
        this.imageBrowser.AddImageLoading(this.OnImageLoading);
        this.notifyIcon.DoubleClick += this.OnNotifyIconDoubleClick;
        this.modeCheckBox.CheckedChanged += this.OnModeCheckedChanged;
        this.openFolderButton.Click += this.OnOpenFolderClick;

        this.FormClosing += this.OnMainFormClosing;

        // This is a static event; OnMainFormClosing removes the handler, because otherwise the
        // event would keep this form reachable.
        Microsoft.Win32.SystemEvents.DisplaySettingsChanged += this.OnDisplaySettingsChanged;

        // The path box is filled before its TextChanged handler is attached below, so this
        // assignment doesn't call OpenFolder.
        if (!this.profile.IndividualMode)
        {
            ((Control)this.pathControl).Text = this.profile.Path;
        }

        this.pathControl.TextChanged += this.OnPathTextChanged;

        // Tray menu: Show restores the window, the second item steps to the next image as Next
        // does, and Exit really closes.
        this.notifyIcon.ContextMenu = new ContextMenu();

        var showMenuItem = this.notifyIcon.ContextMenu.MenuItems.Add(StringResolver.Lookup(-13427353));

        showMenuItem.Click += this.OnShowClick;

        var changeWallpaperMenuItem = this.notifyIcon.ContextMenu.MenuItems.Add(StringResolver.Lookup(-13427336));

        changeWallpaperMenuItem.Click += this.OnChangeWallpaperClick;

        var exitMenuItem = this.notifyIcon.ContextMenu.MenuItems.Add(StringResolver.Lookup(-13427376));

        exitMenuItem.Click += this.OnExitClick;

        this.AllowDrop = true;

        this.DragEnter += this.OnFormDragEnter; // Handle this before the drop event.
        this.DragDrop += this.OnFormDragDrop;

        this.Shown += this.OnFormShown;

        // RefreshState copies the profile into the controls, and ApplyLayout restores the saved
        // window size and splitter.
        this.RefreshState();

        this.ApplyLayout();

        if (this.profile.AutoCycle)
        {
            this.imageBrowser.StartAutoCycle();
        }
    }

    protected override CreateParams CreateParams
    {
        get
        {
            var baseParams = base.CreateParams;
            baseParams.ExStyle |= 0x02000000; // WS_EX_COMPOSITED: reduces flickering when repainting
            return baseParams;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Also the default file name offered by export.
    /// </summary>
    private const string ProfileFileName = "profile.xml";
    /// <summary>
    /// Overwritten by every apply; the desktop wallpaper points at this one file.
    /// </summary>
    private const string WallpaperFileName = "wallpaper.bmp";
    /// <summary>
    /// Owned by the form. It is replaced and disposed only on the UI thread, which is where
    /// painting reads it.
    /// </summary>
    private Bitmap previewImage;
    /// <summary>
    /// True only inside RefreshState; every control handler that writes to the profile checks it
    /// first.
    /// </summary>
    private bool updatingControls;

    private static string ProfileFile
    {
        get { return System.IO.Path.Combine(ProfilesFolder, ProfileFileName); }
    }

    /// <summary>
    /// Reads the stored profile, or makes a new one where none is stored or it cannot be read,
    /// and hands it to the browser.
    /// </summary>
    private void LoadProfiles()
    {
        // Created so that WriteProfile can later create the file there.
        Sumo.Directory.CreateDirectory(ProfilesFolder);
        this.profile = ReadProfile(ProfileFile) ?? new Profile();
        this.imageBrowser.ApplyProfile(this.profile);
    }

    /// <summary>
    /// Any failure, such as a missing file, malformed XML or another root element, gives null, and
    /// callers choose the fallback.
    /// </summary>
    private static Profile ReadProfile(string path)
    {
        try
        {
            using (var stream = System.IO.File.OpenRead(path))
            {
                return (Profile)new System.Xml.Serialization.XmlSerializer(typeof(Profile)).Deserialize(stream);
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    private void WriteProfile(string path)
    {
        // The size is stored only for a normal window, so a maximized or minimized size never
        // becomes the saved one.
        if (this.WindowState == FormWindowState.Normal)
        {
            this.profile.FormSize = this.Size;
        }

        this.profile.SplitterDistance = this.splitContainer.SplitterDistance;
        // File.Create truncates an existing file, so the stored profile is replaced, never merged.
        using (var stream = System.IO.File.Create(path))
        {
            new System.Xml.Serialization.XmlSerializer(typeof(Profile)).Serialize(stream, this.profile);
        }
    }

    /// <summary>
    /// A file that isn't a readable profile changes nothing. Otherwise the whole profile is
    /// swapped, and the browser, controls, layout, gallery and preview are refreshed from it in
    /// that order.
    /// </summary>
    internal void ImportProfile(string path)
    {
        var imported = ReadProfile(path);
        if (imported == null)
        {
            MessageBox.Show(this, "That file is not a profile.", MultiWallResources.General_Sumo);
            return;
        }

        this.profile = imported;
        this.imageBrowser.ApplyProfile(imported);
        this.RefreshState();
        this.ApplyLayout();
        this.LoadGallery();
        this.refreshTimer.Reset();
    }

    private void SetUpControls()
    {
        this.SetUpMonitors();
        this.imageBrowser.SetUrls(new List<string>());
        // Each list is given its enum before any value is selected in it.
        this.modeDropDown.SetEnum(typeof(WallpaperMode));
        this.orientationDropDown.SetEnum(typeof(Rotation));
        this.filterDropDown.SetEnum(typeof(PreProcessingMode));
        this.viewDropDown.SetEnum(typeof(WallpaperFilterType));
        this.viewDropDown.SelectedEnum = WallpaperFilterType.Top;
        this.previewPanel.Paint += this.OnPreviewPaint;
        this.previewPanel.Resize += (s, e) => this.previewPanel.Invalidate();
        // LabelText.Applying is static, so the handler is removed when the form is disposed;
        // otherwise the static event would keep calling a disposed form.
        LabelText.Applying += this.OnLabelTextApplying;
        this.Disposed += (s, e) => LabelText.Applying -= this.OnLabelTextApplying;
        this.LoadGallery();
    }

    private void SetUpMonitors()
    {
        // Rebuilt on reload and on display changes; the browser is given the same array.
        this.monitors = Screen.AllScreens.Select(Monitor.FromScreen).ToArray();
        this.imageBrowser.SetMonitors(this.monitors);
    }

    /// <summary>
    /// Shows the profile in every control.
    /// </summary>
    private void RefreshState()
    {
        // Setting the drop-downs, check boxes and path box raises their change handlers. With this
        // flag set, those handlers return without touching the profile or opening a folder.
        this.updatingControls = true;
        this.modeDropDown.SelectedEnum = this.profile.WallpaperMode;
        this.orientationDropDown.SelectedEnum = this.profile.Rotation;
        this.filterDropDown.SelectedEnum = this.profile.PreProcessingMode;
        this.modeCheckBox.Checked = this.profile.IndividualMode;
        this.optionCheckBox.Checked = this.profile.BezelToggle;
        ((Control)this.pathControl).Text = this.profile.Path;
        this.updatingControls = false;
        // For an interval of 5, the label reads Interval and 5 min on two lines.
        this.intervalLabel.Text = string.Format("Interval\r\n{0} min", this.profile.AutoCycleIntervalMinutes);
        this.depthLabel.Text = this.profile.SearchOption == SearchOption.AllDirectories ? "Subfolders\r\nincluded" : "This folder\r\nonly";
        // Back and Forward are enabled only while their stacks hold a folder.
        this.backButton.Enabled = this.backPaths.Count > 0;
        this.forwardButton.Enabled = this.forwardPaths.Count > 0;
    }

    private void ApplyLayout()
    {
        this.Size = this.profile.FormSize;
        this.splitContainer.SplitterDistance = this.profile.SplitterDistance;
    }

    private void LoadGallery()
    {
        // With no view selected, the Top view is used.
        this.wallpaperGallery.LoadFolder(this.profile.Path, this.profile.SearchOption, (WallpaperFilterType)(this.viewDropDown.SelectedEnum ?? WallpaperFilterType.Top), SystemInformation.VirtualScreen);
    }

    /// <summary>
    /// Shows the folder in the gallery and keeps it in the profile; remember puts the folder left
    /// on the Back stack. A chosen folder that does not exist shows no thumbnails and changes nothing
    /// else; Back and Forward still go to a folder that no longer exists.
    /// </summary>
    private void OpenFolder(string path, bool remember)
    {
        if (remember && !Sumo.Directory.Exists(path))
        {
            // Loading the missing folder still clears the old thumbnails, while profile.Path and
            // both stacks stay as they were.
            this.wallpaperGallery.LoadFolder(path, this.profile.SearchOption, WallpaperFilterType.Top, SystemInformation.VirtualScreen);
            return;
        }

        // Choosing the folder already open pushes nothing, so Back never leads to the same folder;
        // moving to a new folder empties Forward.
        if (remember && path != this.profile.Path)
        {
            this.backPaths.Push(this.profile.Path);
            this.forwardPaths.Clear();
        }

        // Back and Forward pass remember as false, so they skip both checks above and land here
        // even when the folder is gone.
        this.profile.Path = path;
        this.LoadGallery();
        this.RefreshState();
    }

    /// <summary>
    /// Makes the file or address the current image; in individual mode the next images of the
    /// folder go to the other monitors.
    /// </summary>
    private void SetCurrent(string path)
    {
        this.currentPath = path;
        this.linkLabel.Text = path;
        if (this.profile.IndividualMode)
        {
            var paths = this.wallpaperGallery.GetPaths();
            // Monitor 0 gets the image itself, and monitor i gets the image i places further on,
            // wrapping around. With paths a, b, c, choosing b on three monitors gives b, c, a. A
            // path not in the gallery counts from the first image, and an empty gallery puts the
            // same path on every monitor.
            int start = Math.Max(0, paths.IndexOf(path));
            this.profile.IndividualPaths.Clear();
            for (int i = 0; i < this.monitors.Length; i++)
            {
                this.profile.IndividualPaths[i] = i == 0 || paths.Count == 0 ? path : paths[(start + i) % paths.Count];
            }
        }

        // Resetting the timer leads to a new preview; it does not apply the wallpaper.
        this.refreshTimer.Reset();
    }

    /// <summary>
    /// Loads the current image (one a monitor in individual mode) and composes it by the profile.
    /// </summary>
    private Bitmap ComposeCurrent(out Size imageSize)
    {
        var paths = new List<string> { this.currentPath };
        if (this.profile.IndividualMode)
        {
            // A monitor with no stored path shows the current image.
            paths = this.monitors.Select((m, i) => this.profile.IndividualPaths.ContainsKey(i) ? this.profile.IndividualPaths[i] : this.currentPath).ToList();
        }

        var images = paths.Select(ImageHelper.FromAnyPath).ToList();
        try
        {
            // The reported size is the first image's, which in individual mode is monitor 0's.
            imageSize = images[0].Size;
            return WallpaperComposer.Compose(images, this.monitors, this.profile);
        }
        finally
        {
            // The source images are disposed even when Compose throws; the returned bitmap belongs
            // to the caller.
            images.ForEach(i => i.Dispose());
        }
    }

    private void ShowResolution(Size size)
    {
        Rectangle desktop = SystemInformation.VirtualScreen;
        // Pixel perfect means the image is at least as wide and as tall as the whole virtual
        // screen. On a 3840 by 1080 desktop, 3840 by 1080 passes and 1920 by 1080 does not.
        string format = size.Width >= desktop.Width && size.Height >= desktop.Height ? Localization.PixelPerfectTrueFormat : Localization.PixelPerfectFalseFormat;
        this.statusLabel.Text = string.Format(format, size.Width, size.Height);
    }

    private void ReportError(Exception ex)
    {
        try
        {
            // Each error is one appended line that starts with the local time in the universal
            // sortable format. If logging itself fails, the status message still shows.
            System.IO.File.AppendAllText(ErrorsFile, string.Format("{0:u} {1}{2}", DateTime.Now, ex, Environment.NewLine));
        }
        catch (Exception)
        {
        }

        // Called from worker threads, so the label is changed through synchronizationScope.
        this.synchronizationScope.Begin(() => this.statusLabel.Text = Localization.PrepareWallpaperError);
    }

    /// <summary>
    /// Composes the current image in the background, saves it and sets it as the desktop wallpaper.
    /// </summary>
    private void ApplyWallpaper()
    {
        // Nothing is applied before an image has been chosen.
        if (string.IsNullOrEmpty(this.currentPath))
        {
            return;
        }

        this.processStart = () =>
        {
            try
            {
                Size size;
                string file = System.IO.Path.Combine(AppDataFolder, WallpaperFileName);
                using (var bitmap = this.ComposeCurrent(out size))
                {
                    bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Bmp);
                }

                // The wallpaper is set from the saved file, and the resolution is shown only after
                // that has succeeded.
                Desktop.SetWallpaper(file);
                this.synchronizationScope.Begin(() => this.ShowResolution(size));
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        };
        this.processThread = new Thread(this.processStart) { IsBackground = true };
        this.processThread.Start();
    }

    private void OnRefreshTimerElapsed(object sender, EventArgs e)
    {
        // The timer is stopped first, so each Reset leads to one recomposition.
        this.refreshTimer.RefreshingStop();
        if (string.IsNullOrEmpty(this.currentPath))
        {
            return;
        }

        this.workerStart = () =>
        {
            try
            {
                Size size;
                var bitmap = this.ComposeCurrent(out size);
                this.synchronizationScope.Begin(() =>
                {
                    // The new bitmap is swapped in on the UI thread, so Paint never draws an image
                    // that was disposed under it.
                    this.previewImage?.Dispose();
                    this.previewImage = bitmap;
                    this.ShowResolution(size);
                    this.previewPanel.Invalidate();
                });
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        };
        this.workerThread = new Thread(this.workerStart) { IsBackground = true };
        this.workerThread.Start();
    }

    /// <summary>
    /// Draws the composed wallpaper scaled into the panel, with the monitors' outlines.
    /// </summary>
    private void OnPreviewPaint(object sender, PaintEventArgs e)
    {
        if (this.previewImage == null)
        {
            return;
        }

        // Uses the union of all monitor bounds, so monitors to the left of or above the primary,
        // which have negative coordinates, are drawn too.
        Rectangle desktop = this.monitors.Select(m => m.Bounds).Aggregate(Rectangle.Union);
        // The composed image is fitted and centered. A 400 by 100 panel and a 3840 by 1080 desktop
        // give a scale of min(0.104, 0.093) = 0.093, a width of 355.6 pixels, a margin of 22.2
        // pixels on each side and none above.
        float scale = Math.Min((float)this.previewPanel.Width / desktop.Width, (float)this.previewPanel.Height / desktop.Height);
        float left = (this.previewPanel.Width - (desktop.Width * scale)) / 2, top = (this.previewPanel.Height - (desktop.Height * scale)) / 2;
        e.Graphics.DrawImage(this.previewImage, left, top, desktop.Width * scale, desktop.Height * scale);
        foreach (var monitor in this.monitors)
        {
            // Each monitor's outline is placed by its offset from the union's top-left corner,
            // times the same scale.
            e.Graphics.DrawRectangle(Pens.White, left + ((monitor.X - desktop.X) * scale), top + ((monitor.Y - desktop.Y) * scale), monitor.Width * scale, monitor.Height * scale);
        }
    }

    private void OnMenuButtonClick(object sender, EventArgs e)
    {
        this.menuDropDownButton.ShowDropDown();
    }

    private void Step(int direction)
    {
        var paths = this.wallpaperGallery.GetPaths();
        if (paths.Count == 0)
        {
            return;
        }

        int index = paths.IndexOf(this.currentPath);
        // Moves with wraparound: with three images, Next from index 2 gives (2 + 1 + 3) % 3 = 0,
        // and Previous from 0 gives 2. If the current image isn't in the gallery, Next starts at
        // the first image and Previous at the last.
        index = index < 0 ? (direction > 0 ? 0 : paths.Count - 1) : (index + direction + paths.Count) % paths.Count;
        this.SetCurrent(paths[index]);
        // Stepping applies the wallpaper at once, whatever AutoApply says.
        this.ApplyWallpaper();
    }

    private void OnNextButtonClick(object sender, EventArgs e)
    {
        this.Step(1);
    }

    private void OnPreviousButtonClick(object sender, EventArgs e)
    {
        this.Step(-1);
    }

    private void OnApplyButtonClick(object sender, EventArgs e)
    {
        this.ApplyWallpaper();
    }

    private void OnModeChanged(object sender, EventArgs e)
    {
        // Ignored while RefreshState fills the list or when nothing is selected; otherwise the
        // preview is recomposed.
        if (!this.updatingControls && this.modeDropDown.SelectedEnum != null)
        {
            this.profile.WallpaperMode = (WallpaperMode)this.modeDropDown.SelectedEnum;
            this.refreshTimer.Reset();
        }
    }

    private void OnOrientationChanged(object sender, EventArgs e)
    {
        if (!this.updatingControls && this.orientationDropDown.SelectedEnum != null)
        {
            this.profile.Rotation = (Rotation)this.orientationDropDown.SelectedEnum;
            this.refreshTimer.Reset();
        }
    }

    private void OnFilterChanged(object sender, EventArgs e)
    {
        if (!this.updatingControls && this.filterDropDown.SelectedEnum != null)
        {
            this.profile.PreProcessingMode = (PreProcessingMode)this.filterDropDown.SelectedEnum;
            this.refreshTimer.Reset();
        }
    }

    private void OnBackClick(object sender, EventArgs e)
    {
        if (this.backPaths.Count > 0)
        {
            // The folder being left goes onto Forward before the popped one opens. Passing
            // remember as false keeps OpenFolder from pushing it again or clearing Forward.
            this.forwardPaths.Push(this.profile.Path);
            this.OpenFolder(this.backPaths.Pop(), false);
        }
    }

    private void OnForwardClick(object sender, EventArgs e)
    {
        if (this.forwardPaths.Count > 0)
        {
            this.backPaths.Push(this.profile.Path);
            this.OpenFolder(this.forwardPaths.Pop(), false);
        }
    }

    /// <summary>
    /// Opens the EXIF editor for the current image file.
    /// </summary>
    private void OnPreviewDoubleClick(object sender, EventArgs e)
    {
        // Only a file on disk can be edited; an address or an empty current path does nothing.
        if (!Sumo.File.Exists(this.currentPath))
        {
            return;
        }

        using (var host = new ToolboxHost(System.IO.Path.GetFileName(this.currentPath), new ExifEditorControl(this.currentPath), true))
        {
            host.ShowDialog(this);
        }
    }

    private static void OpenWithShell(string path)
    {
        try
        {
            System.Diagnostics.Process.Start(path);
        }
        catch (Exception ex)
        {
            // A failure to open is only written to the console.
            Console.WriteLine("could not open {0}: {1}", path, ex.Message);
        }
    }

    private void OnLinkClick(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(this.currentPath))
        {
            OpenWithShell(this.currentPath);
        }
    }

    private void OnOptionCheckedChanged(object sender, EventArgs e)
    {
        if (!this.updatingControls)
        {
            this.profile.BezelToggle = this.optionCheckBox.Checked;
            this.refreshTimer.Reset();
        }
    }

    private void OnModeCheckedChanged(object sender, EventArgs e)
    {
        if (!this.updatingControls)
        {
            this.profile.IndividualMode = this.modeCheckBox.Checked;
            // Rebuilds the per-monitor paths for the new mode and recomposes the preview.
            this.SetCurrent(this.currentPath);
        }
    }

    private void OnIntervalMouseWheel(object sender, MouseEventArgs e)
    {
        // Each wheel event moves the interval one minute in the wheel's direction, never below 1;
        // at 1, scrolling down keeps 1.
        this.profile.AutoCycleIntervalMinutes = Math.Max(1, this.profile.AutoCycleIntervalMinutes + Math.Sign(e.Delta));
        this.RefreshState();
        this.imageBrowser.ApplyAutoCycleInterval();
    }

    private void OnIntervalMouseEnter(object sender, EventArgs e)
    {
        // Focusing the label on hover lets it receive mouse wheel events, which go to the focused
        // control.
        this.intervalLabel.Focus();
    }

    private void OnIntervalDoubleClick(object sender, EventArgs e)
    {
        var control = new IntervalControl(this.profile.AutoCycleIntervalMinutes);
        using (var host = new ToolboxHost("Interval", control, false))
        {
            if (host.ShowDialog(this) == DialogResult.OK)
            {
                // Only an OK result changes the interval.
                this.profile.AutoCycleIntervalMinutes = (int)control.IntervalMinutes;
                this.RefreshState();
                this.imageBrowser.ApplyAutoCycleInterval();
            }
        }
    }

    private void OnRefreshClick(object sender, EventArgs e)
    {
        this.LoadGallery();
    }

    private void OnOpenFolderClick(object sender, EventArgs e)
    {
        Sumo.File.ExplorerOpenFolder(this.profile.Path);
    }

    private void OnViewChanged(object sender, EventArgs e)
    {
        this.LoadGallery();
    }

    private void SetSearchOption(SearchOption option)
    {
        // Nothing is reloaded when the depth is already the requested one.
        if (this.profile.SearchOption != option)
        {
            this.profile.SearchOption = option;
            this.RefreshState();
            this.LoadGallery();
        }
    }

    private void OnDepthDoubleClick(object sender, EventArgs e)
    {
        this.SetSearchOption(this.profile.SearchOption == SearchOption.AllDirectories ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);
    }

    private void OnDepthMouseWheel(object sender, MouseEventArgs e)
    {
        // Wheel down includes subfolders; wheel up limits the gallery to this folder.
        this.SetSearchOption(e.Delta < 0 ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
    }

    private void OnDepthMouseEnter(object sender, EventArgs e)
    {
        this.depthLabel.Focus();
    }

    private void OnGalleryPathSelected(object sender, DataEventArgs<string> e)
    {
        this.SetCurrent(e.Data);
        // A gallery click only previews the image unless AutoApply is on.
        if (this.profile.AutoApply)
        {
            this.ApplyWallpaper();
        }
    }

    private void OnLabelTextApplying(object sender, DataEventArgs<string> e)
    {
        // The static event can be raised from anywhere, so the work is moved through
        // synchronizationScope.
        this.synchronizationScope.Begin(() =>
        {
            this.SetCurrent(e.Data);
            this.ApplyWallpaper();
        });
    }

    private void OnAutoCycleStarted(object sender, EventArgs e)
    {
        this.WriteProfile(ProfileFile);
        this.RefreshState();
    }

    /// <summary>
    /// The browser changed the address or the depth; the gallery shows the depth.
    /// </summary>
    private void OnBrowserSettingsChanged(object sender, EventArgs e)
    {
        this.WriteProfile(ProfileFile);
        this.RefreshState();
        this.LoadGallery();
    }

    private void OnReloadClick(object sender, EventArgs e)
    {
        this.SetUpMonitors();
        this.refreshTimer.Reset();
    }

    private void OnDisplaySettingsChanged(object sender, EventArgs e)
    {
        // Handled through synchronizationScope like the other outside events, then treated as a
        // click on the reload button.
        this.synchronizationScope.Begin(() => this.OnReloadClick(sender, e));
    }

    private void OnStatusDoubleClick(object sender, EventArgs e)
    {
        // Double-clicking the status opens the error log, if any error has been logged.
        if (Sumo.File.Exists(ErrorsFile))
        {
            OpenWithShell(ErrorsFile);
        }
    }

    private void OnImportClick(object sender, EventArgs e)
    {
        Sumo.Directory.CreateDirectory(ImportExportFolder);
        // Both dialogs start in the import/export folder, which is created first so the dialog can
        // open there.
        using (var dialog = new OpenFileDialog { InitialDirectory = ImportExportFolder, Filter = "Profile (*.xml)|*.xml" })
        {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                this.ImportProfile(dialog.FileName);
            }
        }
    }

    private void OnExportClick(object sender, EventArgs e)
    {
        Sumo.Directory.CreateDirectory(ImportExportFolder);
        using (var dialog = new SaveFileDialog { InitialDirectory = ImportExportFolder, Filter = "Profile (*.xml)|*.xml", FileName = ProfileFileName })
        {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // The exported profile includes the current window size and splitter, as
                // WriteProfile records them.
                this.WriteProfile(dialog.FileName);
            }
        }
    }

    private void OnImageLoading(object sender, EventArgs e)
    {
        this.imageBrowser.AbortLoading();
    }

    /// <summary>
    /// The browser applied an image.
    /// </summary>
    private void OnBrowserUrlChanged(object sender, DataEventArgs<string> e)
    {
        this.SetCurrent(e.Data);
        this.ApplyWallpaper();
    }

    /// <summary>
    /// The browser found its images (one a monitor in individual mode); raised in the background.
    /// </summary>
    private void OnBrowserUrlsChanged(object sender, DataEventArgs<List<string>> e)
    {
        this.synchronizationScope.Begin(() =>
        {
            // Expects at least one address, and the first becomes current. In individual mode,
            // address i then replaces the path SetCurrent gave monitor i.
            this.SetCurrent(e.Data[0]);
            if (this.profile.IndividualMode)
            {
                for (int i = 0; i < e.Data.Count; i++)
                {
                    this.profile.IndividualPaths[i] = e.Data[i];
                }
            }

            if (this.profile.AutoApply)
            {
                this.ApplyWallpaper();
            }
        });
    }

    private void OnTabChanged(object sender, EventArgs e)
    {
        this.refreshTimer.Reset();
    }

    private void OnShowClick(object sender, EventArgs e)
    {
        this.Show();
        this.WindowState = FormWindowState.Normal;
        this.Activate();
    }

    private void OnNotifyIconDoubleClick(object sender, EventArgs e)
    {
        this.OnShowClick(sender, e);
    }

    private void OnChangeWallpaperClick(object sender, EventArgs e)
    {
        this.Step(1);
    }

    private void OnExitClick(object sender, EventArgs e)
    {
        this.stopRequested = true;
        this.Close();
    }

    /// <summary>
    /// The close box hides the window to the tray; otherwise the profile and the thumbnail cache
    /// are saved and the program ends.
    /// </summary>
    private void OnMainFormClosing(object sender, FormClosingEventArgs e)
    {
        // Only a user close that did not come from Exit cancels the close and hides the window to
        // the tray.
        if (!this.stopRequested && e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            this.notifyIcon.Visible = true;
            this.Hide();
            return;
        }

        this.notifyIcon.Visible = false;
        // Unhooking the static event here lets the form be collected.
        Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= this.OnDisplaySettingsChanged;
        try
        {
            // A failure to save the profile or the cache is logged, and the close still goes
            // ahead.
            this.WriteProfile(ProfileFile);
            this.wallpaperGallery.thumbnailCache.SaveCache(CacheFolder);
        }
        catch (Exception ex)
        {
            this.ReportError(ex);
        }
    }

    private void OnPathTextChanged(object sender, EventArgs e)
    {
        if (!this.updatingControls)
        {
            // Remember is true, so Back can return to the folder that was shown before a typed
            // one.
            this.OpenFolder(((Control)this.pathControl).Text, true);
        }
    }

    private void OnFormDragEnter(object sender, DragEventArgs e)
    {
        // Only file drops are accepted; any other data leaves the effect at None, and no drop
        // follows.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effect = DragDropEffects.Copy;
        }
    }

    /// <summary>
    /// A dropped folder opens in the gallery, a dropped image becomes the current one.
    /// </summary>
    private void OnFormDragDrop(object sender, DragEventArgs e)
    {
        var files = e.Data.GetData(DataFormats.FileDrop) as string[];
        if (files == null || files.Length == 0)
        {
            return;
        }

        // Only the first dropped item is used.
        if (Sumo.Directory.Exists(files[0]))
        {
            this.OpenFolder(files[0], true);
        }
        else if (UrlHelper.IsImagePath(files[0]))
        {
            // A dropped image is handled like a gallery click, so it is applied only when
            // AutoApply is on.
            this.OnGalleryPathSelected(this, new DataEventArgs<string>(files[0]));
        }
        else
        {
            MessageBox.Show(this, Localization.ExtensionNotSupported, MultiWallResources.General_Sumo);
        }
    }

    private void OnFormShown(object sender, EventArgs e)
    {
        // The work below runs only on the first Shown.
        if (!this.isFirstShow)
        {
            return;
        }

        this.isFirstShow = false;
        // The update check runs only when it is enabled and the delay set by a No answer has
        // passed.
        if (this.profile.CheckForUpdates && DateTime.Now > this.profile.DelayUpdatesUntil)
        {
            this.updateCheckStart = this.CheckForUpdate;
            this.updateCheckThread = new Thread(this.updateCheckStart) { IsBackground = true };
            this.updateCheckThread.Start();
        }

        // Starting the timer here gives the first preview once the window is visible.
        this.refreshTimer.Reset();
    }

    /// <summary>
    /// Reads the update file; where it names a newer version, asks whether to download it, and
    /// on no waits a week before asking again.
    /// </summary>
    private void CheckForUpdate()
    {
        try
        {
            var update = new System.Xml.XmlDocument();
            // The update file is XML, and its /update/version and /update/url texts are read.
            update.Load(Properties.Settings.Default.UpdateURL);
            var version = new Version(update.SelectSingleNode("/update/version").InnerText.Trim());
            string download = update.SelectSingleNode("/update/url").InnerText.Trim();
            if (version <= typeof(MainForm).Assembly.GetName().Version)
            {
                return;
            }

            // The question is asked through synchronizationScope because it shows a dialog owned
            // by this form.
            this.synchronizationScope.Begin(() =>
            {
                string question = string.Format("Version {0} is available. Download it now?", version);
                if (MessageBox.Show(this, question, MultiWallResources.General_Sumo, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    OpenWithShell(download);
                }
                else
                {
                    // A No answer delays the next check by seven days; the delay is stored only
                    // when the profile is written later.
                    this.profile.DelayUpdatesUntil = DateTime.Now.AddDays(7);
                }
            });
        }
        catch (Exception ex)
        {
            // Network and parsing failures are written to the console and otherwise ignored.
            Console.WriteLine("update check failed: {0}", ex.Message);
        }
    }
}

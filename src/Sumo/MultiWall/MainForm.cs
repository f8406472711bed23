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
using Sumo.Imgur;

public sealed partial class MainForm : Form
{
    private SynchronizationScope synchronizationScope;
    private ThreadStart workerStart;
    private Thread workerThread;
    private bool stopRequested;
    private ThreadStart updateCheckStart;
    private Thread updateCheckThread;
    private ThreadStart processStart;
    private Thread processThread;
    private Stack<string> backPaths = new Stack<string>();
    private Stack<string> forwardPaths = new Stack<string>();
    private List<WallpaperItem> wallpaperItems = new List<WallpaperItem>();
    private bool isFirstShow = true;
    private int originalTopPanelHeight;
    private SimpleTimer refreshTimer;
    /// <summary>
    /// Static initializers run in textual order, so AppDataFolder must stay above the folders built
    /// from it. string.Concat adds no separator, so each suffix supplies its own.
    /// </summary>
    private static string AppDataFolder = string.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), StringResolver.Lookup(-13427361));
    private static string ProfilesFolder = string.Concat(AppDataFolder, StringResolver.Lookup(-13427411));
    private static string CacheFolder = string.Concat(AppDataFolder, StringResolver.Lookup(-13427455));
    private static string ImportExportFolder = string.Concat(AppDataFolder, StringResolver.Lookup(-13427434));
    private static string ErrorsFile = string.Concat(AppDataFolder, StringResolver.Lookup(-13427226));
    private Profile profile;
    private string currentPath;
    private byte[] imageData;
    private List<Color> palette;
    private static double dpiScale;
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
    private FancyEnumDropDownList sizeDropDown;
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
    private WallpaperItem wallpaperItem;

    /// <summary>
    /// Sets up storage, profile, cache, controls and handlers in a fixed order. A failure to create
    /// the app data folder ends construction early.
    /// </summary>
    public MainForm()
    {
        this.InitializeComponent();

        this.synchronizationScope = new SynchronizationScope();

        // If the folder cannot be created, the error is shown and the constructor returns. The
        // profile stays null, no cache is loaded and no handlers are wired.
        try
        {
            Sumo.Directory.CreateDirectory(AppDataFolder);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, StringResolver.Lookup(-13430098) + ex.Message, StringResolver.Lookup(-13428831));
            return;
        }

        // Must run before anything that reads this.profile, including the path and AutoCycle
        // checks below.
        this.LoadProfiles();

        // The cache lives under AppDataFolder, which the step above has just created.
        this.wallpaperGallery.thumbnailCache.LoadCache(CacheFolder);

        // Captured before SetUpControls and ApplyLayout run, so it holds the height set by
        // InitializeComponent.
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
        this.sizeDropDown.SelectedItemChanged += this.OnSizeFilterChanged;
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

        // SystemEvents is static, so this subscription keeps the form reachable until the handler
        // is removed.
        Microsoft.Win32.SystemEvents.DisplaySettingsChanged += this.OnDisplaySettingsChanged;

        // The path is assigned before TextChanged is hooked up, so this initial value does not run
        // OnPathTextChanged. In individual mode the designer text stays.
        if (!this.profile.IndividualMode)
        {
            ((Control)this.pathControl).Text = this.profile.Path;
        }

        this.pathControl.TextChanged += this.OnPathTextChanged;

        // Tray menu entries: show the window, change the wallpaper, and exit.
        this.notifyIcon.ContextMenu = new ContextMenu();

        var miSE = this.notifyIcon.ContextMenu.MenuItems.Add(StringResolver.Lookup(-13427353));

        miSE.Click += this.OnShowClick;

        var miCWP = this.notifyIcon.ContextMenu.MenuItems.Add(StringResolver.Lookup(-13427336));

        miCWP.Click += this.OnChangeWallpaperClick;

        var miE = this.notifyIcon.ContextMenu.MenuItems.Add(StringResolver.Lookup(-13427376));

        miE.Click += this.OnExitClick;

        this.AllowDrop = true;

        this.DragEnter += this.OnFormDragEnter; // Handle this before the drop event.
        this.DragDrop += this.OnFormDragDrop;

        this.Shown += this.OnFormShown;

        // State and layout are applied only after every handler is attached.
        this.RefreshState();

        this.ApplyLayout();

        // Started last, so OnAutoCycleStarted, attached above, sees the cycle start with the form
        // fully set up.
        if (this.profile.AutoCycle)
        {
            this.imageBrowser.StartAutoCycle();
        }
    }

    /// <summary>
    /// Read when the window handle is created. Changing the style later has no effect on an
    /// existing handle.
    /// </summary>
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
}

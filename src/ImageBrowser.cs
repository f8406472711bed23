/*
 * A WinForms control that collects images from a folder or web address typed, dropped or picked by
 * the user, lets the user page through them, and hands a chosen image on to be applied as
 * wallpaper, optionally again and again on a timer. DoScrape resets the view and starts
 * ImageScraper.GetImages with two callbacks: one fills the paging list and the urls list, the
 * other tidies up when the search ends. The first entry of urls is loaded on a BackgroundWorker,
 * and the result is shown only if that entry is still first when it finishes. UI changes from
 * callbacks and worker completions go through the SynchronizationScope. The host must call
 * SetUrls, SetMonitors and ApplyProfile before any search runs, because these paths read urls, the
 * monitors and Profile without checking.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

using Sumo;
using Sumo.Framework;
using Sumo.Framework.Dialogs;
using Sumo.ImageScraping;
using Sumo.MultiWall;

/// <summary>
/// Owns the paging list, the chosen urls, the image cache and two timers. The url list, the monitor
/// array and the profile come from the host.
/// </summary>
public sealed class ImageBrowser : UserControl
{
    //Private Constants
    private static string SAVE_FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MultiWalls";

    //Private Event Handlers
    /// <summary>
    /// Raised when automatic cycling is started
    /// </summary>
    private EventHandler AutoCycleStarted;
    /// <summary>
    /// Raised when the url or the search option is changed
    /// </summary>
    private EventHandler SettingsChanged;
    /// <summary>
    /// Raised before an image is applied
    /// </summary>
    private EventHandler ImageLoading;
    /// <summary>
    /// Handlers for a changed url list
    /// </summary>
    private EventHandler<Sumo.DataEventArgs<List<string>>> UrlsChanged;
    /// <summary>
    /// Raised when an image is applied as wallpaper
    /// </summary>
    private EventHandler<Sumo.DataEventArgs<string>> Applied;

    //Private Fields
    private IContainer components;
    private Panel panel1;
    private Panel panel2;
    private Panel panel3;
    private FancyToolStrip fancyToolStrip1;
    private ToolStripButton btnReload;
    private Panel panel4;
    private Button btnBack;
    private Button btnNext;
    private Label lblUrl;
    private Panel panel5;
    private FancyIconTextbox txt;
    private PictureBox pb;
    private FancyToolStrip fancyToolStrip2;
    private ToolStripButton btnAutoCycle;
    private ToolStripButton btnApply;
    private ToolStripButton btnStop;
    private DriveMenuControl userControl1;
    private CheckBox check;
    private Panel pnlCheck;
    /// <summary>
    /// Position in lstImages of the image being shown. OnStart resets it to 0, the paging handlers
    /// move it, and EnableImageBtns derives Back and Next from it.
    /// </summary>
    private int index = 0;
    /// <summary>
    /// Progress source passed to GetImages. Its status changes repaint the picture box.
    /// </summary>
    private Processor proScraper = new Processor();
    /// <summary>
    /// Its Status appears in the overlay drawn by pb_Paint. SetUrl reports on it each time a page
    /// is shown.
    /// </summary>
    private Processor proImage = new Processor();
    /// <summary>
    /// GetImages is started by DoScrape. OnStart and the Stop button stop it, and AbortLoading
    /// aborts it.
    /// </summary>
    private ImageScraper scr = new ImageScraper();
    /// <summary>
    /// Every image found by the current search, in the order found. The paging buttons step through
    /// it, and the find callback and OnStart lock it while changing it.
    /// </summary>
    private List<string> lstImages = new List<string>();

    /// <summary>
    /// Auto-cycle countdown. Tick writes the remaining time on the cycle button, and
    /// RefreshingElapsed starts a new search.
    /// </summary>
    private SimpleTimer timer;
    /// <summary>
    /// Attached to the picture box only once a full image has loaded, and removed again by OnStart.
    /// </summary>
    private ContextMenu menu;
    /// <summary>
    /// DoScrape does nothing while this is null. In individual mode its length sets how many urls a
    /// search collects.
    /// </summary>
    private Sumo.MultiWall.Monitor[] _monitors;
    /// <summary>
    /// Both fonts are built from the control's font family, used by the pb_Paint overlay, and
    /// disposed in Dispose.
    /// </summary>
    private Font SmallFont;
    private Font BigFont;
    /// <summary>
    /// Text of the last search. DoScrape copies it from the text box, and btnAutoCycle_Click checks
    /// whether it names an existing folder.
    /// </summary>
    private String url;
    /// <summary>
    /// Urls chosen for applying. The first entry is the one loaded, drawn in the overlay and passed
    /// on by ApplyWallpaper. DoScrape clears and refills this list in place, while SetUrl swaps in
    /// a new one-element list.
    /// </summary>
    private List<String> urls;
    /// <summary>
    /// Maps the MD5 hash of a url to a name that is loaded instead of the url. Download and
    /// work_DoWork consult it, and OnStart empties it.
    /// </summary>
    private Dictionary<String, String> LocalCopy = new Dictionary<string, string>();
    /// <summary>
    /// SetUrl takes its page previews from here. OnStart and AbortLoading purge it.
    /// </summary>
    private ImageCache cache = new ImageCache(3600);
    /// <summary>
    /// Created on first use by StartWorker and replaced by a new worker when a load is requested
    /// while it is busy.
    /// </summary>
    private BackgroundWorker work;
    /// <summary>
    /// Begin is used for every change to controls requested from scraper callbacks, worker
    /// completions and status events.
    /// </summary>
    private Sumo.Framework.SynchronizationScope scope = new Sumo.Framework.SynchronizationScope();
    /// <summary>
    /// Short delay between showing a page's cached image and loading the full one. Each SetUrl
    /// resets it, so quick paging pushes the load back until the user stops.
    /// </summary>
    private SimpleTimer timer2;
    /// <summary>
    /// Search, cycle and pick settings, read and written throughout. ApplyProfile sets it.
    /// </summary>
    private Sumo.MultiWall.Profile _profile;

    //Public Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public ImageBrowser()
    {
        // The controls must exist before the subscriptions and settings below.
        this.InitializeComponent();

        //Create save folder
        Sumo.Directory.CreateDirectory(ImageBrowser.SAVE_FOLDER);

        //Scope
        this.scope = new Sumo.Framework.SynchronizationScope();

        //Events
        this.proScraper.StatusChanged += this.proScraper_StatusChanged;
        this.proImage.StatusChanged += this.proImage_StatusChanged;
        this.pb.Paint += this.pb_Paint;
        this.btnApply.Click += this.btnApply_Click;
        this.btnAutoCycle.Click += this.btnAutoCycle_Click;
        this.btnStop.Click += this.btnStop_Click;
        this.btnReload.Click += this.btnReload_Click;
        this.btnBack.Click += this.btnBack_Click;
        this.btnNext.Click += this.btnNext_Click;
        this.txt.ReturnPressed += this.btnGo_Click;
        this.pb.MouseWheel += this.pb_MouseWheel;
        this.pb.MouseMove += this.pb_MouseMove;

        //Initial interface state
        this.btnBack.Enabled = false;
        this.btnNext.Enabled = false;
        this.btnApply.Enabled = false;
        this.btnAutoCycle.Enabled = false;
        this.btnStop.Enabled = false;

        //Context Menu
        this.menu = new ContextMenu();
        MenuItem item1 = this.menu.MenuItems.Add("Apply Wallpaper");
        item1.Click += this.mnuApply_Click;
        MenuItem item2 = this.menu.MenuItems.Add(StringResolver.Lookup(-13432696));
        item2.Click += this.ShowLocation;
        MenuItem item3 = this.menu.MenuItems.Add(StringResolver.Lookup(-13432676));
        item3.Click += this.Download;

        //Folder menu
        this.userControl1.AddDirectorySelectHandler(new EventHandler<Sumo.DataEventArgs<string>>(this.userControl1_DirectorySelect));
        this.userControl1.AddFolderSelectedHandler(new EventHandler(this.OpenSaveFolder));

        //Timer for autocycling
        this.timer = new SimpleTimer();
        this.timer.RefreshingElapsed += this.timer_RefreshingElapsed;
        this.timer.Tick += this.timer_Tick;
        this.timer.RefreshingStop();

        //Fonts
        this.BigFont = new Font(this.Font.FontFamily, 18F);
        this.SmallFont = new Font(this.Font.FontFamily, 10F);

        //Enable drag and drop
        this.AllowDrop = true;
        this.DragDrop += this.ImageBrowser_DragDrop;
        this.DragEnter += this.ImageBrowser_DragEnter;
    }

    //Public Methods
    /// <summary>
    /// Gets the current url.
    /// </summary>
    public String GetCurrentUrl()
    {
        return this.url;
    }
    /// <summary>
    /// Sets the current url.
    /// </summary>
    public void SetCurrentUrl(String value)
    {
        this.url = value;
    }
    /// <summary>
    /// Gets the url list.
    /// </summary>
    public List<String> GetUrls()
    {
        // Returns the list instance itself. A reference taken here follows DoScrape's in-place
        // refills, but not SetUrl, which replaces the list.
        return this.urls;
    }
    /// <summary>
    /// Sets the url list.
    /// </summary>
    public void SetUrls(List<String> value)
    {
        // The list is stored as given. DoScrape later clears it, so the caller's list is emptied
        // too.
        this.urls = value;
    }
    /// <summary>
    /// Gets the monitors.
    /// </summary>
    public Sumo.MultiWall.Monitor[] GetMonitors()
    {
        return this._monitors;
    }
    /// <summary>
    /// Sets the monitors.
    /// </summary>
    public void SetMonitors(Sumo.MultiWall.Monitor[] value)
    {
        this._monitors = value;
    }

    //Private Properties
    private Sumo.MultiWall.Profile Profile
    {
        get { return this._profile; }
        set { this._profile = value; }
    }

    //Protected Methods

    #region Dispose

    /// <summary>
    /// Releases resources used by this control.
    /// </summary>
    /// <param name="disposing">True if the managed resources should be disposed, otherwise false.</param>
    protected override void Dispose(bool disposing)
    {
        // The designer container is disposed first, then the timers and the worker are stopped so
        // no further search or load starts after disposal.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        if (disposing)
        {
            this.timer.RefreshingStop();
            if (this.timer2 != null) this.timer2.RefreshingStop();
            if (this.work != null) this.work.CancelAsync();
            // pb_Paint draws with these fonts, so they are only released while the control itself
            // is being disposed.
            this.BigFont.Dispose();
            this.SmallFont.Dispose();
        }
        base.Dispose(disposing);
    }

    #endregion

    #region Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
	private void InitializeComponent()
	{
		this.panel1 = new System.Windows.Forms.Panel();
		this.panel2 = new System.Windows.Forms.Panel();
		this.panel5 = new System.Windows.Forms.Panel();
		this.txt = new FancyIconTextbox();
		this.panel3 = new System.Windows.Forms.Panel();
		this.fancyToolStrip1 = new FancyToolStrip();
		this.btnStop = new System.Windows.Forms.ToolStripButton();
		this.btnReload = new System.Windows.Forms.ToolStripButton();
		this.panel4 = new System.Windows.Forms.Panel();
		this.fancyToolStrip2 = new FancyToolStrip();
		this.btnApply = new System.Windows.Forms.ToolStripButton();
		this.btnAutoCycle = new System.Windows.Forms.ToolStripButton();
		this.btnNext = new System.Windows.Forms.Button();
		this.btnBack = new System.Windows.Forms.Button();
		this.pb = new System.Windows.Forms.PictureBox();
		this.lblUrl = new System.Windows.Forms.Label();
		this.check = new System.Windows.Forms.CheckBox();
		this.pnlCheck = new System.Windows.Forms.Panel();
		this.userControl1 = new DriveMenuControl();
		this.panel1.SuspendLayout();
		this.panel5.SuspendLayout();
		this.panel3.SuspendLayout();
		this.fancyToolStrip1.SuspendLayout();
		this.panel4.SuspendLayout();
		this.fancyToolStrip2.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.pb)).BeginInit();
		this.pnlCheck.SuspendLayout();
		this.SuspendLayout();
		// 
		// panel1
		// 
		this.panel1.BackColor = System.Drawing.Color.Transparent;
		this.panel1.Controls.Add(this.panel2);
		this.panel1.Controls.Add(this.panel5);
		this.panel1.Controls.Add(this.panel3);
		this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
		this.panel1.Location = new System.Drawing.Point(0, 0);
		this.panel1.Name = "panel1";
		this.panel1.Size = new System.Drawing.Size(887, 47);
		this.panel1.TabIndex = 2;
		// 
		// panel2
		// 
		this.panel2.AutoSize = true;
		this.panel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
		this.panel2.Location = new System.Drawing.Point(0, 0);
		this.panel2.Name = "panel2";
		this.panel2.Size = new System.Drawing.Size(0, 47);
		this.panel2.TabIndex = 0;
		// 
		// panel5
		// 
		this.panel5.Controls.Add(this.txt);
		this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
		this.panel5.Location = new System.Drawing.Point(0, 0);
		this.panel5.Name = "panel5";
		this.panel5.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
		this.panel5.Size = new System.Drawing.Size(829, 47);
		this.panel5.TabIndex = 8;
		// 
		// txt
		// 
		this.txt.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.txt.BackColor = System.Drawing.SystemColors.Window;
		this.txt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.txt.Dock = System.Windows.Forms.DockStyle.Fill;
		this.txt.FeatureIcon = IconResources.earth;
		this.txt.Font = new System.Drawing.Font("Trebuchet MS", 10.2F);
		this.txt.Location = new System.Drawing.Point(0, 10);
		this.txt.Margin = new System.Windows.Forms.Padding(0);
		this.txt.MinimumSize = new System.Drawing.Size(81, 22);
		this.txt.Name = "txt";
		this.txt.Size = new System.Drawing.Size(829, 27);
		this.txt.TabIndex = 2;
		// 
		// panel3
		// 
		this.panel3.AutoSize = true;
		this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.panel3.Controls.Add(this.fancyToolStrip1);
		this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
		this.panel3.Location = new System.Drawing.Point(829, 0);
		this.panel3.Name = "panel3";
		this.panel3.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
		this.panel3.Size = new System.Drawing.Size(58, 47);
		this.panel3.TabIndex = 7;
		// 
		// fancyToolStrip1
		// 
		this.fancyToolStrip1.BackColor = System.Drawing.Color.Gainsboro;
		this.fancyToolStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
		this.fancyToolStrip1.DrawBorder = false;
		this.fancyToolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
		this.fancyToolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
								this.btnStop,
								this.btnReload});
		this.fancyToolStrip1.Location = new System.Drawing.Point(0, 5);
		this.fancyToolStrip1.Name = "fancyToolStrip1";
		this.fancyToolStrip1.OverrideRenderer = true;
		this.fancyToolStrip1.Padding = new System.Windows.Forms.Padding(0);
		this.fancyToolStrip1.Size = new System.Drawing.Size(58, 37);
		this.fancyToolStrip1.TabIndex = 5;
		this.fancyToolStrip1.Tag = false;
		this.fancyToolStrip1.Text = "fancyToolStrip1";
		// 
		// btnStop
		// 
		this.btnStop.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
		this.btnStop.BackColor = System.Drawing.Color.Transparent;
		this.btnStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.btnStop.Image = IconResources.Delete;
		this.btnStop.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnStop.Name = "btnNext";
		this.btnStop.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
		this.btnStop.Size = new System.Drawing.Size(28, 34);
		this.btnStop.Text = "Skip the current url and eliminate it from the list of urls.";
		// 
		// btnReload
		// 
		this.btnReload.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
		this.btnReload.BackColor = System.Drawing.Color.Transparent;
		this.btnReload.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		this.btnReload.Image = IconResources.bookmark_all_tabs;
		this.btnReload.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnReload.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnReload.Name = "btnReload";
		this.btnReload.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
		this.btnReload.Size = new System.Drawing.Size(28, 34);
		this.btnReload.Text = "Save this image in your wallpaper directory";
		// 
		// panel4
		// 
		this.panel4.BackColor = System.Drawing.Color.DimGray;
		this.panel4.Controls.Add(this.fancyToolStrip2);
		this.panel4.Controls.Add(this.btnNext);
		this.panel4.Controls.Add(this.btnBack);
		this.panel4.Controls.Add(this.pb);
		this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
		this.panel4.Location = new System.Drawing.Point(0, 115);
		this.panel4.Name = "panel4";
		this.panel4.Size = new System.Drawing.Size(887, 658);
		this.panel4.TabIndex = 4;
		// 
		// fancyToolStrip2
		// 
		this.fancyToolStrip2.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		this.fancyToolStrip2.AutoSize = false;
		this.fancyToolStrip2.BackColor = System.Drawing.Color.Transparent;
		this.fancyToolStrip2.Dock = System.Windows.Forms.DockStyle.None;
		this.fancyToolStrip2.DrawBorder = false;
		this.fancyToolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
		this.fancyToolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
								this.btnApply,
								this.btnAutoCycle});
		this.fancyToolStrip2.Location = new System.Drawing.Point(106, 610);
		this.fancyToolStrip2.Name = "fancyToolStrip2";
		this.fancyToolStrip2.OverrideRenderer = true;
		this.fancyToolStrip2.Size = new System.Drawing.Size(674, 43);
		this.fancyToolStrip2.TabIndex = 10;
		this.fancyToolStrip2.Tag = false;
		this.fancyToolStrip2.Text = "fancyToolStrip2";
		// 
		// btnApply
		// 
		this.btnApply.AutoSize = false;
		this.btnApply.AutoToolTip = false;
		this.btnApply.BackColor = System.Drawing.SystemColors.Control;
		this.btnApply.Image = IconResources.screen;
		this.btnApply.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
		this.btnApply.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnApply.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnApply.Name = "btnApply";
		this.btnApply.Size = new System.Drawing.Size(300, 40);
		this.btnApply.Text = "Apply Wallpaper";
		this.btnApply.ToolTipText = "Go back to previous url";
		// 
		// btnAutoCycle
		// 
		this.btnAutoCycle.AutoSize = false;
		this.btnAutoCycle.AutoToolTip = false;
		this.btnAutoCycle.BackColor = System.Drawing.SystemColors.Control;
		this.btnAutoCycle.Image = IconResources.stop;
		this.btnAutoCycle.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
		this.btnAutoCycle.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		this.btnAutoCycle.ImageTransparentColor = System.Drawing.Color.Magenta;
		this.btnAutoCycle.Margin = new System.Windows.Forms.Padding(50, 1, 0, 2);
		this.btnAutoCycle.Name = "btnAutoCycle";
		this.btnAutoCycle.Size = new System.Drawing.Size(300, 40);
		this.btnAutoCycle.Text = "Cancel";
		this.btnAutoCycle.ToolTipText = "Stop trying to find an image";
		// 
		// btnNext
		// 
		this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.btnNext.BackColor = System.Drawing.SystemColors.Control;
		this.btnNext.Image = IconResources.arrow_right;
		this.btnNext.Location = new System.Drawing.Point(841, 610);
		this.btnNext.Name = "btnNext2";
		this.btnNext.Size = new System.Drawing.Size(41, 43);
		this.btnNext.TabIndex = 6;
		this.btnNext.UseVisualStyleBackColor = false;
		// 
		// btnBack
		// 
		this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
		this.btnBack.BackColor = System.Drawing.SystemColors.Control;
		this.btnBack.Image = IconResources.arrow_left;
		this.btnBack.Location = new System.Drawing.Point(3, 610);
		this.btnBack.Name = "btnBack2";
		this.btnBack.Size = new System.Drawing.Size(41, 43);
		this.btnBack.TabIndex = 5;
		this.btnBack.UseVisualStyleBackColor = false;
		// 
		// pb
		// 
		this.pb.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
								| System.Windows.Forms.AnchorStyles.Left) 
								| System.Windows.Forms.AnchorStyles.Right)));
		this.pb.BackColor = System.Drawing.Color.Black;
		this.pb.Location = new System.Drawing.Point(0, 0);
		this.pb.Name = "pb";
		this.pb.Size = new System.Drawing.Size(887, 607);
		this.pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
		this.pb.TabIndex = 4;
		this.pb.TabStop = false;
		// 
		// lblUrl
		// 
		this.lblUrl.AutoSize = true;
		this.lblUrl.Font = new System.Drawing.Font("Trebuchet MS", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.lblUrl.ForeColor = System.Drawing.Color.Black;
		this.lblUrl.Location = new System.Drawing.Point(300, 1);
		this.lblUrl.Name = "lblUrl";
		this.lblUrl.Size = new System.Drawing.Size(220, 20);
		this.lblUrl.TabIndex = 7;
		this.lblUrl.Text = "Click \"->\" to find another image";
		this.lblUrl.Visible = false;
		// 
		// check
		// 
		this.check.AutoSize = true;
		this.check.Location = new System.Drawing.Point(50, 0);
		this.check.Name = "check";
		this.check.Size = new System.Drawing.Size(150, 21);
		this.check.TabIndex = 0;
		this.check.Text = "Scan URL for image sub-links";
		this.check.UseVisualStyleBackColor = true;
		this.check.CheckedChanged += new System.EventHandler(this.check_CheckedChanged);
		// 
		// pnlCheck
		// 
		this.pnlCheck.Controls.Add(this.check);
		this.pnlCheck.Controls.Add(this.lblUrl);
		this.pnlCheck.Dock = System.Windows.Forms.DockStyle.Top;
		this.pnlCheck.Location = new System.Drawing.Point(0, 47);
		this.pnlCheck.Margin = new System.Windows.Forms.Padding(0);
		this.pnlCheck.Name = "pnlCheck";
		this.pnlCheck.Size = new System.Drawing.Size(887, 25);
		this.pnlCheck.TabIndex = 13;
		// 
		// userControl1
		// 
		this.userControl1.AutoSize = true;
		this.userControl1.Dock = System.Windows.Forms.DockStyle.Top;
		this.userControl1.Location = new System.Drawing.Point(0, 72);
		this.userControl1.Name = "userControl1";
		this.userControl1.Size = new System.Drawing.Size(887, 43);
		this.userControl1.TabIndex = 12;
		// 
		// ImageBrowser
		// 
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
		this.BackColor = System.Drawing.Color.Gainsboro;
		this.Controls.Add(this.panel4);
		this.Controls.Add(this.userControl1);
		this.Controls.Add(this.pnlCheck);
		this.Controls.Add(this.panel1);
		this.Name = "MultiWall";
		this.Size = new System.Drawing.Size(887, 773);
		this.panel1.ResumeLayout(false);
		this.panel1.PerformLayout();
		this.panel5.ResumeLayout(false);
		this.panel3.ResumeLayout(false);
		this.panel3.PerformLayout();
		this.fancyToolStrip1.ResumeLayout(false);
		this.fancyToolStrip1.PerformLayout();
		this.panel4.ResumeLayout(false);
		this.fancyToolStrip2.ResumeLayout(false);
		this.fancyToolStrip2.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.pb)).EndInit();
		this.pnlCheck.ResumeLayout(false);
		this.pnlCheck.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

    #endregion

    //Public Methods
    /// <summary>
    /// Adds a handler that is called when automatic cycling starts.
    /// </summary>
	public void AddAutoCycleStarted(EventHandler value)
	{
		// Lock-free add: combine onto the delegate last read, and store the result only if the
		// field still holds that delegate. If another thread changed it in between,
		// CompareExchange returns the newer delegate, which differs from original, so the loop
		// combines onto that one and tries again.
		EventHandler handler = this.AutoCycleStarted;
		EventHandler original;
		for (; ; )
		{
			original = handler; EventHandler combined = (EventHandler)Delegate.Combine(original, value);
		handler = Interlocked.CompareExchange(ref this.AutoCycleStarted, combined, original);
			if ((object)handler == (object)original) break;
		}
	}
    /// <summary>
    /// Removes a handler that is called when automatic cycling starts.
    /// </summary>
	public void RemoveAutoCycleStarted(EventHandler value)
	{
		// Same compare-and-swap loop, using Delegate.Remove. Removing a handler that is not
		// subscribed leaves the delegate unchanged.
		EventHandler handler = this.AutoCycleStarted;
		EventHandler original;
		for (; ; )
		{
		original = handler; EventHandler combined = (EventHandler)Delegate.Remove(original, value);
		handler = Interlocked.CompareExchange(ref this.AutoCycleStarted, combined, original);
			if ((object)handler == (object)original) break;
		}
	}
    /// <summary>
    /// Adds a handler that is called when the settings change.
    /// </summary>
	public void AddSettingsChanged(EventHandler value)
	{
		// Same add loop for SettingsChanged. It is raised by the Go and Reload actions and by the
		// check box.
		EventHandler handler = this.SettingsChanged;
		EventHandler original;
		for (; ; )
		{
			original = handler; EventHandler combined = (EventHandler)Delegate.Combine(original, value);
		handler = Interlocked.CompareExchange(ref this.SettingsChanged, combined, original);
			if ((object)handler == (object)original) break;
		}
	}
    /// <summary>
    /// Removes a handler that is called when the settings change.
    /// </summary>
	public void RemoveSettingsChanged(EventHandler value)
	{
		EventHandler handler = this.SettingsChanged;
		EventHandler original;
		for (; ; )
		{
			original = handler; EventHandler combined = (EventHandler)Delegate.Remove(original, value);
		handler = Interlocked.CompareExchange(ref this.SettingsChanged, combined, original);
			if ((object)handler == (object)original) break;
		}
	}
    /// <summary>
    /// Adds a handler that is called before an image is applied.
    /// </summary>
	public void AddImageLoading(EventHandler value)
	{
		// Same add loop for ImageLoading. ApplyWallpaper raises it just before the browser is
		// reset.
		EventHandler handler = this.ImageLoading;
		EventHandler original;
		for (; ; )
		{
			original = handler; EventHandler combined = (EventHandler)Delegate.Combine(original, value);
		handler = Interlocked.CompareExchange(ref this.ImageLoading, combined, original);
			if ((object)handler == (object)original) break;
		}
	}
    /// <summary>
    /// Removes a handler that is called before an image is applied.
    /// </summary>
	public void RemoveImageLoading(EventHandler value)
	{
		EventHandler handler = this.ImageLoading;
		EventHandler original;
		for (; ; )
		{
			original = handler; EventHandler combined = (EventHandler)Delegate.Remove(original, value);
		handler = Interlocked.CompareExchange(ref this.ImageLoading, combined, original);
			if ((object)handler == (object)original) break;
		}
	}
    /// <summary>
    /// Adds a handler for a changed url list.
    /// </summary>
	public void AddUrlsChanged(EventHandler<Sumo.DataEventArgs<List<String>>> value)
	{
		// Same add loop for UrlsChanged. Handlers receive a copy of urls once a search has
		// collected enough of them.
		EventHandler<Sumo.DataEventArgs<List<String>>> handler = this.UrlsChanged;
		EventHandler<Sumo.DataEventArgs<List<String>>> original;
		for (; ; )
		{
			original = handler; EventHandler<Sumo.DataEventArgs<List<String>>> combined = (EventHandler<Sumo.DataEventArgs<List<String>>>)Delegate.Combine(original, value);
		handler = Interlocked.CompareExchange(ref this.UrlsChanged, combined, original);
			if ((object)handler == (object)original) break;
		}
	}
    /// <summary>
    /// Removes a handler for a changed url list.
    /// </summary>
	public void RemoveUrlsChanged(EventHandler<Sumo.DataEventArgs<List<String>>> value)
	{
		EventHandler<Sumo.DataEventArgs<List<String>>> handler = this.UrlsChanged;
		EventHandler<Sumo.DataEventArgs<List<String>>> original;
		for (; ; )
		{
			original = handler; EventHandler<Sumo.DataEventArgs<List<String>>> combined = (EventHandler<Sumo.DataEventArgs<List<String>>>)Delegate.Remove(original, value);
		handler = Interlocked.CompareExchange(ref this.UrlsChanged, combined, original);
			if ((object)handler == (object)original) break;
		}
	}
    /// <summary>
    /// Adds a handler that receives the url of an applied image.
    /// </summary>
	public void AddCurrentUrlChanged(EventHandler<Sumo.DataEventArgs<String>> value)
	{
		// Adds to Applied, which ApplyWallpaper raises with the first entry of urls.
		EventHandler<Sumo.DataEventArgs<String>> handler = this.Applied;
		EventHandler<Sumo.DataEventArgs<String>> original;
		for (; ; )
		{
			original = handler; EventHandler<Sumo.DataEventArgs<String>> combined = (EventHandler<Sumo.DataEventArgs<String>>)Delegate.Combine(original, value);
		handler = Interlocked.CompareExchange(ref this.Applied, combined, original);
			if ((object)handler == (object)original) break;
		}
	}
    /// <summary>
    /// Removes a handler that receives the url of an applied image.
    /// </summary>
	public void RemoveCurrentUrlChanged(EventHandler<Sumo.DataEventArgs<String>> value)
	{
		EventHandler<Sumo.DataEventArgs<String>> handler = this.Applied;
		EventHandler<Sumo.DataEventArgs<String>> original;
		for (; ; )
		{
			original = handler; EventHandler<Sumo.DataEventArgs<String>> combined = (EventHandler<Sumo.DataEventArgs<String>>)Delegate.Remove(original, value);
		handler = Interlocked.CompareExchange(ref this.Applied, combined, original);
			if ((object)handler == (object)original) break;
		}
	}

    //Private Methods
    private void OpenSaveFolder(object sender, EventArgs e)
    {
        // Runs when the drive menu reports its folder item was selected.
        Sumo.File.ExplorerOpenFolder(SAVE_FOLDER);
    }

    private void ImageBrowser_DragDrop(object sender, DragEventArgs e)
    {
        this.OnDragDrop(e);
    }
    private void ImageBrowser_DragEnter(object sender, DragEventArgs e)
    {
        this.OnDragEnter(e);
    }

    /// <summary>
    /// Repaints so the status text in the overlay follows proImage.
    /// </summary>
    private void proImage_StatusChanged(object sender, Sumo.Framework.StatusEventArgs e)
    {
        this.pb.Invalidate();
    }

    /// <summary>
    /// A folder picked in the drive menu becomes the search text and is searched at once.
    /// </summary>
    private void userControl1_DirectorySelect(object sender, Sumo.DataEventArgs<string> e)
    {
        this.txt.Text = e.Data;
        this.DoScrape();
    }

    private void mnuApply_Click(object sender, EventArgs e)
    {
        this.ApplyWallpaper();
    }
    private void btnApply_Click(object sender, EventArgs e)
    {
        this.ApplyWallpaper();
    }

    private void Download(object sender, EventArgs e)
    {
        // Nothing is saved unless an image is shown and urls has a non-empty first entry.
        if (this.pb.Image == null || String.IsNullOrEmpty(this.urls.FirstOrDefault()))
            return;

        Image img = null;

        try
        {
            //Get name of url
            String name = this.urls.FirstOrDefault();

            //Look for a local copy
            String hash = Sumo.StringExtensions.ToMd5Hash(name);
            // A local copy stored under the url's hash is loaded in place of the url.
            lock (this.LocalCopy)
            {
                if (this.LocalCopy.ContainsKey(hash))
                    name = this.LocalCopy[hash];
            }

            //Load linked image
            img = ImageHelper.FromAnyPath(name);

            //Get file name
            String img_name = UrlHelper.GetFilename(this.urls.FirstOrDefault());

            //Ask to download file
            String path = FileSystemDialogs.SaveAs(Environment.SpecialFolder.Desktop, img_name, "JPG (*.jpg)|*.jpg|PNG (*.png)|*.png");

            //Save it
            if (String.IsNullOrEmpty(path)) return;

            // The format follows the chosen extension, case-insensitively. For example, "wall.PNG"
            // is saved as PNG, and any other ending is refused.
            if (path.ToLower().EndsWith(".jpg"))
            {
                img.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            else if (path.ToLower().EndsWith(".png"))
            {
                img.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            else
            {
                MessageBox.Show("Invalid file type (unable to save)", StringResolver.Lookup(-13428831));
                return;
            }
        }
        catch
        {
            // Any failure while loading, asking for a path or saving ends here, and no success
            // message follows.
            MessageBox.Show("Unable to copy image to specified location", StringResolver.Lookup(-13428831));
            return;
        }
        finally
        {
            // Runs on every exit from the try, including the early return when the dialog gives no
            // path.
            if (img != null)
                img.Dispose();
        }

        //Confirm success
        MessageBox.Show("Image sucessfully downloaded", StringResolver.Lookup(-13428831));
    }
    private void ShowLocation(object sender, EventArgs e)
    {
        if (this.pb.Image == null || String.IsNullOrEmpty(this.urls.FirstOrDefault()))
            return;

        // A local file is shown in Explorer. Otherwise only an absolute http or https url is
        // opened, so for example an ftp url does nothing.
        if (Sumo.File.Exists(this.urls.FirstOrDefault()))
        {
            Sumo.File.ExplorerOpenFile(this.urls.FirstOrDefault());
        }
        else
        {
            Uri location;
            if (Uri.TryCreate(this.urls.FirstOrDefault(), UriKind.Absolute, out location)
                && (location.Scheme == Uri.UriSchemeHttp || location.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(location.AbsoluteUri);
            }
        }
    }

    private void btnStop_Click(object sender, EventArgs e)
    {
        // Stops the search but keeps what was already found. If no url was picked yet, the loading
        // picture is removed.
        this.scr.Stop();
        this.btnStop.Enabled = false;
        this.lblUrl.Text = string.Empty;
        if (String.IsNullOrEmpty(this.urls.FirstOrDefault()))
        {
            this.pb.Image = null;
        }
    }

    //Public Methods
    /// <summary>
    /// Loads a new profile
    /// </summary>
    /// <param name="profile"></param>
    public void ApplyProfile(Sumo.MultiWall.Profile profile)
    {
        // Only fills in the text. The next search uses it.
        this.Profile = profile;
        this.txt.Text = profile.AutoCycleUrl;
    }

    //Private Methods
    private void OnDragDrop(System.Windows.Forms.DragEventArgs e)
    {
        //Get formats
        List<string> data_types = new List<string>(e.Data.GetFormats());

        //If dragging file
        if (data_types.Contains(DataFormats.FileDrop) && e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            String[] data = (String[])e.Data.GetData(DataFormats.FileDrop);

            if (data != null && data.Length > 0)
            {
                // Only the first dropped item is used. A dropped file is replaced by its folder,
                // so the whole folder is searched.
                String s = data[0];
                if (Sumo.File.Exists(s) || Sumo.Directory.Exists(s))
                {
                    if (Sumo.Path.IsValidPath(s))
                    {
                        if (Sumo.Directory.Exists(s))
                        {
                            this.txt.Text = s;
                        }
                        else
                        {
                            this.txt.Text = Sumo.Path.GetDirectoryName(s);
                        }
                        this.DoScrape();
                        return;
                    }
                }
            }
        }

        //If dragging text
        if (data_types.Contains(DataFormats.Text))
        {
            String txt = (string)e.Data.GetData(DataFormats.Text);

            // Text counts only if UrlHelper accepts it as an image url.
            if (!String.IsNullOrEmpty(txt) && Sumo.Framework.UrlHelper.IsValidImgUrl(txt))
            {
                this.txt.Text = txt;
                this.DoScrape();
                return;
            }
        }

        //If dragging HTML
        if (data_types.Contains(DataFormats.Html))
        {
            String html = (String)e.Data.GetData(DataFormats.Html);

            // The first entry the pattern yields from the HTML is normalized and searched.
            List<String> matches = Sumo.RegEx.GetMatches(html, StringResolver.Lookup(-13427211), 1);
            if (matches.Count > 0)
            {
                String url = matches[0];

                url = UrlHelper.NormalizeUrl(url);

                this.txt.Text = url;
                this.DoScrape();
            }
        }
    }
    private void OnDragEnter(System.Windows.Forms.DragEventArgs e)
    {
        //Retrieve the formats
        List<string> formats = new List<string>(e.Data.GetFormats());

        //If dragging file
        if (formats.Contains(DataFormats.FileDrop))
        {
            e.Effect = DragDropEffects.Copy;
        }

        //If dragging text
        if (formats.Contains(DataFormats.Text))
        {
            e.Effect = DragDropEffects.Copy;
        }

        //If dragging HTML
        if (formats.Contains(DataFormats.Html))
        {
            e.Effect = DragDropEffects.Copy;
        }
    }

    private void btnAutoCycle_Click(object sender, EventArgs e)
    {
        // The button toggles: while cycling, a click only stops it.
        if (this.Profile.AutoCycle)
        {
            this.StopAutoCycle();
            return;
        }

        //Configure interval control
        IntervalControl control = new IntervalControl(this.Profile.AutoCycleIntervalMinutes);
        ToolboxHost frm = new ToolboxHost(StringResolver.Lookup(-13421512), control, false);
        // Cancelling the interval dialog changes nothing.
        if (frm.ShowDialog() != DialogResult.OK) return;

        //Set cycle length
        // The interval is stored before the second dialog. Cancelling that dialog keeps the new
        // interval but leaves cycling off.
        this.Profile.AutoCycleIntervalMinutes = (int)control.IntervalMinutes;

        //Set cycle method
        if (Sumo.Directory.Exists(this.GetCurrentUrl()))
        {
            PickAlgorithmControl control2 = new PickAlgorithmControl(this.Profile.PickAlgorithm);
            ToolboxHost frm2 = new ToolboxHost(StringResolver.Lookup(-13421551), control2, false);
            if (frm2.ShowDialog() != DialogResult.OK) return;

            this.Profile.PickAlgorithm = control2.PickAlgorithm;
        }

        //Start timer
        this.Profile.AutoCycleUrl = this.GetCurrentUrl();
        this.Profile.AutoCycle = true;
        this.Profile.AutoApply = true;
        Sumo.Event.OnEventHandler(this.AutoCycleStarted, this);
        this.StartAutoCycle();
    }

    /// <summary>
    /// Stops the automatic wallpaper loading
    /// </summary>
    public void StopAutoCycle()
    {
        // Only the timer and the flag are reset. The button keeps its enabled state, so cycling
        // can be started again.
        this.timer.RefreshingStop();
        this.Profile.AutoCycle = false;
        this.btnAutoCycle.Text = "Cancel";
    }
    /// <summary>
    /// Starts the automatic wallpaper loading
    /// </summary>
    public void StartAutoCycle()
    {
        this.btnAutoCycle.Text = StringResolver.Lookup(-13421325);
        this.btnAutoCycle.Enabled = true;
        // The profile holds minutes. For example, 15 minutes is passed as 900.
        this.timer.SetInterval(this.Profile.AutoCycleIntervalMinutes * 60);
        this.timer.Reset();
        // The first image of a cycle is searched for immediately rather than after the first
        // interval.
        this.DoScrape();
    }
    /// <summary>
    /// Starts a running cycle's countdown again with the profile's interval; a stopped cycle stays stopped.
    /// </summary>
    public void ApplyAutoCycleInterval()
    {
        if (this.Profile.AutoCycle)
        {
            this.timer.SetInterval(this.Profile.AutoCycleIntervalMinutes * 60);
            this.timer.Reset();
        }
    }
    private void timer_Tick(object sender, Sumo.DataEventArgs<TimeSpan> e)
    {
        // Negative remaining times are ignored, leaving the last text in place.
        if (e.Data.TotalSeconds < 0) return;
        if (this.btnAutoCycle.Enabled)
        {
            this.btnAutoCycle.Text = String.Format("Apply in {0}", Sumo.DateTimeExtensions.ToShortFriendlyString(e.Data));
        }
    }

    private void timer_RefreshingElapsed(object sender, EventArgs e)
    {
        // DoScrape stops this timer, and the search's done callback resets it while cycling lasts.
        this.DoScrape();
    }

    private void pb_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        // Focus lets mouse wheel events reach the picture box.
        this.pb.Focus();
    }
    private void pb_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        // Wheel down pages forward and wheel up pages back, each only while its button is enabled.
        if (e.Delta < 0 && this.btnNext.Enabled)
        {
            this.btnNext_Click();
        }
        if (e.Delta > 0 && this.btnBack.Enabled)
        {
            this.btnBack_Click();
        }
    }

    private void btnGo_Click(object sender, EventArgs e)
    {
        // Stores the typed text as the cycle url, notifies listeners, then searches.
        // btnReload_Click does the same.
        this.Profile.AutoCycleUrl = this.txt.Text;
        Sumo.Event.OnEventHandler(this.SettingsChanged, this);
        this.DoScrape();
    }
    private void ApplyWallpaper()
    {
        if (String.IsNullOrEmpty(this.urls.FirstOrDefault()))
            return;
        // OnStart leaves urls untouched, so Applied receives the url that was shown before the
        // reset.
        Sumo.Event.OnEventHandler(this.ImageLoading, this);
        this.BeginLoad();
        Sumo.Event.OnEventHandler<string>(this.Applied, this, this.urls.FirstOrDefault());
    }

    /// <summary>
    /// Resets the browser before new images are loaded.
    /// </summary>
    public void BeginLoad()
    {
        // The reset runs through the scope because BeginLoad is also reached from the search path.
        this.scope.Begin(delegate()
        {
            this.OnStart();
        });
        this.DisableBtns();
    }
    private void pb_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
        // The overlay is drawn only when a url is chosen, images were found and a picture is
        // shown.
        if (String.IsNullOrEmpty(this.urls.FirstOrDefault())) return;
        if (this.lstImages.Count == 0) return;
        if (this.pb.Image == null) return;

        // Index is zero-based. For example, index 2 of 5 found images reads "Displaying image 3 of
        // 5".
        String info = String.Format("Displaying image {0} of {1}", this.index + 1, this.lstImages.Count);
        PointF pt = new PointF(0, 0);
        e.Graphics.DrawString(info, this.BigFont, Brushes.Gainsboro, pt);

        String progress = String.Format("(status: {0})", proImage.Status);
        String bar = String.Empty;
        // The picture's Tag is read as a Size. For example, 1920 by 1080 gives "1920x1080 ".
        if (this.pb.Image.Tag != null)
        {
            Size size = (Size)this.pb.Image.Tag;
            bar = String.Format("{0}x{1} ", size.Width, size.Height);
        }

        String status = String.Format("Image resolution {0}{1} from {2}", bar, progress, this.urls.FirstOrDefault());
        SizeF sz = e.Graphics.MeasureString(status, SmallFont);
        // Placed so the status text sits at the bottom of the area being painted.
        PointF pt2 = new PointF(0, e.Graphics.ClipBounds.Height - sz.Height);

        e.Graphics.DrawString(status, SmallFont, Brushes.Gainsboro, pt2);
    }

    /// <summary>
    /// Tries to abort any images that are being retrieved
    /// </summary>
    public void AbortLoading()
    {
        this.scr.Abort();
        this.cache.Purge();
    }

    private void proScraper_StatusChanged(object sender, Sumo.Framework.StatusEventArgs e)
    {
        // Scraper status may be raised off the UI thread, so the repaint goes through the scope.
        this.scope.Begin(delegate()
        {
            this.pb.Invalidate();
        });
    }

    private void btnNext_Click(object sender, EventArgs e)
    {
        // The parameterless versions are shared with the mouse-wheel handler.
        this.btnNext_Click();
    }

    private void btnBack_Click(object sender, EventArgs e)
    {
        this.btnBack_Click();
    }

    private void btnNext_Click()
    {
        // Shift alone jumps to the end. For example, with 5 found images index becomes 4.
        if (Control.ModifierKeys == Keys.Shift)
            this.index = this.lstImages.Count - 1;
        else
            this.index++;
        // Past the end, index stays out of range and nothing loads; EnableImageBtns then disables
        // Next.
        if (this.index >= this.lstImages.Count)
        {
            EnableBtns();
            return;
        }
        String url = this.lstImages[this.index];
        this.SetUrl(url);
        EnableBtns();
    }
    private void btnBack_Click()
    {
        // Shift alone jumps to the first image. Stepping below 0 or past the end loads nothing and
        // only refreshes the buttons.
        if (Control.ModifierKeys == Keys.Shift)
            this.index = 0;
        else
            this.index--;
        if (this.index >= this.lstImages.Count || this.index < 0)
        {
            EnableBtns();
            return;
        }
        String url = this.lstImages[this.index];
        this.SetUrl(url);
        EnableBtns();
    }

    private void DisableBtns()
    {
        this.scope.Begin(delegate()
        {
            this.DisableImageBtns();
        });
    }
    private void EnableBtns()
    {
        this.scope.Begin(delegate()
        {
            this.EnableImageBtns();
        });
    }

    private void btnReload_Click(object sender, EventArgs e)
    {
        // Same steps as pressing Return in the text box.
        this.Profile.AutoCycleUrl = this.txt.Text;
        Sumo.Event.OnEventHandler(this.SettingsChanged, this);
        this.DoScrape();
    }

    private void DoScrape()
    {
        // Without monitors no search starts, and the timer keeps running.
        if (this.GetMonitors() == null)
            return;

        // The cycle countdown pauses while searching.
        this.timer.RefreshingStop();
        this.scope.Begin(delegate()
        {
            this.btnReload.Enabled = false;
        });
        this.BeginLoad();

        bool loading = true;
        int needed = 1;
        // Individual mode needs one url per monitor. For example, 3 monitors means the worker
        // starts after the third find.
        if (this.Profile.IndividualMode)
        {
            needed = this._monitors.Length;
        }
        // Cleared in place, so a list handed out by GetUrls sees the new search.
        this.urls.Clear();
        // Called for each image found. Every find extends the paging list, but only the first
        // needed finds go into urls. The worker starts once that count is reached; after that,
        // finds only extend the paging list.
        System.Action<string> another = new System.Action<string>(delegate(string found)
        {
            lock (this.lstImages)
            {
                this.lstImages.Add(found);
            }
            if (!loading)
                return;
            lock (this.urls)
            {
                this.urls.Add(found);
                if (this.urls.Count < needed)
                    return;
                loading = false;
            }
            // The worker loads urls' first entry. UrlsChanged gets a copy, so receivers are
            // unaffected by later changes.
            this.StartWorker();
            this.EnableBtns();
            Sumo.Event.OnEventHandler<List<String>>(this.UrlsChanged, this, new List<String>(this.urls));
        });

        System.Action done = new System.Action(delegate()
        {
            this.scope.Begin(delegate()
            {
                this.ShowResult();
                // Finds after the first one extend the list, so paging is enabled anew once all are in.
                this.EnableImageBtns();
                // DoScrape stopped the cycle's timer; the next interval starts once this scrape is done.
                if (this.Profile.AutoCycle)
                    this.timer.Reset();
            });
        });
        this.pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
        this.scope.Begin(delegate()
        {
            this.pb.Image = IconResources.Loading;
        });
        this.scope.Begin(delegate()
        {
            this.btnStop.Enabled = true;
        });

        //Remember url
        this.SetCurrentUrl(this.txt.Text);

        //Scrape url
        Boolean randompick = this.btnAutoCycle.Enabled && this.Profile.PickAlgorithm == PickAlgorithmControl.PickAlgorithmEnum.Random;

        // When checked, subfolders are searched as well.
        SearchOption search_option = this.check.Checked ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        bool scrape = false;

        this.scr.GetImages(this.proScraper, this.GetCurrentUrl(), another, done, randompick, scrape, search_option);

        //Finished scraping 
        this.scope.Begin(delegate()
        {
            this.btnReload.Enabled = true;
        });
    }
    private void SetUrl(String url)
    {
        if (this.timer2 == null)
        {
            // Created on first paging and reused afterwards.
            this.timer2 = new SimpleTimer(0.1);
            this.timer2.RefreshingElapsed += this.timer2_RefreshingElapsed;
        }
        // Locking timer2 keeps two SetUrl calls from interleaving their swap of urls and picture.
        lock (this.timer2)
        {
            // urls becomes a new one-element list holding the page's url, which the worker and the
            // paint code read through FirstOrDefault.
            this.SetUrls(new List<String>());
            this.urls.Add(url);
            this.proImage.RaiseStatus(StringResolver.Lookup(-13421414), new object[0]);
            this.proImage.RaiseProgress(0);
            // The cached image is shown as a clone, with its Tag carried over by hand, so pb_Paint
            // can still read the size from the clone.
            Image temp = this.cache.GetImage(this.urls.FirstOrDefault());
            Image img = temp.Clone() as Image;
            img.Tag = temp.Tag;
            this.scope.Begin(delegate()
            {
                this.pb.Image = img;
            });
            this.pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // Restarts the delay. When it elapses the full image for this url is loaded by the
            // worker.
            this.timer2.Reset();
        }
    }
    private void timer2_RefreshingElapsed(object sender, EventArgs e)
    {
        // Stopped first so one page change leads to one load.
        this.timer2.RefreshingStop();
        this.StartWorker();
    }
    private void StartWorker()
    {
        if (this.work == null)
        {
            this.work = new BackgroundWorker();
            this.work.DoWork += this.work_DoWork;
            this.work.RunWorkerCompleted += this.work_RunWorkerCompleted;
            this.work.WorkerSupportsCancellation = true;
        }
        lock (this.work)
        {
            // After a busy worker is dropped, work is null, so the recursive call at the end
            // creates a new worker and starts it.
            if (this.work.IsBusy)
            {
                // The busy run is left to end on its own (its result is dropped once the url has
                // moved on) and a new worker starts: waiting for the busy one here would block the
                // thread that must take its completion.
                this.work.CancelAsync();
                this.work = null;
            }
            else
            {
                this.work.RunWorkerAsync();
                return;
            }
        }
        // Second pass after dropping a busy worker. It always takes the idle branch and returns.
        this.StartWorker();
    }
    private void work_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Cancelled runs and runs that found nothing to load are ignored.
        if (e.Cancelled) return;
        if (e.Result == null) return;

        KeyValuePair<String, Image> ret = (KeyValuePair<String, Image>)e.Result;
        if (String.IsNullOrEmpty(ret.Key)) return;
        // A result whose url, compared case-insensitively, is no longer urls' first entry is stale
        // (for example, the user paged on) and is dropped.
        if (String.Compare(ret.Key, this.urls.FirstOrDefault(), true) != 0) return;

        // A clone with the Tag copied is shown, as in SetUrl.
        Image img = ret.Value.Clone() as Image;
        img.Tag = ret.Value.Tag;
        lock (this.pb)
        {
            this.scope.Begin(delegate()
            {
                this.pb.Image = img;
            });
        }
        // The completion may come on a pool thread, so the picture box is changed on the UI thread.
        this.scope.Begin(delegate()
        {
            this.pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pb.ContextMenu = this.menu;
            this.EnableImg();
        });
        GC.Collect();
    }
    private void work_DoWork(object sender, DoWorkEventArgs e)
    {
        // A worker already asked to cancel before starting reports Cancelled and loads nothing.
        if (((BackgroundWorker)sender).CancellationPending)
        {
            e.Cancel = true;
            return;
        }

        KeyValuePair<String, Image> ret = new KeyValuePair<String, Image>();
        String url = this.urls.FirstOrDefault();
        String name = url;
        // With no url, e.Result stays null, which the completion handler ignores.
        if (String.IsNullOrEmpty(name)) return;

        //Look for a local copy
        String hash = Sumo.StringExtensions.ToMd5Hash(name);
        lock (this.LocalCopy)
        {
            if (this.LocalCopy.ContainsKey(hash))
                name = this.LocalCopy[hash];
        }

        //Load image
        Processor loader = new Processor();
        // Loader status changes repaint the picture box on the UI thread.
        loader.Tag = name;
        loader.StatusChanged += delegate(object s, Sumo.Framework.StatusEventArgs args)
        {
            this.scope.Begin(delegate()
            {
                this.pb.Invalidate();
            });
        };
        // ret holds what the callback set by the time FromAnyPath returns. If the callback has not
        // run, the default pair with a null key is returned, and the completion handler drops it.
        ImageHelper.FromAnyPath(name, loader, new System.Action<Image>(delegate(Image image)
        {
            ret = new KeyValuePair<String, Image>(url, image);
        }));
        e.Result = ret;
    }
    private void check_CheckedChanged(object sender, EventArgs e)
    {
        // Only the setting is saved and announced. The current results are not searched again.
        this.Profile.SearchOption = (this.check.Checked ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        Sumo.Event.OnEventHandler(this.SettingsChanged, this);
    }
    private void OnStart()
    {
        this.btnStop.Enabled = false;
        // The running search is stopped before the found list, local copies and cache are cleared.
        this.scr.Stop();
        lock (this.lstImages)
        {
            this.lstImages.Clear();
        }
        lock (this.LocalCopy)
        {
            this.LocalCopy.Clear();
            // Each new load empties the top level of the save folder.
            Sumo.Directory.DeleteFiles(ImageBrowser.SAVE_FOLDER, SearchOption.TopDirectoryOnly);
        }
        this.cache.Purge();
        this.index = 0;
        this.pb.Image = null;
        this.lblUrl.Text = String.Empty;
        this.btnApply.Enabled = false;
        // While cycling, the cycle button stays live so the user can stop it.
        if (!this.Profile.AutoCycle)
        {
            this.btnAutoCycle.Enabled = false;
        }
        this.pb.ContextMenu = null;
    }
    private void DisableImageBtns()
    {
        this.btnBack.Enabled = false;
        this.btnNext.Enabled = false;
    }
    private void EnableImageBtns()
    {
        // For example, with index 0 and 3 found, Back is off and Next is on. With none found, both
        // are off.
        this.btnBack.Enabled = this.index > 0;
        this.btnNext.Enabled = this.index < this.lstImages.Count - 1;
    }
    private void ShowResult()
    {
        // Shows a message when nothing was found. If no url was chosen, the loading picture is
        // removed.
        if (this.lstImages.Count == 0)
        {
            this.lblUrl.Text = StringResolver.Lookup(-13420694);
        }
        else
        {
            this.lblUrl.Text = String.Empty;
        }
        if (String.IsNullOrEmpty(this.urls.FirstOrDefault()))
        {
            this.pb.Image = null;
        }
    }
    private void EnableImg()
    {
        // Runs only after a full image loaded for the current url, which makes applying and
        // cycling available.
        this.btnApply.Enabled = true;
        this.btnAutoCycle.Enabled = true;
        this.pb.Focus();
    }
}

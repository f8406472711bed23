/*
 * A list item control that shows one wallpaper's thumbnail, paints a size badge over it, colours
 * its border for hover and selection, and offers a context menu to save, copy, apply, refresh or
 * delete the wallpaper. Clicks raise the select handler, and deletion raises the delete handler;
 * both delegate fields are updated with lock-free compare-and-swap loops. Apply and delete run
 * through AsyncUtilities.BeginAsyncMethod, and their completion callbacks either reload the
 * wallpaper through LabelText.GetFullImage or hand an error message to _mainScope. Highlight and
 * tooltip changes also go through _mainScope, and small nested context objects carry their
 * arguments.
 */
#region Using

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Sumo.Framework;
using Sumo.Framework.Dialogs;
using Sumo.MultiWall;

#endregion

/// <summary>
/// Represents a wallpaper item in the list panel.
/// </summary>
public sealed partial class WallpaperThumbnail : UserControl 
{
    #region Member Fields

    /// <summary>
    /// Holds the combined select listeners; it is null when there are none and is changed only
    /// through AddSelected and RemoveSelected.
    /// </summary>
    private EventHandler _selectHandler;
    private EventHandler _deleteHandler;
    private bool         _isSelected;
    /// <summary>
    /// Border colours: _normalColor marks a highlighted item, _hoverColor an item under the mouse,
    /// and _backColor the resting state.
    /// </summary>
    private Color _normalColor    = Color.RoyalBlue;
    private Color _hoverColor     = Color.White;
    private Color _backColor      = Color.Silver;
    /// <summary>
    /// Replaced on each SetTooltip call and disposed in Dispose, because it is created outside the
    /// components container.
    /// </summary>
    private ToolTip _toolTip;

    //This is used to marshal method calls to the UI thread.
    //This is necessary to avoid cross threaded operations causing crashes, among other indeterminate behaviors.
    private SynchronizationScope _mainScope;

    // Context menu items
    private MenuItem             _contextSaveAs;
    private MenuItem             _contextCopyUrl;
    private MenuItem             _contextMakeDesktop;
    private MenuItem             _contextShare;
    private IContainer components;
    private Panel panel1;
    private PictureBox _thumbnail;
    /// <summary>
    /// Set once in the constructor from the wallpaper size and read by OnThumbnailPaint; replacing
    /// the wallpaper later does not recompute either badge.
    /// </summary>
    private bool _hasPrimaryBadge = false;
    private bool      _hasSecondaryBadge = false;

    private Sumo.MultiWall.Wallpaper _wallpaper;

    #endregion

    #region Constructors

    public WallpaperThumbnail(Sumo.MultiWall.Wallpaper wallpaper, Rectangle screenBounds)
    {
        // Runs first so that _thumbnail exists before its events are subscribed below.
        this.InitializeComponent();

        // The wallpaper is stored before the badge tests because they read it back through
        // GetWallpaper.
        SetWallpaper(wallpaper);
        // The primary badge marks an image with a side under 640 pixels, so an 800x600 image gets
        // it because 600 < 640.
        SetPrimaryBadge(GetWallpaper().Width < 640 || GetWallpaper().Height < 640);
        // The secondary badge needs both sides at least as large as the screen, so a 1920x1080
        // image on a 1920x1080 screen gets it.
        SetSecondaryBadge(GetWallpaper().Width >= screenBounds.Width && GetWallpaper().Height >= screenBounds.Height);

        _mainScope = new SynchronizationScope();

        this.MouseClick += OnMouseClick;
        this._thumbnail.MouseClick += OnThumbnailMouseClick;
        this._thumbnail.MouseEnter += OnMouseEnter;
        this._thumbnail.MouseLeave += PictureBox_MouseLeave;
        this.BackColor = _backColor;

        this._thumbnail.Paint += OnThumbnailPaint;

        // Menu items appear in the order they are added here.
        this.ContextMenu = new ContextMenu();
        _contextSaveAs      = this.ContextMenu.MenuItems.Add(MultiWallResources.WallpaperItem_ContextMenu_SaveAs);
        _contextSaveAs.Click += OnContextSaveAsClick;

        _contextCopyUrl     = this.ContextMenu.MenuItems.Add(MultiWallResources.WallpaperItem_ContextMenu_CopyUrl);
        _contextCopyUrl.Click += OnContextCopyUrlClick;

        _contextShare       = this.ContextMenu.MenuItems.Add(MultiWallResources.WallpaperItem_ContextMenu_Share);

        _contextMakeDesktop = this.ContextMenu.MenuItems.Add(MultiWallResources.WallpaperItem_ContextMenu_MakeDesktop);
        _contextMakeDesktop.Click += OnContextApplyClick;

        MenuItem contextRefresh = this.ContextMenu.MenuItems.Add(MultiWallResources.WallpaperItem_ContextMenu_Refresh);
        contextRefresh.Click += OnContextRefreshClick;

        MenuItem contextDelete  = this.ContextMenu.MenuItems.Add(MultiWallResources.WallpaperItem_ContextMenu_Delete);
        contextDelete.Click += OnContextRemoveClick;
    }

    #endregion

    #region Virtual Events

    /// <summary>
    /// Lock-free subscription: read the field, build the combined delegate, and store it only if
    /// the field still holds what was read. Otherwise retry with the newer value, so a concurrent
    /// add or remove is never lost.
    /// </summary>
    public void AddSelected(EventHandler eventHandler)
    {
        EventHandler _originalHandler = this._selectHandler;
        EventHandler _assumedHandler;

        do
        {
            _assumedHandler = _originalHandler;
            // Delegate.Combine with a null first argument returns eventHandler itself, so the
            // first subscriber needs no special case.
            EventHandler _newHandler = (EventHandler)Delegate.Combine(_assumedHandler, eventHandler);
            _originalHandler = Interlocked.CompareExchange(ref this._selectHandler, _newHandler, _assumedHandler);
        }
        while (_originalHandler != _assumedHandler);
    }

    /// <summary>
    /// Same compare-and-swap loop as AddSelected, but it uses Delegate.Remove. Removing the last
    /// listener leaves the field null, and removing a handler that was never added leaves it
    /// unchanged.
    /// </summary>
    public void RemoveSelected(EventHandler eventHandler)
    {
        EventHandler _originalHandler = this._selectHandler;
        EventHandler _assumedHandler;

        do 
        {
            _assumedHandler = _originalHandler;
            EventHandler _newHandler = (EventHandler)Delegate.Remove(_assumedHandler, eventHandler);
            _originalHandler = Interlocked.CompareExchange(ref this._selectHandler, _newHandler, _assumedHandler);
        }
        while (_originalHandler != _assumedHandler);
    }

    /// <summary>
    /// Same compare-and-swap pattern as AddSelected, applied to the delete listeners.
    /// </summary>
    public void AddDeleted(EventHandler eventHandler)
    {
        EventHandler _originalHandler = this._deleteHandler;
        EventHandler _assumedHandler;

        do
        {
            _assumedHandler = _originalHandler;
            EventHandler _newHandler = (EventHandler)Delegate.Combine(_assumedHandler, eventHandler);
            _originalHandler = Interlocked.CompareExchange(ref this._deleteHandler, _newHandler, _assumedHandler);
        }
        while (_originalHandler != _assumedHandler);
    }

    /// <summary>
    /// Same compare-and-swap pattern as RemoveSelected, applied to the delete listeners.
    /// </summary>
    public void RemoveDeleted(EventHandler eventHandler)
    {
        EventHandler _originalHandler = this._deleteHandler;
        EventHandler _assumedHandler;

        do
        {
            _assumedHandler = _originalHandler;
            EventHandler _newHandler = (EventHandler)Delegate.Remove(_assumedHandler, eventHandler);
            _originalHandler = Interlocked.CompareExchange(ref this._deleteHandler, _newHandler, _assumedHandler);
        }
        while (_originalHandler != _assumedHandler);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Reports _isSelected, which changes only when HighlightContext.Apply runs, not when
    /// SetHighlighted is called.
    /// </summary>
    public bool IsHighlighted()
    {
        return _isSelected;
    }

    /// <summary>
    /// The flag and border colour are set inside HighlightContext.Apply, which is handed to
    /// _mainScope so that both happen through the UI-thread scope.
    /// </summary>
    public void SetHighlighted(bool highlighted)
    {
        HighlightContext context = new HighlightContext();
        context.highlighted = highlighted;
        context.owner = this;
        _mainScope.Begin(context.Apply);
    }

    public bool HasPrimaryBadge()
    {
        return _hasPrimaryBadge;
    }

    public void SetPrimaryBadge(bool value)
    {
        _hasPrimaryBadge = value;
    }

    public bool HasSecondaryBadge()
    {
        return _hasSecondaryBadge;
    }

    public void SetSecondaryBadge(bool value)
    {
        _hasSecondaryBadge = value;
    }

    public Sumo.MultiWall.Wallpaper GetWallpaper()
    {
        return _wallpaper;
    }

    public void SetWallpaper(Sumo.MultiWall.Wallpaper value)
    {
        _wallpaper = value;
    }

    #endregion

    #region Internal

    /// <summary>
    /// Saves the picture as the specified type. 
    /// </summary>
    void OnContextSaveAsClick(object sender, EventArgs e)
    {
        // Declared outside the try so the finally block can dispose the loaded image on every exit
        // path, including cancel and failure.
        Image temp = null;

        try
        {
            temp = Sumo.Framework.ImageHelper.FromAnyPath(this.GetWallpaper().Original);
            string name = Sumo.Framework.UrlHelper.GetFilename(this.GetWallpaper().Original);

            // The suggested name comes from the last part of the original path or address, and the
            // dialog opens on the desktop folder.
            string fileName = FileSystemDialogs.SaveAs(
                Environment.SpecialFolder.Desktop,
                name, 
                MultiWallResources.WallpaperItem_ContextMenu_SaveAs_FileFilter);

            // An empty result means the dialog was cancelled, so nothing is saved and no message
            // is shown.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            // The extension check ignores case, so "A.PNG" saves as PNG; only .png and .jpg are
            // accepted, and a name ending in .jpeg is reported as unsupported.
            if (fileName.ToLower().EndsWith(".png"))
            {
                temp.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
            }
            else if (fileName.ToLower().EndsWith(".jpg"))
            {
                temp.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            else
            {
                MessageBox.Show(MultiWallResources.WallpaperItem_ContextMenu_SaveAs_Unsupported, MultiWallResources.General_Sumo);
                return;
            }
        }
        catch
        {
            // Any exception from loading, the dialog or saving ends up here with one generic
            // failure message.
            MessageBox.Show(MultiWallResources.WallpaperItem_FailedToSave, MultiWallResources.General_Sumo);
            return;
        }
        finally
        {
            if (temp != null) temp.Dispose();
        }

        // Reached only when the try block finished without returning, which means a file was
        // written.
        MessageBox.Show(MultiWallResources.WallpaperItem_ContextMenu_SaveAs_Success, MultiWallResources.General_Sumo);
    }

    /// <summary>
    /// Opens the original picture.
    /// </summary>
    void OnContextOpenOriginalClick(object sender, EventArgs e)
    {
        System.Diagnostics.Process.Start(this.GetWallpaper().Original);
    }

    /// <summary>
    /// Removes the wallpaper in the background.
    /// </summary>
    void OnContextRemoveClick(object sender, EventArgs e)
    {
        // Deletion runs only after the user confirms with OK.
        DialogResult r = MessageBox.Show(this, MultiWallResources.WallpaperItem_Confirm_Delete, MultiWallResources.General_Sumo, MessageBoxButtons.OKCancel);

        if (r != DialogResult.OK) return;

        // RemoveWallpaper runs through AsyncUtilities, and OnRemoveCompleted receives its outcome.
        AsyncUtilities.BeginAsyncMethod(RemoveWallpaper, OnRemoveCompleted);
    }

    /// <summary>
    /// Puts the wallpaper's path or address on the clipboard.
    /// </summary>
    void OnContextCopyUrlClick(object sender, EventArgs e)
    {
        Clipboard.SetText(this.GetWallpaper().Original);
    }

    /// <summary>
    /// Reads the wallpaper's details again from its file.
    /// </summary>
    void OnContextRefreshClick(object sender, EventArgs e)
    {
        GetFullImageBackground();
    }

    /// <summary>
    /// Disables the wallpaper in the background.
    /// </summary>
    void OnContextDisableClick(object sender, EventArgs e)
    {
        // Same asynchronous pattern as removal, but it calls DisableWallpaper and then
        // OnDisableCompleted.
        AsyncUtilities.BeginAsyncMethod(DisableWallpaper, OnDisableCompleted);
    }

    /// <summary>
    /// gets the full version of the image in the background, then refreshes it again..
    /// </summary>
    private void GetFullImageBackground()
    {
        // Looks the wallpaper up again by Id. A null result leaves the current wallpaper and
        // tooltip unchanged.
        Sumo.MultiWall.Wallpaper wallpaper = LabelText.GetFullImage(GetWallpaper().Id);
        if (wallpaper != null)
        {
            this.SetWallpaper(wallpaper);
            RefreshToolTip();
        }
    }

    /// <summary>
    /// Applies the wallpaper after the user confirmed it.
    /// </summary>
    void OnContextApplyClick(object sender, EventArgs e)
    {
        DialogResult r = MessageBox.Show(this, MultiWallResources.WallpaperItem_Confirm_MakeDesktop, MultiWallResources.General_Sumo, MessageBoxButtons.OKCancel);

        if (r != DialogResult.OK) return;

        AsyncUtilities.BeginAsyncMethod(ApplyWallpaper, OnApplyCompleted);
    }

    /// <summary>
    /// Resets the image to the one provided. This method is public because it needs to use the SynchronizationScope.
    /// </summary>
    /// <param name="image"></param>
    public void SetThumbnailImage(Image image)
    {
        // The cropped bitmap is built at the control's size, so centring shows it without scaling.
        _thumbnail.SizeMode = PictureBoxSizeMode.CenterImage;

        // The image is cropped to fit the control anchored at its top-left corner, and any
        // uncovered area is filled with the current back colour.
        Bitmap thumb = Sumo.Framework.ImageHelper.CropAutoFitImage(image, this.Size, ImageHelper.AnchorPosition.TopLeft, this.BackColor);

        // The old image is disposed only after the new one is assigned, so the PictureBox never
        // paints a disposed image. The caller's image is not disposed here.
        Image previous = _thumbnail.Image;
        _thumbnail.Image = thumb;
        if (previous != null) previous.Dispose();
        RefreshToolTip();
    }

    /// <summary>
    /// Refreshes the tooltip on the UI thread.
    /// </summary>
    public void RefreshToolTip()
    {
        // _mainScope exists only after the constructor has run, so this method must not be called
        // before then.
        _mainScope.Begin(SetTooltip);
    }

    private void OnThumbnailPaint(object sender, PaintEventArgs e)
    {
        int borderPadding = 5;
        int shieldSize = 20;

        // Local wallpapers never get a badge.
        if (GetWallpaper().IsLocal)
        {
            return;
        }

        // The primary badge takes precedence; when it is drawn, the secondary badge is skipped.
        if (HasPrimaryBadge())
        {
            Bitmap imageCheckmark = IconResources.ImageCheckmark();
            // The badge sits in the bottom-left corner, 5 pixels in. At the designer height of 96
            // its top is 96 - 20 - 5 = 71.
            Point  checkPoint = new Point(borderPadding,  _thumbnail.Height - shieldSize - borderPadding );           
            e.Graphics.DrawImage(imageCheckmark, checkPoint.X, checkPoint.Y, shieldSize, shieldSize);
            return;
        }

        if (HasSecondaryBadge())
        {
            Bitmap aspectCheckmark = IconResources.ResolutionCheckmark();
            Point  aspectPoint = new Point(borderPadding,  _thumbnail.Height - shieldSize - borderPadding );
            e.Graphics.DrawImage(aspectCheckmark, aspectPoint.X, aspectPoint.Y, shieldSize, shieldSize);
        }
    }

    void PictureBox_MouseLeave(object sender, EventArgs e)
    {
        // A highlighted item keeps its selection colour when the mouse leaves; any other item
        // returns to silver.
        this.BackColor = this.IsHighlighted() ? _normalColor : _backColor;
    }

    void OnThumbnailMouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            SetHighlighted(true);
            // Left clicks on the picture and on the control's own padding area both select the
            // item and notify the select listeners.
            Sumo.Event.OnEventHandler(_selectHandler, this);
        }
    }

    private void OnMouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            SetHighlighted(true);
            Sumo.Event.OnEventHandler(_selectHandler, this);
        }
    }

    void OnMouseEnter(object sender, EventArgs e)
    {
        // Hovering turns the border white only when the item is not highlighted.
        this.BackColor = this.IsHighlighted() ? _normalColor : _hoverColor;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        if (disposing)
        {
            if (_toolTip != null) _toolTip.Dispose();
            // The current thumbnail image belongs to this control, because SetThumbnailImage
            // creates it.
            if (_thumbnail.Image != null) _thumbnail.Image.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.panel1 = new System.Windows.Forms.Panel();
        this._thumbnail = new System.Windows.Forms.PictureBox();
        this.panel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this._thumbnail)).BeginInit();
        this.SuspendLayout();
        // 
        // panel1
        // 
        this.panel1.BackColor = System.Drawing.Color.Transparent;
        this.panel1.Controls.Add(this._thumbnail);
        this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panel1.Location = new System.Drawing.Point(2, 2);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(128, 96);
        this.panel1.TabIndex = 0;
        // 
        // _thumbnail
        // 
        this._thumbnail.BackColor = System.Drawing.Color.Black;
        this._thumbnail.Dock = System.Windows.Forms.DockStyle.Fill;
        this._thumbnail.InitialImage = null;
        this._thumbnail.Location = new System.Drawing.Point(0, 0);
        this._thumbnail.Name = "_thumbnail";
        this._thumbnail.Size = new System.Drawing.Size(128, 96);
        this._thumbnail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
        this._thumbnail.TabIndex = 1;
        this._thumbnail.TabStop = false;
        // 
        // WallpaperItem
        // 
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
        this.BackColor = System.Drawing.Color.White;
        this.Controls.Add(this.panel1);
        this.DoubleBuffered = true;
        this.Name = "WallpaperItem";
        this.Padding = new System.Windows.Forms.Padding(2);
        this.Size = new System.Drawing.Size(132, 100);
        this.panel1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this._thumbnail)).EndInit();
        this.ResumeLayout(false);

    }

    /// <summary>
    /// Removes this wallpaper and notifies the listeners.
    /// </summary>
    private void RemoveWallpaper()
    {
        // The delete listeners are raised from whatever thread runs this method, right after
        // LabelText.Remove returns.
        LabelText.Remove(GetWallpaper());
        Sumo.Event.OnEventHandler(_deleteHandler, this);
    }

    private void OnRemoveCompleted(AsyncResultEventArgs e)
    {
        RemoveCompletedContext context = new RemoveCompletedContext();
        context.result = e;
        context.owner = this;

        // On failure the message box is shown through _mainScope; on success the wallpaper is
        // reloaded from LabelText.
        if (context.result.HasError)
        {
            _mainScope.Begin(context.ReportError);
            return;
        }

        GetFullImageBackground();
    }

    /// <summary>
    /// Disables this wallpaper and notifies the listeners.
    /// </summary>
    private void DisableWallpaper()
    {
        LabelText.Disable(GetWallpaper());
        Sumo.Event.OnEventHandler(_deleteHandler, this);
    }

    private void OnDisableCompleted(AsyncResultEventArgs e)
    {
        DisableCompletedContext context = new DisableCompletedContext();
        context.result = e;
        context.owner = this;

        if (context.result.HasError)
        {
            _mainScope.Begin(context.ReportError);
            return;
        }

        GetFullImageBackground();
    }

    /// <summary>
    /// Applies this wallpaper.
    /// </summary>
    private void ApplyWallpaper()
    {
        // Unlike removal and disabling, applying the wallpaper raises no listener event.
        LabelText.Apply(GetWallpaper());
    }

    private void OnApplyCompleted(AsyncResultEventArgs e)
    {
        ApplyCompletedContext context = new ApplyCompletedContext();
        context.result = e;
        context.owner = this;

        if (context.result.HasError)
        {
            _mainScope.Begin(context.ReportError);
            return;
        }

        GetFullImageBackground();
    }

    private void SetTooltip()
    {

        // The previous ToolTip is disposed first, so only one stays attached to the picture box.
        if (_toolTip != null) _toolTip.Dispose();

        _toolTip = new ToolTip();

        _toolTip.SetToolTip(this._thumbnail, this.GetWallpaper().GetToolTipText());
    }

    #endregion

    #region Nested Types

    private sealed partial class HighlightContext
    {
        public WallpaperThumbnail owner;
        public bool highlighted;

        /// <summary>
        /// This method sets the selection flag and the border colour together, so the two always
        /// match.
        /// </summary>
        public void Apply()
        {
            owner._isSelected = highlighted;
            owner.BackColor = highlighted ? owner._normalColor : owner._backColor;
        }
    }

    private sealed partial class ApplyCompletedContext
    {
        public AsyncResultEventArgs result;
        public WallpaperThumbnail owner;

        /// <summary>
        /// The message box is owned by the control, and it shows the text of the exception captured
        /// by the asynchronous call.
        /// </summary>
        public void ReportError()
        {
            MessageBox.Show(owner, result.Error.Message, MultiWallResources.General_Sumo);
        }
    }

    private sealed partial class RemoveCompletedContext
    {
        public AsyncResultEventArgs result;
        public WallpaperThumbnail owner;

        public void ReportError()
        {
            MessageBox.Show(owner, result.Error.Message, MultiWallResources.General_Sumo);
        }
    }

    private sealed partial class DisableCompletedContext
    {
        public AsyncResultEventArgs result;
        public WallpaperThumbnail owner;

        public void ReportError()
        {
            MessageBox.Show(owner, result.Error.Message, MultiWallResources.General_Sumo);
        }
    }

    #endregion
}

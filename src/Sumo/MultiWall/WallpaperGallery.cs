/*
 * A scrolling panel of thumbnails for the image files in one folder. LoadFolder clears the panel;
 * a background thread then lists and orders the files and queues one LoadThumbnail per file on
 * fifoManager. Each LoadThumbnail reads the wallpaper and its cached thumbnail off the UI thread
 * and adds the control through synchronizationScope. loadGeneration, guarded by locking
 * requestedPaths, rises on every LoadFolder and on disposal, so work from an older load is dropped
 * at each stage. Clicking a thumbnail unhighlights the others and raises pathSelected with its
 * path.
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

public sealed partial class WallpaperGallery : UserControl
{
    private System.ComponentModel.IContainer components;
    private FlowLayoutPanel flowLayoutPanel;
    /// <summary>
    /// The shown thumbnails, keyed by full path; changed only in synchronizationScope callbacks and
    /// UI handlers.
    /// </summary>
    private Dictionary<string, WallpaperThumbnail> thumbnails = new Dictionary<string, WallpaperThumbnail>();
    /// <summary>
    /// Files queued for the current load but not shown yet; also the lock object for loadGeneration
    /// and pendingPath.
    /// </summary>
    private HashSet<string> requestedPaths = new HashSet<string>();
    private EventHandler<DataEventArgs<string>> pathSelected;
    private ThreadStart loadThreadStart;
    private Thread loadThread;
    private SynchronizationScope synchronizationScope;
    private FifoManager fifoManager;
    public ThumbnailCache thumbnailCache = new ThumbnailCache(3600);
    public string currentPath;
    public string selectedPath;
    private string pendingPath;
    private Rectangle visibleBounds;
    /// <summary>
    /// Counts loads; a callback carrying a different number belongs to a superseded load.
    /// </summary>
    private int loadGeneration;

    public WallpaperGallery()
    {
        this.InitializeComponent();

        this.synchronizationScope = new SynchronizationScope();
        this.fifoManager = new FifoManager(StringResolver.Lookup(-13434516), 1);

        this.Disposed += this.OnDisposed;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    public void AddPathSelected(EventHandler<DataEventArgs<string>> handler)
    {
        this.pathSelected += handler;
    }

    /// <summary>
    /// The paths of the thumbnails shown, in their order.
    /// </summary>
    public List<string> GetPaths()
    {
        // Panel order is the order in which thumbnails finished loading, which follows the queue
        // order.
        return this.flowLayoutPanel.Controls.Cast<WallpaperThumbnail>().Select(t => t.GetWallpaper().Original).ToList();
    }

    /// <summary>
    /// Shows a thumbnail for each image file of the folder, loaded in the background in the order
    /// of the filter; a folder that does not exist shows none.
    /// </summary>
    public void LoadFolder(string path, SearchOption searchOption, WallpaperFilterType filter, Rectangle screenBounds)
    {
        // The queue is emptied first, so no waiting load for the old folder runs; a load already
        // running is stopped by the generation check.
        this.fifoManager.Clear();
        foreach (var thumbnail in this.thumbnails.Values)
        {
            thumbnail.Dispose();
        }

        this.thumbnails.Clear();
        this.flowLayoutPanel.Controls.Clear();
        this.currentPath = path;
        this.visibleBounds = screenBounds;
        int generation;
        lock (this.requestedPaths)
        {
            this.requestedPaths.Clear();
            this.pendingPath = path;
            // Changed under the lock, so a running LoadThumbnail sees either the old generation
            // and set or the new ones, never a mix.
            generation = ++this.loadGeneration;
        }

        // A missing folder leaves the cleared panel empty.
        if (!Sumo.Directory.Exists(path))
        {
            return;
        }

        this.loadThreadStart = () =>
        {
            var files = GetFiles(new DirectoryInfo(path), searchOption).Where(f => UrlHelper.IsImagePath(f.Name));
            // The New view shows the most recently modified file first. Every other view sorts by
            // full path ignoring case, so b.jpg comes before C.jpg.
            files = filter == WallpaperFilterType.New
                ? files.OrderByDescending(f => f.LastWriteTime)
                : files.OrderBy(f => f.FullName, StringComparer.OrdinalIgnoreCase);
            foreach (var file in files)
            {
                lock (this.requestedPaths)
                {
                    // Checked for each file, so a listing overtaken by a newer load stops queuing.
                    if (this.loadGeneration != generation)
                    {
                        return;
                    }

                    this.requestedPaths.Add(file.FullName);
                }

                this.fifoManager.Enqueue(() => this.LoadThumbnail(generation, file.FullName));
            }
        };
        this.loadThread = new Thread(this.loadThreadStart) { IsBackground = true };
        this.loadThread.Start();
    }

    /// <summary>
    /// The files of the folder, and with AllDirectories those of its subfolders; a folder that can't
    /// be read gives none, and the others are still read.
    /// </summary>
    private static List<FileInfo> GetFiles(DirectoryInfo folder, SearchOption searchOption)
    {
        FileInfo[] files;
        DirectoryInfo[] subfolders;
        try
        {
            files = folder.GetFiles();
            subfolders = searchOption == SearchOption.AllDirectories ? folder.GetDirectories() : new DirectoryInfo[0];
        }
        catch (Exception)
        {
            return new List<FileInfo>();
        }

        // Recurses depth-first: a folder's own files come before those of its subfolders, and an
        // unreadable subfolder adds nothing.
        return files.Concat(subfolders.SelectMany(f => GetFiles(f, searchOption))).ToList();
    }

    /// <summary>
    /// Reads one wallpaper and its thumbnail image, then shows it unless the gallery was loaded
    /// again meanwhile.
    /// </summary>
    private void LoadThumbnail(int generation, string file)
    {
        lock (this.requestedPaths)
        {
            // Dropping stale requests here avoids reading their files at all.
            if (this.loadGeneration != generation || !this.requestedPaths.Contains(file))
            {
                return;
            }
        }

        Wallpaper wallpaper = LabelText.GetFullImage(file);
        Image image = this.thumbnailCache.GetThumbnail(wallpaper);
        this.synchronizationScope.Begin(() =>
        {
            lock (this.requestedPaths)
            {
                // Remove fails for a file that is already shown or was cleared by a newer load, so
                // each file is added at most once.
                if (this.loadGeneration != generation || !this.requestedPaths.Remove(file))
                {
                    return;
                }
            }

            var thumbnail = new WallpaperThumbnail(wallpaper, this.visibleBounds);
            thumbnail.AddSelected(this.OnThumbnailSelected);
            thumbnail.AddDeleted(this.OnThumbnailDeleted);
            this.thumbnails[file] = thumbnail;
            this.flowLayoutPanel.Controls.Add(thumbnail);
            thumbnail.SetThumbnailImage(image);
            // The selected image stays highlighted across reloads.
            thumbnail.SetHighlighted(file == this.selectedPath);
        });
    }

    private void OnThumbnailSelected(object sender, EventArgs e)
    {
        var selected = (WallpaperThumbnail)sender;
        foreach (var thumbnail in this.thumbnails.Values.Where(t => t != selected))
        {
            thumbnail.SetHighlighted(false);
        }

        this.selectedPath = selected.GetWallpaper().Original;
        // Listeners receive the selected wallpaper's Original path.
        Event.OnEventHandler(this.pathSelected, this, this.selectedPath);
    }

    private void OnThumbnailDeleted(object sender, EventArgs e)
    {
        var thumbnail = (WallpaperThumbnail)sender;
        // Removal goes through synchronizationScope like every other panel change.
        this.synchronizationScope.Begin(() =>
        {
            this.thumbnails.Remove(thumbnail.GetWallpaper().Original);
            this.flowLayoutPanel.Controls.Remove(thumbnail);
            thumbnail.Dispose();
        });
    }

    private void OnDisposed(object sender, EventArgs e)
    {
        lock (this.requestedPaths)
        {
            this.pendingPath = null;
            // Raising the generation makes every queued or running load return without touching
            // the disposed control.
            this.loadGeneration++;
        }

        this.fifoManager.Clear();
    }

    private void InitializeComponent()
    {
        this.flowLayoutPanel = new FlowLayoutPanel();
        this.SuspendLayout();
        this.flowLayoutPanel.AutoScroll = true;
        this.flowLayoutPanel.Dock = DockStyle.Fill;
        this.flowLayoutPanel.Location = new Point(0, 0);
        this.flowLayoutPanel.Name = "flowLayoutPanel";
        this.flowLayoutPanel.Size = new Size(300, 400);
        this.flowLayoutPanel.TabIndex = 0;
        this.AutoScaleMode = AutoScaleMode.Inherit;
        this.BackColor = Color.Silver;
        this.Controls.Add(this.flowLayoutPanel);
        this.Name = "WallpaperGallery";
        this.Size = new Size(300, 400);
        this.ResumeLayout(false);
    }
}

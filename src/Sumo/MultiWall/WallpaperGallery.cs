namespace Sumo.MultiWall;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Sumo.Framework;

public sealed partial class WallpaperGallery : UserControl
{
    private System.ComponentModel.IContainer components;
    private FlowLayoutPanel flowLayoutPanel;
    private Dictionary<string, WallpaperThumbnail> thumbnails = new Dictionary<string, WallpaperThumbnail>();
    private HashSet<string> requestedPaths = new HashSet<string>();
    private EventHandler<DataEventArgs<string>> pathSelected;
    private ThreadStart loadThreadStart;
    private Thread loadThread;
    private SynchronizationScope synchronizationScope;
    private FifoManager fifoManager;
    /// <summary>
    /// Public so that MainForm can load this cache from disk in its own constructor.
    /// </summary>
    public ThumbnailCache thumbnailCache = new ThumbnailCache(3600);
    public string currentPath;
    public string selectedPath;
    private string pendingPath;
    private Rectangle visibleBounds;

    /// <summary>
    /// The scope and FIFO manager are created right after InitializeComponent. OnDisposed is hooked
    /// so cleanup runs when the control is disposed.
    /// </summary>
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
}

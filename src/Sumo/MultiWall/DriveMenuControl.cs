/*
 * A menu strip whose feed, collection and site entries each raise DirectorySelect with a fixed
 * looked-up string, and whose drives button lists the ready, labelled drives found at
 * construction. Picking a drive opens a folder browser at its root and raises DirectorySelect with
 * the chosen folder. The last drives entry raises FolderSelected instead and leaves the choice to
 * the listener. Both events are private, so listeners attach and detach only through the Add and
 * Remove methods.
 */
namespace Sumo.MultiWall;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Framework;
using Sumo.Framework.Dialogs;
using Sumo.ImageScraping;

public sealed class DriveMenuControl : UserControl
{
    /// <summary>
    /// Carries a folder path or fixed string to listeners; it is raised only through
    /// RaiseDirectorySelect.
    /// </summary>
    private event EventHandler<DataEventArgs<string>> DirectorySelect;
    /// <summary>
    /// Raised with no data by the drives menu's final entry.
    /// </summary>
    private event EventHandler FolderSelected;

    private System.ComponentModel.IContainer components;
    private MenuStrip menuStrip;
    private ToolStripDropDownButton collectionsDropDownButton;
    private ToolStripMenuItem collectionMenuItem1;
    private ToolStripMenuItem collectionMenuItem4;
    private ToolStripMenuItem collectionMenuItem2;
    private ToolStripMenuItem collectionMenuItem5;
    private ToolStripMenuItem collectionMenuItem6;
    private ToolStripMenuItem collectionMenuItem7;
    private ToolStripDropDownButton sitesDropDownButton;
    private ToolStripMenuItem siteMenuItem2;
    private ToolStripMenuItem siteMenuItem4;
    private ToolStripMenuItem siteMenuItem5;
    private ToolStripMenuItem siteMenuItem6;
    private ToolStripMenuItem siteMenuItem7;
    private ToolStripMenuItem siteMenuItem3;
    private ToolStripMenuItem siteMenuItem8;
    private ToolStripMenuItem siteMenuItem9;
    private ToolStripMenuItem siteMenuItem1;
    private ToolStripSeparator drivesSeparator;
    private ToolStripSeparator sitesSeparator;
    private ToolStripDropDownButton feedsDropDownButton;
    private ToolStripMenuItem feedMenuItem1;
    private ToolStripMenuItem feedMenuItem2;
    private ToolStripMenuItem feedMenuItem3;
    private ToolStripDropDownButton drivesDropDownButton;
    private ToolStripMenuItem collectionMenuItem3;
    private ToolStripSeparator collectionsSeparator;

    public DriveMenuControl()
    {
        this.InitializeComponent();

        // Starts empty, so a failed GetDrives below leaves a drives menu holding only the final
        // entry.
        var drives = new List<System.IO.DriveInfo>().ToArray();

        try
        {
            drives = System.IO.DriveInfo.GetDrives();
        }
        catch (Exception ex)
        {
        }

        foreach (var drive in drives)
        {
            // Drives that are not ready are skipped before their volume label is read.
            if (drive.IsReady)
            {
                string label = null, name = null;

                try
                {
                    label = drive.VolumeLabel;
                    name = drive.Name;
                }
                catch (Exception ex)
                {
                }

                // A drive whose label or name is empty, or whose properties threw, gets no entry.
                if (!string.IsNullOrEmpty(label) &&
                    !string.IsNullOrEmpty(name))
                {
                    // A drive labelled Data with the name D:\ becomes the entry Data (D:\).
                    var text = string.Format("{0} ({1})", label, name);
                    var item = this.drivesDropDownButton.DropDownItems.Add(text);

                    // OnDriveItemClick reads the DriveInfo back from Tag, so each drive entry must
                    // carry its drive here.
                    item.Tag = drive;
                    item.Click += this.OnDriveItemClick;
                }
            }
        }

        {
            // Added after the loop, so it always ends the drives list, below every drive entry.
            var item = this.drivesDropDownButton.DropDownItems.Add(StringResolver.Lookup(-13434611));
            item.Click += this.OnSelectOtherClick;
        }
    }

    public void AddDirectorySelectHandler(EventHandler<DataEventArgs<string>> handler)
    {
        this.DirectorySelect += handler;
    }

    public void RemoveDirectorySelectHandler(EventHandler<DataEventArgs<string>> handler)
    {
        this.DirectorySelect -= handler;
    }

    public void AddFolderSelectedHandler(EventHandler handler)
    {
        this.FolderSelected += handler;
    }

    public void RemoveFolderSelectedHandler(EventHandler handler)
    {
        this.FolderSelected -= handler;
    }

    /// <summary>
    /// The browser starts at the drive's root; an empty or null result raises nothing.
    /// </summary>
    private void OnDriveItemClick(object sender, EventArgs e)
    {
        var item = sender as ToolStripItem;
        var drive = item.Tag as System.IO.DriveInfo;
        var path = drive.RootDirectory.ToString();

        var selectedPath = FileSystemDialogs.BrowseFolder(path);

        if (!string.IsNullOrEmpty(selectedPath))
        {
            this.RaiseDirectorySelect(selectedPath);
        }
    }

    /// <summary>
    /// Only notifies; choosing the folder is left to the FolderSelected listener.
    /// </summary>
    private void OnSelectOtherClick(object sender, EventArgs e)
    {
        Event.OnEventHandler(this.FolderSelected, this);
    }

    private void RaiseDirectorySelect(string path)
    {
        Event.OnEventHandler(this.DirectorySelect, this, path);
    }

    /// <summary>
    /// Each menu handler from here on raises DirectorySelect with its own fixed looked-up string,
    /// not with a path the user picked.
    /// </summary>
    private void OnCollectionMenuItem1Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434398));
    }

    private void OnCollectionMenuItem3Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434427));
    }

    private void OnCollectionMenuItem4Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434440));
    }

    private void OnCollectionMenuItem2Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434765));
    }

    private void OnCollectionMenuItem5Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434835));
    }

    private void OnCollectionMenuItem6Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434849));
    }

    private void OnCollectionMenuItem7Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434676));
    }

    private void OnSiteMenuItem1Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434689));
    }

    private void OnSiteMenuItem2Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434070));
    }

    private void OnSiteMenuItem3Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13433903));
    }

    private void OnSiteMenuItem4Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434298));
    }

    private void OnSiteMenuItem5Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434127));
    }

    private void OnSiteMenuItem6Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13434211));
    }

    private void OnSiteMenuItem7Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13431538));
    }

    private void OnSiteMenuItem8Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13431362));
    }

    private void OnSiteMenuItem9Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13431768));
    }

    private void OnFeedMenuItem1Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13431590));
    }

    private void OnFeedMenuItem2Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13429255));
    }

    private void OnFeedMenuItem3Click(object sender, EventArgs e)
    {
        this.RaiseDirectorySelect(StringResolver.Lookup(-13429502));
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
    /// Builds the four drop-down buttons in the order feeds, collections, sites, drives, with
    /// drives pushed to the right edge. Each fixed item's Click is wired here to its handler above;
    /// the drive entries are added by the constructor afterwards.
    /// </summary>
    private void InitializeComponent()
    {
        this.menuStrip = new MenuStrip();
        this.feedsDropDownButton = new ToolStripDropDownButton();
        this.feedMenuItem1 = new ToolStripMenuItem();
        this.feedMenuItem2 = new ToolStripMenuItem();
        this.feedMenuItem3 = new ToolStripMenuItem();
        this.collectionsDropDownButton = new ToolStripDropDownButton();
        this.collectionMenuItem1 = new ToolStripMenuItem();
        this.collectionsSeparator = new ToolStripSeparator();
        this.collectionMenuItem2 = new ToolStripMenuItem();
        this.collectionMenuItem3 = new ToolStripMenuItem();
        this.collectionMenuItem4 = new ToolStripMenuItem();
        this.collectionMenuItem5 = new ToolStripMenuItem();
        this.collectionMenuItem6 = new ToolStripMenuItem();
        this.collectionMenuItem7 = new ToolStripMenuItem();
        this.sitesDropDownButton = new ToolStripDropDownButton();
        this.siteMenuItem1 = new ToolStripMenuItem();
        this.siteMenuItem2 = new ToolStripMenuItem();
        this.siteMenuItem3 = new ToolStripMenuItem();
        this.sitesSeparator = new ToolStripSeparator();
        this.siteMenuItem4 = new ToolStripMenuItem();
        this.siteMenuItem5 = new ToolStripMenuItem();
        this.siteMenuItem6 = new ToolStripMenuItem();
        this.siteMenuItem7 = new ToolStripMenuItem();
        this.siteMenuItem8 = new ToolStripMenuItem();
        this.siteMenuItem9 = new ToolStripMenuItem();
        this.drivesDropDownButton = new ToolStripDropDownButton();
        this.drivesSeparator = new ToolStripSeparator();
        this.menuStrip.SuspendLayout();
        this.SuspendLayout();

        this.menuStrip.Items.AddRange(new ToolStripItem[]
        {
            this.feedsDropDownButton,
            this.collectionsDropDownButton,
            this.sitesDropDownButton,
            this.drivesDropDownButton
        });
        this.menuStrip.Location = new Point(0, 0);
        this.menuStrip.Name = StringResolver.Lookup(-13433386);
        this.menuStrip.Size = new Size(651, 43);
        this.menuStrip.TabIndex = 12;
        this.menuStrip.Text = StringResolver.Lookup(-13433386);

        this.feedsDropDownButton.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.feedMenuItem1,
            this.feedMenuItem2,
            this.feedMenuItem3
        });
        this.feedsDropDownButton.Image = IconResources.GetFeedsImage();
        this.feedsDropDownButton.ImageScaling = ToolStripItemImageScaling.None;
        this.feedsDropDownButton.Name = StringResolver.Lookup(-13431660);
        this.feedsDropDownButton.Size = new Size(118, 36);
        this.feedsDropDownButton.Text = StringResolver.Lookup(-13428831);

        this.feedMenuItem1.Name = StringResolver.Lookup(-13430921);
        this.feedMenuItem1.Size = new Size(134, 24);
        this.feedMenuItem1.Text = StringResolver.Lookup(-13430964);
        this.feedMenuItem1.Click += this.OnFeedMenuItem1Click;

        this.feedMenuItem2.Name = StringResolver.Lookup(-13430951);
        this.feedMenuItem2.Size = new Size(134, 24);
        this.feedMenuItem2.Text = StringResolver.Lookup(-13430989);
        this.feedMenuItem2.Click += this.OnFeedMenuItem2Click;

        this.feedMenuItem3.Name = StringResolver.Lookup(-13430983);
        this.feedMenuItem3.Size = new Size(134, 24);
        this.feedMenuItem3.Text = StringResolver.Lookup(-13431021);
        this.feedMenuItem3.Click += this.OnFeedMenuItem3Click;

        this.collectionsDropDownButton.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.collectionMenuItem1,
            this.collectionsSeparator,
            this.collectionMenuItem2,
            this.collectionMenuItem3,
            this.collectionMenuItem4,
            this.collectionMenuItem5,
            this.collectionMenuItem6,
            this.collectionMenuItem7
        });
        this.collectionsDropDownButton.Image = IconResources.GetCollectionsImage();
        this.collectionsDropDownButton.ImageScaling = ToolStripItemImageScaling.None;
        this.collectionsDropDownButton.Name = StringResolver.Lookup(-13431015);
        this.collectionsDropDownButton.Size = new Size(98, 36);
        this.collectionsDropDownButton.Text = StringResolver.Lookup(-13430807);

        this.collectionMenuItem1.Name = StringResolver.Lookup(-13430790);
        this.collectionMenuItem1.Size = new Size(189, 24);
        this.collectionMenuItem1.Text = StringResolver.Lookup(-13430834);
        this.collectionMenuItem1.Click += this.OnCollectionMenuItem1Click;

        this.collectionsSeparator.Name = StringResolver.Lookup(-13428217);
        this.collectionsSeparator.Size = new Size(186, 6);

        this.collectionMenuItem2.Name = StringResolver.Lookup(-13430827);
        this.collectionMenuItem2.Size = new Size(189, 24);
        this.collectionMenuItem2.Text = StringResolver.Lookup(-13430861);
        this.collectionMenuItem2.Click += this.OnCollectionMenuItem2Click;

        this.collectionMenuItem3.Name = StringResolver.Lookup(-13430907);
        this.collectionMenuItem3.Size = new Size(189, 24);
        this.collectionMenuItem3.Text = StringResolver.Lookup(-13431198);
        this.collectionMenuItem3.Click += this.OnCollectionMenuItem3Click;

        this.collectionMenuItem4.Name = StringResolver.Lookup(-13431183);
        this.collectionMenuItem4.Size = new Size(189, 24);
        this.collectionMenuItem4.Text = StringResolver.Lookup(-13431214);
        this.collectionMenuItem4.Click += this.OnCollectionMenuItem4Click;

        this.collectionMenuItem5.Name = StringResolver.Lookup(-13431259);
        this.collectionMenuItem5.Size = new Size(189, 24);
        this.collectionMenuItem5.Text = StringResolver.Lookup(-13431239);
        this.collectionMenuItem5.Click += this.OnCollectionMenuItem5Click;

        this.collectionMenuItem6.Name = StringResolver.Lookup(-13431285);
        this.collectionMenuItem6.Size = new Size(189, 24);
        this.collectionMenuItem6.Text = StringResolver.Lookup(-13431070);
        this.collectionMenuItem6.Click += this.OnCollectionMenuItem6Click;

        this.collectionMenuItem7.Name = StringResolver.Lookup(-13431053);
        this.collectionMenuItem7.Size = new Size(189, 24);
        this.collectionMenuItem7.Text = StringResolver.Lookup(-13431100);
        this.collectionMenuItem7.Click += this.OnCollectionMenuItem7Click;

        this.sitesDropDownButton.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.siteMenuItem1,
            this.siteMenuItem2,
            this.siteMenuItem3,
            this.sitesSeparator,
            this.siteMenuItem4,
            this.siteMenuItem5,
            this.siteMenuItem6,
            this.siteMenuItem7,
            this.siteMenuItem8,
            this.siteMenuItem9
        });
        this.sitesDropDownButton.Image = IconResources.GetSitesImage();
        this.sitesDropDownButton.ImageScaling = ToolStripItemImageScaling.None;
        this.sitesDropDownButton.Name = StringResolver.Lookup(-13431081);
        this.sitesDropDownButton.Size = new Size(117, 36);
        this.sitesDropDownButton.Text = StringResolver.Lookup(-13431126);

        this.siteMenuItem1.Name = StringResolver.Lookup(-13431110);
        this.siteMenuItem1.Size = new Size(251, 24);
        this.siteMenuItem1.Text = StringResolver.Lookup(-13431156);
        this.siteMenuItem1.Click += this.OnSiteMenuItem1Click;

        this.siteMenuItem2.Name = StringResolver.Lookup(-13431142);
        this.siteMenuItem2.Size = new Size(251, 24);
        this.siteMenuItem2.Text = StringResolver.Lookup(-13431021);
        this.siteMenuItem2.Click += this.OnSiteMenuItem2Click;

        this.siteMenuItem3.Name = StringResolver.Lookup(-13432468);
        this.siteMenuItem3.Size = new Size(251, 24);
        this.siteMenuItem3.Text = StringResolver.Lookup(-13432504);
        this.siteMenuItem3.Click += this.OnSiteMenuItem3Click;

        this.sitesSeparator.Name = StringResolver.Lookup(-13432488);
        this.sitesSeparator.Size = new Size(248, 6);

        this.siteMenuItem4.Name = StringResolver.Lookup(-13432527);
        this.siteMenuItem4.Size = new Size(251, 24);
        this.siteMenuItem4.Text = StringResolver.Lookup(-13432561);
        this.siteMenuItem4.Click += this.OnSiteMenuItem4Click;

        this.siteMenuItem5.Name = StringResolver.Lookup(-13432344);
        this.siteMenuItem5.Size = new Size(251, 24);
        this.siteMenuItem5.Text = StringResolver.Lookup(-13432382);
        this.siteMenuItem5.Click += this.OnSiteMenuItem5Click;

        this.siteMenuItem6.Name = StringResolver.Lookup(-13432376);
        this.siteMenuItem6.Size = new Size(251, 24);
        this.siteMenuItem6.Text = StringResolver.Lookup(-13432416);
        this.siteMenuItem6.Click += this.OnSiteMenuItem6Click;

        this.siteMenuItem7.Name = StringResolver.Lookup(-13432404);
        this.siteMenuItem7.Size = new Size(251, 24);
        this.siteMenuItem7.Text = StringResolver.Lookup(-13432437);
        this.siteMenuItem7.Click += this.OnSiteMenuItem7Click;

        this.siteMenuItem8.Name = StringResolver.Lookup(-13432730);
        this.siteMenuItem8.Size = new Size(251, 24);
        this.siteMenuItem8.Text = StringResolver.Lookup(-13432705);
        this.siteMenuItem8.Click += this.OnSiteMenuItem8Click;

        this.siteMenuItem9.Name = StringResolver.Lookup(-13432740);
        this.siteMenuItem9.Size = new Size(251, 24);
        this.siteMenuItem9.Text = StringResolver.Lookup(-13432779);
        this.siteMenuItem9.Click += this.OnSiteMenuItem9Click;

        this.drivesDropDownButton.Alignment = ToolStripItemAlignment.Right;
        this.drivesDropDownButton.Image = IconResources.GetDrivesImage();
        this.drivesDropDownButton.ImageScaling = ToolStripItemImageScaling.None;
        this.drivesDropDownButton.Name = StringResolver.Lookup(-13432815);
        this.drivesDropDownButton.Size = new Size(131, 36);
        this.drivesDropDownButton.Text = StringResolver.Lookup(-13432603);

        this.drivesSeparator.Name = StringResolver.Lookup(-13432584);
        this.drivesSeparator.Size = new Size(186, 6);

        this.AutoScaleMode = AutoScaleMode.Inherit;
        this.AutoSize = true;
        this.Controls.Add(this.menuStrip);
        this.Name = StringResolver.Lookup(-13432623);
        this.Size = new Size(651, 130);
        this.menuStrip.ResumeLayout(false);
        this.menuStrip.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}

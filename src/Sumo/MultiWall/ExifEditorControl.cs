/*
 * Edits an image's description and artist EXIF text, and the source address kept in its
 * Zone.Identifier stream. The constructor reads all three into text boxes, and the first Load
 * snapshots them as the originals; Save stays disabled until a box differs from its snapshot.
 * Saving runs on a background thread: WriteExif rebuilds the JPEG with a new segment from
 * ExifSegment, the zone stream is rewritten, and the snapshots move to the saved values. Progress,
 * status and the Save button are changed from that thread only through synchronizationScope.
 */
namespace Sumo.MultiWall;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Sumo.Framework;
using Sumo.Framework.Dialogs;

public sealed partial class ExifEditorControl : UserControl
{
    private System.ComponentModel.IContainer components;
    private Panel mainPanel;
    private TextBox descriptionTextBox;
    private Label descriptionLabel;
    private TextBox sourceTextBox;
    private Label sourceLabel;
    private Label headerLabel;
    private Button saveButton;
    private ProgressBar progressBar;
    private Label statusLabel;
    private Label infoLabel;
    private LinkLabel sourceLink;
    private Panel previewPanel;
    private PictureBox previewPictureBox;
    private TextBox artistTextBox;
    private Label artistLabel;
    /// <summary>
    /// Carries every control change made by the save thread and by the processor event handlers.
    /// </summary>
    private SynchronizationScope synchronizationScope;
    private ThreadStart saveThreadStart;
    /// <summary>
    /// UpdateSaveButton checks this thread, so a second save can't start while this one is alive.
    /// </summary>
    private Thread saveThread;
    private Processor processor = new Processor();
    /// <summary>
    /// Stays true until the first Load. While it is true Save stays disabled, because the originals
    /// are not set yet.
    /// </summary>
    private bool isFirstLoad = true;
    private string filePath;
    /// <summary>
    /// The values last read or saved; the save thread updates them only after both writes succeed.
    /// </summary>
    private string originalDescription;
    private string originalSource;
    private string originalArtist;
    /// <summary>
    /// Holds the exception of the latest failed save; a later success does not clear it.
    /// </summary>
    private System.Exception lastError;

    public ExifEditorControl(
        string fullPath)
    {
        this.InitializeComponent();

        this.synchronizationScope = new SynchronizationScope();

        this.descriptionTextBox.TextChanged += this.OnDescriptionTextChanged;
        this.sourceTextBox.TextChanged += this.OnSourceTextChanged;
        this.artistTextBox.TextChanged += this.OnArtistTextChanged;
        this.saveButton.Click += this.OnSaveClick;

        this.processor.ProgressChanged += this.OnProcessorProgressChanged;
        this.processor.StatusChanged += this.OnProcessorStatusChanged;

        this.Load += this.OnControlLoad;

        // Sets filePath first, because GetFilePath below reads it to load the preview.
        this.SetFilePath(fullPath);

        try
        {
            // Setting Text already runs OnSourceTextChanged, while isFirstLoad keeps Save
            // disabled. Any failure to read leaves the box empty.
            this.sourceTextBox.Text = this.GetSourceUrl(fullPath).Trim();
        }
        catch
        {
        }

        this.UpdateSaveButton();

        this.statusLabel.Visible = false;
        this.progressBar.Visible = false;

        this.sourceLink.Click += this.OnSourceLinkClick;

        this.UpdateLinks();

        try
        {
            // The loaded image stays in the picture box and is disposed with the control. Both
            // EXIF texts are read from it, so if loading fails the description and artist stay
            // empty.
            this.previewPictureBox.Image = ImageHelper.FromAnyPath(this.GetFilePath());
            this.descriptionTextBox.Text = ImageHelper.ReadEXIFDataAsString(this.previewPictureBox.Image, ImageHelper.Tag.ImageDescription).Trim();
            this.artistTextBox.Text = ImageHelper.ReadEXIFDataAsString(this.previewPictureBox.Image, ImageHelper.Tag.Artist).Trim();
        }
        catch
        {
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }

        // The control owns the preview image loaded in the constructor, so it frees that image
        // here.
        if (disposing && (this.previewPictureBox.Image != null))
        {
            this.previewPictureBox.Image.Dispose();
        }

        base.Dispose(disposing);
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

    /// <summary>
    /// The file's source address, kept beside it the way a download's zone identifier keeps it.
    /// </summary>
    public string GetSourceUrl(string fullPath)
    {
        // Appending :Zone.Identifier names the NTFS alternate data stream of that name on the same
        // file.
        string zone = fullPath + ":Zone.Identifier";
        if (!System.IO.File.Exists(zone))
        {
            return string.Empty;
        }

        // Only the first line starting with HostUrl= counts, and a stream with no such line gives
        // an empty string. For the line HostUrl=abc the result is abc.
        var line = System.IO.File.ReadAllLines(zone).FirstOrDefault(l => l.StartsWith("HostUrl="));
        return line == null ? string.Empty : line.Substring("HostUrl=".Length);
    }

    public string GetFilePath()
    {
        return this.filePath;
    }

    public void SetFilePath(string value)
    {
        // The info label always shows the full path being edited.
        this.filePath = value;
        this.infoLabel.Text = value;
    }

    private void OnDescriptionTextChanged(object sender, EventArgs e)
    {
        this.UpdateSaveButton();
    }

    private void OnSourceTextChanged(object sender, EventArgs e)
    {
        this.UpdateSaveButton();
        // The link follows the source box on every change.
        this.UpdateLinks();
    }

    private void OnArtistTextChanged(object sender, EventArgs e)
    {
        this.UpdateSaveButton();
    }

    /// <summary>
    /// The values shown once the control is loaded are the ones read from the file.
    /// </summary>
    private void OnControlLoad(object sender, EventArgs e)
    {
        // Only the first Load takes the snapshot; any later Load returns here.
        if (!this.isFirstLoad)
        {
            return;
        }

        this.isFirstLoad = false;
        this.originalDescription = this.descriptionTextBox.Text;
        this.originalSource = this.sourceTextBox.Text;
        this.originalArtist = this.artistTextBox.Text;
        this.UpdateSaveButton();
    }

    /// <summary>
    /// Save is enabled only while a box differs from what was read or last saved.
    /// </summary>
    private void UpdateSaveButton()
    {
        // Save is enabled only when the control has loaded, no save thread is alive, and at least
        // one box has changed. Typing a box back to its original value disables Save again.
        this.saveButton.Enabled = !this.isFirstLoad && (this.saveThread == null || !this.saveThread.IsAlive)
            && (this.descriptionTextBox.Text != this.originalDescription
                || this.sourceTextBox.Text != this.originalSource
                || this.artistTextBox.Text != this.originalArtist);
    }

    private void UpdateLinks()
    {
        this.sourceLink.Text = this.sourceTextBox.Text;
        // The link shows whatever the box holds but is visible only for a web address.
        this.sourceLink.Visible = UrlHelper.IsWebAddress(this.sourceTextBox.Text);
    }

    private void OnSourceLinkClick(object sender, EventArgs e)
    {
        // The box is checked again at click time, so the shell is only handed a web address.
        if (UrlHelper.IsWebAddress(this.sourceTextBox.Text))
        {
            System.Diagnostics.Process.Start(this.sourceTextBox.Text);
        }
    }

    /// <summary>
    /// Writes the description and artist into the file's EXIF and the source beside it, in the
    /// background.
    /// </summary>
    private void OnSaveClick(object sender, EventArgs e)
    {
        // The box values are read here on the UI thread; the thread below works only on these
        // copies.
        string description = this.descriptionTextBox.Text, source = this.sourceTextBox.Text, artist = this.artistTextBox.Text;
        this.statusLabel.Visible = true;
        this.progressBar.Visible = true;
        this.saveThreadStart = () =>
        {
            try
            {
                // Progress goes to 0 at the start, 50 after the EXIF write and 100 after the zone
                // write.
                this.processor.RaiseProgress(0);
                this.processor.RaiseStatus("Saving {0}", Path.GetFileName(this.filePath));
                // Only these two tags are written; WriteExif drops all of the file's other EXIF
                // entries.
                WriteExif(this.filePath, new Dictionary<int, string> { { (int)ImageHelper.Tag.ImageDescription, description }, { (int)ImageHelper.Tag.Artist, artist } });
                this.processor.RaiseProgress(50);
                // Replaces the whole stream with a [ZoneTransfer] section whose HostUrl line
                // GetSourceUrl reads back. An empty source still writes a HostUrl= line, which
                // reads back as empty.
                System.IO.File.WriteAllText(this.filePath + ":Zone.Identifier", "[ZoneTransfer]\r\nZoneId=3\r\nHostUrl=" + source + "\r\n");
                // Reached only when both writes succeeded, so after a failure Save stays enabled
                // for the same values.
                this.originalDescription = description;
                this.originalSource = source;
                this.originalArtist = artist;
                this.processor.RaiseProgress(100);
                this.processor.RaiseStatus("Saved");
            }
            catch (Exception ex)
            {
                // A failure in either write shows in the status label. When only the zone write
                // fails, the EXIF change may already be on disk.
                this.lastError = ex;
                this.processor.RaiseStatus("Save failed: {0}", ex.Message);
            }

            // Asks for the Save state to be recomputed whether the save worked or failed.
            this.synchronizationScope.Begin(this.UpdateSaveButton);
        };
        // Because the thread is a background thread, it does not keep the process alive if the
        // window closes during a save.
        this.saveThread = new Thread(this.saveThreadStart) { IsBackground = true };
        this.saveThread.Start();
        // The thread is alive now, so this call disables Save until the thread's own update at its
        // end.
        this.UpdateSaveButton();
    }

    private void OnProcessorProgressChanged(object sender, DataEventArgs<int> e)
    {
        this.synchronizationScope.Begin(() => this.progressBar.Value = e.Data);
    }

    private void OnProcessorStatusChanged(object sender, StatusEventArgs e)
    {
        this.synchronizationScope.Begin(() => this.statusLabel.Text = e.Status);
    }

    /// <summary>
    /// Replaces a JPEG file's EXIF block by one holding the given text tags (the file's other
    /// EXIF data is not kept).
    /// </summary>
    private static void WriteExif(string path, Dictionary<int, string> tags)
    {
        byte[] jpeg = System.IO.File.ReadAllBytes(path);
        // The file must start with the JPEG start-of-image marker FF D8 and be at least four bytes
        // long; otherwise nothing is written.
        if (jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
        {
            throw new NotSupportedException("EXIF can be written into JPEG files only.");
        }

        var kept = new List<byte>();
        int position = 2;
        // Walks the marker segments after FF D8 until the start-of-scan marker FF DA or a byte
        // that does not start a marker. Everything from that point on is copied unchanged.
        while (position + 4 <= jpeg.Length && jpeg[position] == 0xFF && jpeg[position + 1] != 0xDA)
        {
            // The big-endian length counts its own two bytes but not the marker, so a segment
            // spans length + 2 bytes. For example, an APP0 segment with length 16 occupies 18
            // bytes and moves position from 2 to 20.
            int length = (jpeg[position + 2] << 8) | jpeg[position + 3];
            // An APP1 segment counts as EXIF when its payload begins with Exif; other APP1
            // segments are kept.
            bool exif = jpeg[position + 1] == 0xE1 && Encoding.ASCII.GetString(jpeg, position + 4, Math.Min(4, length - 2)) == "Exif";
            if (!exif)
            {
                // Segments that are not EXIF keep their order and bytes, and every old EXIF
                // segment is dropped.
                kept.AddRange(jpeg.Skip(position).Take(length + 2));
            }

            position += length + 2;
        }

        var result = new List<byte> { 0xFF, 0xD8 };
        result.AddRange(kept);
        // The new EXIF segment follows the kept header segments. Tags with empty text are left
        // out, so clearing a box removes that tag, and two empty boxes give a segment with no
        // entries.
        result.AddRange(ExifSegment(tags.Where(t => t.Value.Length > 0).ToList()));
        // Everything from start-of-scan to the end, including the image data, is copied as it was.
        result.AddRange(jpeg.Skip(position));
        // Overwrites the file in place.
        System.IO.File.WriteAllBytes(path, result.ToArray());
    }

    /// <summary>
    /// An APP1 segment with a little-endian TIFF header and one IFD of ASCII entries.
    /// </summary>
    private static byte[] ExifSegment(List<KeyValuePair<int, string>> tags)
    {
        var entries = new List<byte>();
        var data = new List<byte>();
        // Value data starts after the 8-byte TIFF header, the 2-byte entry count, 12 bytes per
        // entry and the 4-byte next-IFD offset. With two tags that is 8 + 2 + 24 + 4 = 38. Offsets
        // count from the TIFF header, not from Exif\0\0.
        int dataStart = 8 + 2 + (tags.Count * 12) + 4;
        foreach (var tag in tags)
        {
            // Each value is UTF-8 text with a terminating zero, and the entry's count is its byte
            // length; the word sky gives 4 bytes.
            byte[] value = Encoding.UTF8.GetBytes(tag.Value + "\0");
            entries.AddRange(BitConverter.GetBytes((ushort)tag.Key));
            // Type 2 is the TIFF ASCII type.
            entries.AddRange(BitConverter.GetBytes((ushort)2));
            entries.AddRange(BitConverter.GetBytes(value.Length));
            // Values of four bytes or fewer sit zero-padded in the entry's value field, so sky
            // fits there. Longer values, such as sunset at 7 bytes, go to the data area, and the
            // field holds their offset instead.
            if (value.Length <= 4)
            {
                entries.AddRange(value.Concat(new byte[4 - value.Length]));
            }
            else
            {
                entries.AddRange(BitConverter.GetBytes(dataStart + data.Count));
                data.AddRange(value);
            }
        }

        // Exif followed by two zero bytes, then the TIFF header: II for little-endian, the number
        // 42, and a first IFD offset of 8, right after the header.
        var segment = new List<byte>(Encoding.ASCII.GetBytes("Exif\0\0")) { 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0 };
        segment.AddRange(BitConverter.GetBytes((ushort)tags.Count));
        segment.AddRange(entries);
        // A next-IFD offset of zero marks this as the only IFD.
        segment.AddRange(new byte[4]);
        segment.AddRange(data);
        // The segment length counts its own two length bytes but not the FF E1 marker, and it is
        // written high byte first.
        int size = segment.Count + 2;
        return new byte[] { 0xFF, 0xE1, (byte)(size >> 8), (byte)size }.Concat(segment).ToArray();
    }

    private void InitializeComponent()
    {
        this.mainPanel = new Panel();
        this.headerLabel = new Label();
        this.infoLabel = new Label();
        this.previewPanel = new Panel();
        this.previewPictureBox = new PictureBox();
        this.descriptionLabel = new Label();
        this.descriptionTextBox = new TextBox();
        this.artistLabel = new Label();
        this.artistTextBox = new TextBox();
        this.sourceLabel = new Label();
        this.sourceTextBox = new TextBox();
        this.sourceLink = new LinkLabel();
        this.saveButton = new Button();
        this.progressBar = new ProgressBar();
        this.statusLabel = new Label();
        ((System.ComponentModel.ISupportInitialize)this.previewPictureBox).BeginInit();
        this.SuspendLayout();
        this.headerLabel.Location = new Point(10, 10);
        this.headerLabel.Name = "headerLabel";
        this.headerLabel.Size = new Size(440, 20);
        this.headerLabel.Text = "EXIF";
        this.infoLabel.Location = new Point(10, 30);
        this.infoLabel.Name = "infoLabel";
        this.infoLabel.Size = new Size(440, 20);
        this.previewPictureBox.Dock = DockStyle.Fill;
        this.previewPictureBox.Name = "previewPictureBox";
        this.previewPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        this.previewPanel.Controls.Add(this.previewPictureBox);
        this.previewPanel.Location = new Point(10, 55);
        this.previewPanel.Name = "previewPanel";
        this.previewPanel.Size = new Size(440, 160);
        this.descriptionLabel.Location = new Point(10, 225);
        this.descriptionLabel.Name = "descriptionLabel";
        this.descriptionLabel.Size = new Size(90, 20);
        this.descriptionLabel.Text = "Description";
        this.descriptionTextBox.Location = new Point(100, 222);
        this.descriptionTextBox.Name = "descriptionTextBox";
        this.descriptionTextBox.Size = new Size(350, 22);
        this.artistLabel.Location = new Point(10, 255);
        this.artistLabel.Name = "artistLabel";
        this.artistLabel.Size = new Size(90, 20);
        this.artistLabel.Text = "Artist";
        this.artistTextBox.Location = new Point(100, 252);
        this.artistTextBox.Name = "artistTextBox";
        this.artistTextBox.Size = new Size(350, 22);
        this.sourceLabel.Location = new Point(10, 285);
        this.sourceLabel.Name = "sourceLabel";
        this.sourceLabel.Size = new Size(90, 20);
        this.sourceLabel.Text = "Source";
        this.sourceTextBox.Location = new Point(100, 282);
        this.sourceTextBox.Name = "sourceTextBox";
        this.sourceTextBox.Size = new Size(350, 22);
        this.sourceLink.Location = new Point(100, 310);
        this.sourceLink.Name = "sourceLink";
        this.sourceLink.Size = new Size(350, 20);
        this.saveButton.Location = new Point(370, 340);
        this.saveButton.Name = "saveButton";
        this.saveButton.Size = new Size(80, 28);
        this.saveButton.Text = "Save";
        this.progressBar.Location = new Point(10, 345);
        this.progressBar.Name = "progressBar";
        this.progressBar.Size = new Size(150, 18);
        this.statusLabel.Location = new Point(170, 345);
        this.statusLabel.Name = "statusLabel";
        this.statusLabel.Size = new Size(190, 20);
        this.mainPanel.Controls.AddRange(new Control[]
        {
            this.headerLabel, this.infoLabel, this.previewPanel, this.descriptionLabel, this.descriptionTextBox,
            this.artistLabel, this.artistTextBox, this.sourceLabel, this.sourceTextBox, this.sourceLink,
            this.saveButton, this.progressBar, this.statusLabel
        });
        this.mainPanel.Dock = DockStyle.Fill;
        this.mainPanel.Name = "mainPanel";
        this.Controls.Add(this.mainPanel);
        this.Name = "ExifEditorControl";
        this.Size = new Size(460, 380);
        ((System.ComponentModel.ISupportInitialize)this.previewPictureBox).EndInit();
        this.ResumeLayout(false);
    }
}

namespace Sumo.MultiWall;

using System.Threading;
using System.Windows.Forms;
using Sumo.Framework;
using Sumo.Framework.Dialogs;
using Sumo.Imgur;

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
    private SynchronizationScope synchronizationScope;
    private ThreadStart saveThreadStart;
    private Thread saveThread;
    private Processor processor = new Processor();
    private bool isFirstLoad = true;
    private string filePath;
    private string originalDescription;
    private string originalSource;
    private string originalArtist;
    private System.Exception lastError;

    /// <summary>
    /// Loads the file's source link, EXIF description and artist. Any read failure is swallowed and
    /// leaves that box at its designer text.
    /// </summary>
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

        // Set first, because GetFilePath below reads it back for the preview.
        this.SetFilePath(fullPath);

        try
        {
            // Assigned after the TextChanged handlers are attached, so OnSourceTextChanged runs
            // for this value too.
            this.sourceTextBox.Text = this.GetSourceUrl(fullPath).Trim();
        }
        catch
        {
        }

        this.UpdateSaveButton();

        // Status and progress stay hidden at startup, since no save has been started yet.
        this.statusLabel.Visible = false;
        this.progressBar.Visible = false;

        this.sourceLink.Click += this.OnSourceLinkClick;

        this.UpdateLinks();

        // One try covers all three reads. If the image fails to load, or the description read
        // throws, the later reads are skipped.
        try
        {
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
}

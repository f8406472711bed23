namespace Sumo.MultiWall;

using System.Windows.Forms;

public sealed partial class BannerControl : UserControl
{
    private System.ComponentModel.IContainer components;
    private Label captionLabel;
    private PictureBox iconPictureBox;

    public BannerControl()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Disposes designer components only on an explicit Dispose call, never from the finalizer
    /// path.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }
}

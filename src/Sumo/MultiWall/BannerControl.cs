/*
 * A 300-by-40 strip with a 40-pixel icon docked left and a caption filling the rest, vertically
 * centered; it only builds these two child controls.
 */
namespace Sumo.MultiWall;

using System.Drawing;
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

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.captionLabel = new Label();
        this.iconPictureBox = new PictureBox();
        ((System.ComponentModel.ISupportInitialize)this.iconPictureBox).BeginInit();
        this.SuspendLayout();
        this.captionLabel.Dock = DockStyle.Fill;
        this.captionLabel.Font = new Font("Trebuchet MS", 12F);
        this.captionLabel.Name = "captionLabel";
        this.captionLabel.TextAlign = ContentAlignment.MiddleLeft;
        this.iconPictureBox.Dock = DockStyle.Left;
        this.iconPictureBox.Name = "iconPictureBox";
        this.iconPictureBox.Size = new Size(40, 40);
        this.iconPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
        this.Controls.Add(this.captionLabel);
        this.Controls.Add(this.iconPictureBox);
        this.Name = "BannerControl";
        this.Size = new Size(300, 40);
        ((System.ComponentModel.ISupportInitialize)this.iconPictureBox).EndInit();
        this.ResumeLayout(false);
    }
}

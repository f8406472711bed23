// Stand-in for the maker's Windows Forms controls (namespace Sumo.Framework): plain controls with
// the members the program calls.
namespace Sumo.Framework;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

/// <summary>A tool strip that can leave out its border and use the plain system look.</summary>
public class FancyToolStrip : ToolStrip
{
    private bool overrideRenderer;

    public bool DrawBorder { get; set; } = true;

    public bool OverrideRenderer
    {
        get
        {
            return this.overrideRenderer;
        }

        set
        {
            this.overrideRenderer = value;
            this.RenderMode = value ? ToolStripRenderMode.System : ToolStripRenderMode.ManagerRenderMode;
        }
    }

    /// <summary>A transparent strip shows its parent's colour behind its items.</summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
        if (this.BackColor.A == 255 || this.Parent == null)
        {
            base.OnPaintBackground(e);
            return;
        }

        using (var brush = new SolidBrush(this.Parent.BackColor))
        {
            e.Graphics.FillRectangle(brush, this.ClientRectangle);
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (!this.DrawBorder)
        {
            using (var pen = new Pen(this.BackColor))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }
    }
}

/// <summary>A text box with an icon before it; Return raises ReturnPressed.</summary>
public class FancyIconTextbox : UserControl
{
    private readonly PictureBox icon = new PictureBox { Dock = DockStyle.Left, Width = 24, SizeMode = PictureBoxSizeMode.CenterImage };
    private readonly TextBox box = new TextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };

    public FancyIconTextbox()
    {
        this.Controls.Add(this.box);
        this.Controls.Add(this.icon);
        this.box.TextChanged += (s, e) => this.OnTextChanged(e);
        this.box.KeyDown += (s, e) =>
        {
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                Event.OnEventHandler(this.ReturnPressed, this);
            }
        };
    }

    public event EventHandler ReturnPressed;

    public Image FeatureIcon
    {
        get { return this.icon.Image; }
        set { this.icon.Image = value; }
    }

    [Browsable(true)]
    public override string Text
    {
        get { return this.box.Text; }
        set { this.box.Text = value; }
    }
}

/// <summary>
/// A path box with a button that browses for a folder. TextChanged reports a path once it is
/// chosen: Return or leaving the box, the browse button, or text set from code.
/// </summary>
public class FileSystemControl : UserControl
{
    private readonly TextBox box = new TextBox { Dock = DockStyle.Fill };
    private readonly Button browse = new Button { Dock = DockStyle.Right, Width = 30, Text = "..." };
    private string reported = string.Empty;

    public FileSystemControl()
    {
        this.Height = this.box.Height;
        this.Controls.Add(this.box);
        this.Controls.Add(this.browse);
        this.box.Leave += (s, e) => this.Report();
        this.box.KeyDown += (s, e) =>
        {
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                this.Report();
            }
        };
        this.browse.Click += (s, e) =>
        {
            var path = Dialogs.FileSystemDialogs.BrowseFolder(this.Text);
            if (!string.IsNullOrEmpty(path))
            {
                this.Text = path;
            }
        };
    }

    [Browsable(true)]
    public override string Text
    {
        get
        {
            return this.box.Text;
        }

        set
        {
            this.box.Text = value;
            this.Report();
        }
    }

    private void Report()
    {
        if (this.box.Text != this.reported)
        {
            this.reported = this.box.Text;
            this.OnTextChanged(EventArgs.Empty);
        }
    }
}

public class FancySplitContainer : SplitContainer
{
}

/// <summary>An enum member shown by its Description, else by its name.</summary>
public sealed class EnumItem
{
    public EnumItem(object value)
    {
        this.Value = value;
    }

    public object Value { get; private set; }

    /// <summary>Fills the items with the enum's members.</summary>
    public static void Fill(ComboBox.ObjectCollection items, Type type)
    {
        items.Clear();
        items.AddRange(Enum.GetValues(type).Cast<object>().Select(v => new EnumItem(v)).ToArray());
    }

    /// <summary>The item that holds the value, or null.</summary>
    public static EnumItem Find(ComboBox.ObjectCollection items, object value)
    {
        return items.Cast<EnumItem>().FirstOrDefault(i => i.Value.Equals(value));
    }

    public override string ToString()
    {
        var field = this.Value.GetType().GetField(this.Value.ToString());
        var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
        return description != null ? description.Description : this.Value.ToString();
    }
}

/// <summary>A drop-down list of an enum's members; SelectedItemChanged follows every change.</summary>
public class FancyEnumDropDownList : ComboBox
{
    public FancyEnumDropDownList()
    {
        this.DropDownStyle = ComboBoxStyle.DropDownList;
        this.SelectedIndexChanged += (s, e) => Event.OnEventHandler(this.SelectedItemChanged, this);
    }

    public event EventHandler SelectedItemChanged;

    public void SetEnum(Type type) => EnumItem.Fill(this.Items, type);

    public object SelectedEnum
    {
        get { return (this.SelectedItem as EnumItem)?.Value; }
        set { this.SelectedItem = EnumItem.Find(this.Items, value); }
    }
}

/// <summary>The tool strip form of FancyEnumDropDownList.</summary>
public class FancyEnumToolstripDropDownList : ToolStripComboBox
{
    public FancyEnumToolstripDropDownList()
    {
        this.DropDownStyle = ComboBoxStyle.DropDownList;
        this.SelectedIndexChanged += (s, e) => Event.OnEventHandler(this.SelectedItemChanged, this);
    }

    public event EventHandler SelectedItemChanged;

    public void SetEnum(Type type) => EnumItem.Fill(this.Items, type);

    public object SelectedEnum
    {
        get { return (this.SelectedItem as EnumItem)?.Value; }
        set { this.SelectedItem = EnumItem.Find(this.Items, value); }
    }
}

// Stand-in for the maker's dialogs (namespace Sumo.Framework.Dialogs): the standard folder and save
// dialogs, and plain forms that ask for an interval or a pick order.
namespace Sumo.Framework.Dialogs;

using System;
using System.Windows.Forms;

public static class FileSystemDialogs
{
    /// <summary>The folder the user chose in the folder browser, opened at start, or null.</summary>
    public static string BrowseFolder(string start)
    {
        using (var dialog = new FolderBrowserDialog { SelectedPath = start })
        {
            return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
        }
    }

    /// <summary>The file path the user chose, starting at the name in the special folder, or null.</summary>
    public static string SaveAs(Environment.SpecialFolder folder, string name, string filter)
    {
        using (var dialog = new SaveFileDialog { InitialDirectory = Environment.GetFolderPath(folder), FileName = name, Filter = filter })
        {
            return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
        }
    }
}

/// <summary>A dialog that shows one control above OK and Cancel.</summary>
public class ToolboxHost : Form
{
    public ToolboxHost(string title, Control control, bool sizable)
    {
        this.Text = title;
        this.FormBorderStyle = sizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
        this.StartPosition = FormStartPosition.CenterParent;
        this.MinimizeBox = false;
        this.MaximizeBox = false;
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
        var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
        buttons.Controls.Add(ok);
        buttons.Controls.Add(cancel);
        this.ClientSize = new System.Drawing.Size(Math.Max(control.Width, 250), control.Height + buttons.Height + 10);
        control.Dock = DockStyle.Fill;
        this.Controls.Add(control);
        this.Controls.Add(buttons);
        this.AcceptButton = ok;
        this.CancelButton = cancel;
    }
}

/// <summary>Asks for a number of minutes.</summary>
public class IntervalControl : UserControl
{
    private readonly NumericUpDown minutes = new NumericUpDown { Minimum = 1, Maximum = 10080, Dock = DockStyle.Top };

    public IntervalControl(int intervalMinutes)
    {
        this.minutes.Value = Math.Max(1, Math.Min(10080, intervalMinutes));
        this.Controls.Add(this.minutes);
        this.Height = this.minutes.Height;
    }

    public decimal IntervalMinutes
    {
        get { return this.minutes.Value; }
    }
}

/// <summary>Asks whether images are picked at random or in order.</summary>
public class PickAlgorithmControl : UserControl
{
    private readonly RadioButton random = new RadioButton { Text = "Random", Dock = DockStyle.Top };
    private readonly RadioButton inOrder = new RadioButton { Text = "In order", Dock = DockStyle.Top };

    public PickAlgorithmControl(PickAlgorithmEnum value)
    {
        this.Controls.Add(this.inOrder);
        this.Controls.Add(this.random);
        this.random.Checked = value == PickAlgorithmEnum.Random;
        this.inOrder.Checked = !this.random.Checked;
        this.Height = this.random.Height * 2;
    }

    public enum PickAlgorithmEnum
    {
        Random,
        InOrder
    }

    public PickAlgorithmEnum PickAlgorithm
    {
        get { return this.random.Checked ? PickAlgorithmEnum.Random : PickAlgorithmEnum.InOrder; }
    }
}

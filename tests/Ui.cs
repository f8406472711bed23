namespace MultiWall.Tests;

using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sumo.MultiWall;
using Xunit;

/// <summary>
/// Runs test bodies on one long-lived Windows Forms thread, pumps its messages while waiting, and
/// answers the dialogs that the program opens.
/// </summary>
public static class Ui
{
    public static readonly string Home = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "multiwall-tests-" + Guid.NewGuid().ToString("N"));
    private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
    private static readonly System.Collections.Generic.List<System.Windows.Forms.Timer> Timers = new System.Collections.Generic.List<System.Windows.Forms.Timer>();

    static Ui()
    {
        System.IO.Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);

        // A new profile starts in the Pictures folder: here one of the tests' own that is never made.
        Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", System.IO.Path.Combine(Home, "Pictures"));
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            foreach (var action in Work.GetConsumingEnumerable())
            {
                action();
            }
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public static void Run(Action body)
    {
        Exception error = null;
        using (var done = new ManualResetEventSlim())
        {
            Work.Add(() =>
            {
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                done.Set();
            });
            done.Wait();
        }

        if (error != null)
        {
            throw new Exception(error.Message, error);
        }
    }

    /// <summary>Pumps messages until the condition holds; fails after the timeout.</summary>
    public static void WaitFor(Func<bool> condition, string what, int milliseconds = 15000)
    {
        var end = DateTime.Now.AddMilliseconds(milliseconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out waiting for " + what);
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static void Pump(int milliseconds)
    {
        var end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Answers the next dialog that opens: types the text into its first text or file name box, if
    /// given, then closes it with the result. Returns the texts of the dialogs answered.
    /// </summary>
    public static System.Collections.Generic.List<string> Answer(DialogResult result, string text = null, int count = 1)
    {
        var seen = new System.Collections.Generic.List<string>();
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        Timers.Add(timer);
        timer.Tick += (s, e) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (dialog == null)
            {
                return;
            }

            // Mono's message box draws its text itself and keeps it in msgbox_text.
            var message = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog);
            seen.Add(dialog.Text + "|" + message + "|" + string.Join("|", All(dialog).Select(c => c.Text)));
            var box = All(dialog).FirstOrDefault(c => c is TextBox || (c as ComboBox)?.DropDownStyle == ComboBoxStyle.DropDown);
            if (text != null && box != null)
            {
                box.Text = text;
            }

            // The standard file and folder dialogs read their answer when their accept button is clicked.
            if (result == DialogResult.OK && dialog.AcceptButton != null)
            {
                dialog.AcceptButton.PerformClick();
            }
            else
            {
                dialog.DialogResult = result;
            }
            if (seen.Count == count)
            {
                timer.Stop();
            }
        };
        timer.Start();
        return seen;
    }

    public static System.Collections.Generic.IEnumerable<Control> All(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }

    public static T Get<T>(object owner, string name)
    {
        return (T)Field(owner.GetType(), name).GetValue(owner);
    }

    public static void Set(object owner, string name, object value)
    {
        Field(owner.GetType(), name).SetValue(owner, value);
    }

    public static object Call(object owner, string name, params object[] args)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        for (var type = owner as Type ?? owner.GetType(); ; type = type.BaseType)
        {
            var method = type.GetMethods(all | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method != null)
            {
                return method.Invoke(owner is Type ? null : owner, args);
            }
        }
    }

    private static FieldInfo Field(Type type, string name)
    {
        var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
        return field ?? Field(type.BaseType, name);
    }

    /// <summary>The program's app data folder, emptied so that no profile or cache is stored.</summary>
    public static string AppData
    {
        get { return (string)Field(typeof(MainForm), "AppDataFolder").GetValue(null); }
    }

    /// <summary>A new main window as the program's start makes it, shown.</summary>
    public static MainForm Start(bool fresh = true)
    {
        // The program's folders are named by appending to the app data folder's name.
        foreach (var folder in System.IO.Directory.GetDirectories(System.IO.Path.GetDirectoryName(AppData), System.IO.Path.GetFileName(AppData) + "*").Where(f => fresh))
        {
            System.IO.Directory.Delete(folder, true);
        }

        var form = new MainForm();
        form.Show();
        Pump(100);
        return form;
    }

    public static void Type(MainForm form, string path) => ((Control)Get<Sumo.Framework.FileSystemControl>(form, "pathControl")).Text = path;

    public static System.Collections.Generic.List<string> Paths(MainForm form) => Get<WallpaperGallery>(form, "wallpaperGallery").GetPaths();

    public static void WaitForThumbnails(MainForm form, int count) => WaitFor(() => Paths(form).Count == count, count + " thumbnails");

    /// <summary>A new main window showing the folder's thumbnails.</summary>
    public static MainForm StartIn(string folder, int count)
    {
        var form = Start();
        Type(form, folder);
        WaitForThumbnails(form, count);
        return form;
    }

    /// <summary>Ends the program as the tray's exit entry does.</summary>
    public static void Exit(MainForm form)
    {
        Get<NotifyIcon>(form, "notifyIcon").ContextMenu.MenuItems[2].PerformClick();
        Pump(50);
        form.Dispose();
        Timers.ForEach(t => t.Dispose());
        Timers.Clear();
    }

    /// <summary>A folder of drawn images, one colour each, named in order.</summary>
    public static string Folder(params Color[] colors)
    {
        var folder = System.IO.Path.Combine(Home, Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(folder);
        for (int i = 0; i < colors.Length; i++)
        {
            Draw(System.IO.Path.Combine(folder, "image" + i + ".png"), 40 + i, 30, colors[i]);
        }

        return folder;
    }

    public static string Draw(string path, int width, int height, Color color)
    {
        using (var bitmap = new Bitmap(width, height))
        {
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(color);
            }

            bitmap.Save(path, path.EndsWith(".jpg") ? System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Png);
        }

        return path;
    }
}

// Stand-in for the maker's application framework (namespace Sumo.Framework): only the members the
// program calls, written from their callers.
namespace Sumo.Framework;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IO = System.IO;

/// <summary>
/// Runs actions on the thread that made the scope: at once when already there, else posted to
/// that thread's Windows Forms message loop.
/// </summary>
public class SynchronizationScope
{
    private readonly SynchronizationContext context = SynchronizationContext.Current;
    private readonly Thread thread = Thread.CurrentThread;

    public void Begin(Action action)
    {
        if (Thread.CurrentThread == this.thread || this.context == null)
        {
            action();
        }
        else
        {
            this.context.Post(state => action(), null);
        }
    }
}

public class StatusEventArgs : EventArgs
{
    public StatusEventArgs(string status)
    {
        this.Status = status;
    }

    public string Status { get; private set; }
}

/// <summary>Reports the status and progress of a piece of background work.</summary>
public class Processor
{
    public event EventHandler<StatusEventArgs> StatusChanged;

    public event EventHandler<DataEventArgs<int>> ProgressChanged;

    public string Status { get; private set; }

    public object Tag { get; set; }

    public void RaiseStatus(string format, params object[] args)
    {
        this.Status = string.Format(format, args);
        this.StatusChanged?.Invoke(this, new StatusEventArgs(this.Status));
    }

    public void RaiseProgress(int percent)
    {
        Event.OnEventHandler(this.ProgressChanged, this, percent);
    }
}

public static class ImageHelper
{
    public enum Tag
    {
        ImageDescription = 0x010E,
        Artist = 0x013B
    }

    public enum AnchorPosition
    {
        Center,
        TopLeft
    }

    /// <summary>Loads an image, with its EXIF data, from a file or an http(s) address.</summary>
    public static Image FromAnyPath(string path)
    {
        if (!UrlHelper.IsWebAddress(path))
        {
            return Image.FromFile(path);
        }

        using (var client = new WebClient())
        {
            return Image.FromStream(new IO.MemoryStream(client.DownloadData(path)));
        }
    }

    /// <summary>Loads an image, reporting on the processor, and hands it to the callback; Tag is its Size.</summary>
    public static void FromAnyPath(string path, Processor processor, Action<Image> callback)
    {
        processor.RaiseProgress(0);
        processor.RaiseStatus("loading");
        Image image;
        try
        {
            image = FromAnyPath(path);
        }
        catch (Exception ex)
        {
            processor.RaiseStatus("error: {0}", ex.Message);
            return;
        }

        image.Tag = image.Size;
        processor.RaiseProgress(100);
        processor.RaiseStatus("loaded");
        callback(image);
    }

    /// <summary>The EXIF text of the tag, or an empty string where the image has none.</summary>
    public static string ReadEXIFDataAsString(Image image, Tag tag)
    {
        var item = image.PropertyItems.FirstOrDefault(p => p.Id == (int)tag);
        return item == null || item.Value == null ? string.Empty : Encoding.UTF8.GetString(item.Value).TrimEnd('\0');
    }

    /// <summary>The image scaled to cover the size, the overflow cut off away from the anchor.</summary>
    public static Bitmap CropAutoFitImage(Image image, Size size, AnchorPosition anchor, Color backColor)
    {
        var result = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
        float scale = Math.Max((float)size.Width / image.Width, (float)size.Height / image.Height);
        float width = image.Width * scale, height = image.Height * scale;
        float x = anchor == AnchorPosition.TopLeft ? 0 : (size.Width - width) / 2;
        float y = anchor == AnchorPosition.TopLeft ? 0 : (size.Height - height) / 2;

        using (var graphics = Graphics.FromImage(result))
        {
            graphics.Clear(backColor);
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(image, x, y, width, height);
        }

        return result;
    }
}

public static class UrlHelper
{
    private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

    public static bool IsWebAddress(string url)
    {
        Uri uri;
        return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    public static bool IsImagePath(string path)
    {
        string extension = IO.Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
        return ImageExtensions.Contains(extension);
    }

    /// <summary>The last part of a file path or of an address's path.</summary>
    public static string GetFilename(string url)
    {
        Uri uri;
        if (IsWebAddress(url) && Uri.TryCreate(url, UriKind.Absolute, out uri))
        {
            return IO.Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
        }

        return IO.Path.GetFileName(url);
    }

    /// <summary>An http(s) address whose path names an image file.</summary>
    public static bool IsValidImgUrl(string url)
    {
        return IsWebAddress(url) && IsImagePath(new Uri(url).AbsolutePath);
    }

    /// <summary>Trims the address, decodes HTML entities and gives "//host" addresses a scheme.</summary>
    public static string NormalizeUrl(string url)
    {
        url = WebUtility.HtmlDecode(url.Trim().Trim('"', '\''));
        return url.StartsWith("//") ? "http:" + url : url;
    }
}

/// <summary>
/// A repeating countdown: Tick gives the time left at most every second, RefreshingElapsed fires
/// when it reaches zero and the countdown starts again. Events come on the creating thread.
/// </summary>
public class SimpleTimer
{
    private readonly SynchronizationScope scope = new SynchronizationScope();
    private readonly System.Threading.Timer timer;
    private TimeSpan interval;
    private DateTime due;
    private bool running;

    public SimpleTimer()
        : this(60)
    {
    }

    public SimpleTimer(double seconds)
    {
        this.timer = new System.Threading.Timer(this.OnTimer);
        this.SetInterval(seconds);
        this.Reset();
    }

    public event EventHandler RefreshingElapsed;

    public event EventHandler<DataEventArgs<TimeSpan>> Tick;

    public void SetInterval(double seconds)
    {
        this.interval = TimeSpan.FromSeconds(seconds);
    }

    /// <summary>Starts the countdown again from the full interval.</summary>
    public void Reset()
    {
        lock (this.timer)
        {
            this.due = DateTime.Now + this.interval;
            this.running = true;
            int period = (int)Math.Max(10, Math.Min(1000, this.interval.TotalMilliseconds));
            this.timer.Change(period, period);
        }
    }

    public void RefreshingStop()
    {
        lock (this.timer)
        {
            this.running = false;
            this.timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }

    private void OnTimer(object state)
    {
        TimeSpan left;
        lock (this.timer)
        {
            if (!this.running)
            {
                return;
            }

            left = this.due - DateTime.Now;
            if (left <= TimeSpan.Zero)
            {
                this.due = DateTime.Now + this.interval;
            }
        }

        this.scope.Begin(() =>
        {
            if (left <= TimeSpan.Zero)
            {
                Event.OnEventHandler(this.RefreshingElapsed, this);
            }
            else
            {
                Event.OnEventHandler(this.Tick, this, left);
            }
        });
    }
}

public class AsyncResultEventArgs : EventArgs
{
    public AsyncResultEventArgs(Exception error)
    {
        this.Error = error;
    }

    public Exception Error { get; private set; }

    public bool HasError
    {
        get { return this.Error != null; }
    }
}

public static class AsyncUtilities
{
    /// <summary>Runs the method on a pool thread, then the completion with its error, if any.</summary>
    public static void BeginAsyncMethod(Action method, Action<AsyncResultEventArgs> completed)
    {
        ThreadPool.QueueUserWorkItem(state =>
        {
            Exception error = null;
            try
            {
                method();
            }
            catch (Exception ex)
            {
                error = ex;
            }

            completed(new AsyncResultEventArgs(error));
        });
    }
}

/// <summary>A first-in, first-out work queue served by a fixed number of background threads.</summary>
public class FifoManager
{
    private readonly Queue<Action> queue = new Queue<Action>();

    public FifoManager(string name, int workers)
    {
        for (int i = 0; i < workers; i++)
        {
            new Thread(this.Work) { IsBackground = true, Name = name }.Start();
        }
    }

    public void Enqueue(Action work)
    {
        lock (this.queue)
        {
            this.queue.Enqueue(work);
            Monitor.Pulse(this.queue);
        }
    }

    /// <summary>Drops the work that has not started yet.</summary>
    public void Clear()
    {
        lock (this.queue)
        {
            this.queue.Clear();
        }
    }

    private void Work()
    {
        while (true)
        {
            Action work;
            lock (this.queue)
            {
                while (this.queue.Count == 0)
                {
                    Monitor.Wait(this.queue);
                }

                work = this.queue.Dequeue();
            }

            try
            {
                work();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}

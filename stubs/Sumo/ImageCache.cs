// Stand-in for the maker's image cache (namespace Sumo): images kept by address for a time, and a
// folder they can be saved to and loaded from.
namespace Sumo;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Sumo.Framework;
using IO = System.IO;

public class ImageCache
{
    private const string IndexFile = "cache.txt";

    protected readonly Table _cache = new Table();

    protected int _timeout;

    public ImageCache(int timeoutSeconds)
    {
        this._timeout = timeoutSeconds;
    }

    /// <summary>The cached image of a file or address, else loads and caches it; Tag is its Size.</summary>
    public Image GetImage(string url)
    {
        if (this._cache.ContainsKey(url))
        {
            return this._cache[url];
        }

        Image image = ImageHelper.FromAnyPath(url);
        image.Tag = image.Size;
        this._cache.Add(url, image, this._timeout);
        return image;
    }

    public void Purge()
    {
        this._cache.Clear();
    }

    /// <summary>Writes each live image as a PNG, with an index of their keys.</summary>
    public void SaveCache(string folder)
    {
        IO.Directory.CreateDirectory(folder);
        var lines = new List<string>();
        foreach (var pair in this._cache.Snapshot())
        {
            string name = pair.Key.ToMd5Hash() + ".png";
            lock (pair.Value)
            {
                pair.Value.Save(IO.Path.Combine(folder, name), ImageFormat.Png);
            }

            lines.Add(name + "\t" + pair.Key);
        }

        IO.File.WriteAllLines(IO.Path.Combine(folder, IndexFile), lines);
    }

    /// <summary>Loads what SaveCache wrote; a missing or broken entry is skipped.</summary>
    public void LoadCache(string folder)
    {
        string index = IO.Path.Combine(folder, IndexFile);
        if (!IO.File.Exists(index))
        {
            return;
        }

        foreach (var line in IO.File.ReadAllLines(index))
        {
            var parts = line.Split(new[] { '\t' }, 2);
            try
            {
                this._cache.Add(parts[1], ImageHelper.FromAnyPath(IO.Path.Combine(folder, parts[0])), this._timeout);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>Images by key, each dropped once its timeout has passed.</summary>
    protected sealed class Table
    {
        private readonly Dictionary<string, KeyValuePair<Image, DateTime>> items = new Dictionary<string, KeyValuePair<Image, DateTime>>();

        public Image this[string key]
        {
            get
            {
                lock (this.items)
                {
                    return this.items[key].Key;
                }
            }
        }

        public bool ContainsKey(string key)
        {
            lock (this.items)
            {
                KeyValuePair<Image, DateTime> item;
                if (!this.items.TryGetValue(key, out item))
                {
                    return false;
                }

                if (item.Value > DateTime.Now)
                {
                    return true;
                }

                this.items.Remove(key);
                return false;
            }
        }

        public void Add(string key, Image image, int timeoutSeconds)
        {
            lock (this.items)
            {
                this.items[key] = new KeyValuePair<Image, DateTime>(image, DateTime.Now.AddSeconds(timeoutSeconds));
            }
        }

        public void Clear()
        {
            lock (this.items)
            {
                this.items.Clear();
            }
        }

        public List<KeyValuePair<string, Image>> Snapshot()
        {
            lock (this.items)
            {
                return this.items.Where(i => i.Value.Value > DateTime.Now)
                    .Select(i => new KeyValuePair<string, Image>(i.Key, i.Value.Key)).ToList();
            }
        }
    }
}

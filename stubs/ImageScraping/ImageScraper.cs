// Stand-in for the maker's image finder (namespace Sumo.ImageScraping): finds the images of a
// folder, of a web page, or an image address itself, in the background.
namespace Sumo.ImageScraping;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Sumo.Framework;
using IO = System.IO;

public class ImageScraper
{
    private const string ImagePattern = "<img[^>]+src\\s*=\\s*[\"']([^\"']+)[\"']";
    private const string LinkPattern = "<a[^>]+href\\s*=\\s*[\"']([^\"']+)[\"']";

    private readonly Dictionary<string, int> nextStart = new Dictionary<string, int>();
    private int generation;

    /// <summary>
    /// Calls found for each image of the folder or address, then done; a newer search, Stop or
    /// Abort ends the calls of an older one.
    /// </summary>
    public void GetImages(Processor processor, string url, Action<string> found, Action done, bool randomPick, bool scrape, IO.SearchOption searchOption)
    {
        int mine = Interlocked.Increment(ref this.generation);
        new Thread(() =>
        {
            try
            {
                processor.RaiseStatus("searching {0}", url);
                foreach (var image in this.Find(url, randomPick, searchOption))
                {
                    if (mine != this.generation)
                    {
                        return;
                    }

                    found(image);
                }

                processor.RaiseStatus("done");
            }
            catch (Exception ex)
            {
                processor.RaiseStatus("error: {0}", ex.Message);
            }

            if (mine == this.generation)
            {
                done();
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        Interlocked.Increment(ref this.generation);
    }

    /// <summary>Ends the search at once: what it still finds is dropped.</summary>
    public void Abort()
    {
        this.Stop();
    }

    private IEnumerable<string> Find(string url, bool randomPick, IO.SearchOption searchOption)
    {
        if (Directory.Exists(url))
        {
            var files = IO.Directory.GetFiles(url, "*", searchOption).Where(UrlHelper.IsImagePath).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
            if (randomPick)
            {
                var random = new Random();
                return files.OrderBy(f => random.Next()).ToList();
            }

            // In order, each search of the same folder starts one image further on.
            int start;
            lock (this.nextStart)
            {
                this.nextStart.TryGetValue(url, out start);
                this.nextStart[url] = start + 1;
            }

            return files.Skip(start % Math.Max(1, files.Count)).Concat(files.Take(start % Math.Max(1, files.Count))).ToList();
        }

        if (UrlHelper.IsValidImgUrl(url))
        {
            return new[] { url };
        }

        if (!UrlHelper.IsWebAddress(url))
        {
            return new string[0];
        }

        string html;
        using (var client = new WebClient())
        {
            html = client.DownloadString(url);
        }

        var page = new Uri(url);
        return RegEx.GetMatches(html, ImagePattern, 1)
            .Concat(RegEx.GetMatches(html, LinkPattern, 1).Where(UrlHelper.IsImagePath))
            .Select(link => new Uri(page, UrlHelper.NormalizeUrl(link)).AbsoluteUri)
            .Distinct()
            .ToList();
    }
}

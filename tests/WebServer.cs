/*
 * Serves a fixed map of paths to byte bodies over HTTP on a free loopback port, one request at a
 * time on a background thread, and counts every request answered, found or not. Dispose closes the
 * listener, which makes GetContext throw and ends the thread.
 */
namespace MultiWall.Tests;

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>Serves fixed files on 127.0.0.1 and counts the requests.</summary>
public sealed class WebServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, byte[]> files;

    public WebServer(Dictionary<string, byte[]> files)
    {
        this.files = files;
        // Port 0 lets the system pick a free port; it is released again just before HttpListener
        // claims it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        this.Url = "http://127.0.0.1:" + port + "/";
        this.listener.Prefixes.Add(this.Url);
        this.listener.Start();
        new Thread(this.Serve) { IsBackground = true }.Start();
    }

    public string Url { get; private set; }

    public int Requests;

    public void Dispose()
    {
        this.listener.Close();
    }

    private void Serve()
    {
        while (this.listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = this.listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }

            byte[] body;
            // The key is the path without its leading slash, so /a.jpg looks up a.jpg; unknown
            // paths get a 404 with an empty body.
            if (this.files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body))
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }

            context.Response.Close();
            // Counted with Interlocked, since it changes on the serving thread rather than the
            // test's.
            Interlocked.Increment(ref this.Requests);
        }
    }
}

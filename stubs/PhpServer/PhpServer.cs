// Stand-in for the WordPress site's PHP endpoints that ElneLix calls: an HTTP server on 127.0.0.1 that answers
// WpPost.php, UrTenCounter.php and FileBlob.php (a folder's listing) by script name, whatever the folder before it,
// keeping pages and counts in memory and listing a real folder under its root.
// Run: dotnet run --project stubs/PhpServer -- [port] [root]   (or ELNELIX_PORT and ELNELIX_ROOT; 8080 and . by default)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using SixLabors.ImageSharp;

public static class PhpServer
{
    private static readonly ConcurrentDictionary<string, string> Pages = new ConcurrentDictionary<string, string>();
    private static int _shares;
    private static int _lines;

    public static void Main(string[] args)
    {
        int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("ELNELIX_PORT") ?? "8080");
        string root = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("ELNELIX_ROOT") ?? ".";
        Start(port, root);
        Console.WriteLine("PHP stand-in on http://127.0.0.1:{0}/, listing {1}", port, Path.GetFullPath(root));
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port, string root)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening) Answer(listener.GetContext(), root);
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static void Answer(HttpListenerContext context, string root)
    {
        var request = context.Request;
        var form = new Dictionary<string, string>();
        var query = request.Url.Query.TrimStart('?');
        if (request.HttpMethod == "POST") query = new StreamReader(request.InputStream).ReadToEnd();
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = pair.Split('=', 2);
            form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
        }
        object answer = null;
        switch (request.Url.Segments.Last())
        {
            case "WpPost.php":
                if (form.GetValueOrDefault("put") == "true") Pages[form["page"]] = form.GetValueOrDefault("content") ?? "";
                string content = null;
                bool found = form.ContainsKey("page") && Pages.TryGetValue(form["page"], out content);
                answer = new { result = found, content, names = Pages.Keys.OrderBy(n => n) };
                break;
            case "UrTenCounter.php":
                if (request.HttpMethod == "POST" && form.GetValueOrDefault("update") == "true")
                {
                    if (form.GetValueOrDefault("type") == "shares") Interlocked.Increment(ref _shares);
                    if (form.GetValueOrDefault("type") == "lines") Interlocked.Increment(ref _lines);
                }
                answer = new { shares = _shares, lines = _lines };
                break;
            case "FileBlob.php":
                answer = List(root, form.GetValueOrDefault("dir") ?? "", form.GetValueOrDefault("imgsizes") == "true");
                break;
        }
        context.Response.StatusCode = answer == null ? 404 : 200;
        context.Response.ContentType = "application/json";
        var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    // A folder under root: its folders and files by name, file sizes, and WxH of images ("0x0" for other files).
    private static object List(string root, string dir, bool imgSizes)
    {
        var full = Path.GetFullPath(Path.Combine(root, dir.TrimStart('/')));
        if (!Directory.Exists(full)) return null;
        var files = new DirectoryInfo(full).GetFiles().OrderBy(f => f.Name).ToList();
        return new
        {
            dirpath = dir,
            dirs = new DirectoryInfo(full).GetDirectories().Select(d => d.Name).OrderBy(n => n),
            files = files.Select(f => f.Name),
            sizes = files.Select(f => f.Length),
            imgsizes = imgSizes ? files.Select(f => ImageSize(f.FullName)) : null
        };
    }

    private static string ImageSize(string path)
    {
        try
        {
            var info = Image.Identify(path);
            return info == null ? "0x0" : info.Width + "x" + info.Height;
        }
        catch (Exception)
        {
            return "0x0";
        }
    }
}

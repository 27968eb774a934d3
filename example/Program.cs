// The host's part: the browser loads a page at a URL of this machine, then the ElneLix script, and runs the clock.
// dotnet run --project example -- [page.html] [url] [ms]
using System;
using System.Html;
using System.IO;

public static class Program
{
    public static void Main(string[] args)
    {
        string page = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "page.html");
        string url = args.Length > 1 ? args[1]
            : "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("ELNELIX_PORT") ?? "8080") + "/elnelix/example/";
        Browser.Open(File.ReadAllText(page), url);
        Browser.RunScript(typeof(ElneLix.Dollop).Assembly);
        Browser.Advance(args.Length > 2 ? int.Parse(args[2]) : 3000);
        Console.WriteLine(Browser.Html);
    }
}

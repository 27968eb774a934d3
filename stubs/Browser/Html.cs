// Stand-in for the browser: window, document and element over an AngleSharp page, a virtual clock,
// in-memory storage, and the host's side (open a page, run the script's initializers, advance the clock).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AngleSharp;
using AngleSharp.Dom;

namespace System.Html
{
    public sealed class Element
    {
        internal readonly IElement Node;

        internal Element(IElement node)
        {
            Node = node;
        }

        public string TagName
        {
            get { return Node.TagName; }
        }
    }

    public static class Document
    {
        public static Element Body
        {
            // Each read wraps the body in a new Element, so two reads are different objects,
            // unlike document.body in a browser.
            get { return new Element(Browser.Page.Body); }
        }
    }

    public sealed class Location
    {
        // Setting it only records where the page would go.
        public string Href;
    }

    public static class Window
    {
        private sealed class Timer
        {
            public int Id, Due, Interval;
            public Action Fn;
        }

        private static readonly List<Timer> Timers = new List<Timer>();
        private static int _lastId;
        internal static int Now;

        public static readonly object Self = new object();
        public static readonly Location Location = new Location();
        public static readonly Dictionary<string, string> LocalStorage = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> SessionStorage = new Dictionary<string, string>();

        public static int SetTimeout(Action fn, int ms)
        {
            Timers.Add(new Timer { Id = ++_lastId, Due = Now + Math.Max(ms, 0), Fn = fn });
            return _lastId;
        }

        public static int SetInterval(Action fn, int ms)
        {
            int id = SetTimeout(fn, ms);
            Timers.Last().Interval = Math.Max(ms, 1);
            return id;
        }

        public static void ClearInterval(int id)
        {
            Timers.RemoveAll(t => t.Id == id);
        }

        /// <summary>
        /// Timers fire only while Browser.Advance calls this, never on their own as in a browser.
        /// Now jumps to each due time, so 3000 ms pass at once.
        /// </summary>
        internal static void Run(int ms)
        {
            int end = Now + ms;
            for (var t = Next(end); t != null; t = Next(end))
            {
                Now = t.Due;
                if (t.Interval > 0) t.Due += t.Interval;
                else Timers.Remove(t);
                t.Fn();
            }
            Now = end;
        }

        private static Timer Next(int end)
        {
            return Timers.Where(t => t.Due <= end).OrderBy(t => t.Due).ThenBy(t => t.Id).FirstOrDefault();
        }

        internal static void Reset()
        {
            Timers.Clear();
        }
    }

    // The host: what the browser did around the script.
    public static class Browser
    {
        internal static IDocument Page;

        public static void Open(string html, string url)
        {
            Window.Reset();
            Window.Location.Href = url;
            var window = new AngleSharp.Css.DefaultRenderDevice { ViewPortWidth = 1024, ViewPortHeight = 768 };
            Page = BrowsingContext.New(AngleSharp.Configuration.Default.WithCss().WithRenderDevice(window))
                .OpenAsync(r => r.Content(html).Address(url)).GetAwaiter().GetResult();
        }

        // Runs the type initializers of the script, as loading the compiled script ran them.
        public static void RunScript(Assembly script)
        {
            foreach (var type in script.GetTypes().Where(t => !t.ContainsGenericParameters))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        public static void Advance(int ms)
        {
            Window.Run(ms);
        }

        public static string Html
        {
            get { return Page.Body.OuterHtml; }
        }
    }
}

/*
 * Starts the PHP server once, in the static constructor, and gives each test its page: Page opens
 * the markup under a blog path of that server's URL, loads the ElneLix script on the first call
 * only and rescans the new body on later calls, then advances the clock so load-time triggers run.
 * Tests run one at a time because they share the one Browser page, the script's static state and
 * the server's memory.
 */
using System;
using System.Html;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ElneLix;
using jQueryApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElneLix.Tests
{
    // The host's side, as the example does it: a page at the server stand-in's URL, then the script, then the clock.
    public static class Host
    {
        public static readonly string Url;
        private static bool _scriptLoaded;

        static Host()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped again so
            // the server can bind that port, and ELNELIX_PORT overrides the choice.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = int.Parse(Environment.GetEnvironmentVariable("ELNELIX_PORT") ?? ((IPEndPoint)free.LocalEndpoint).Port.ToString());
            free.Stop();
            PhpServer.Start(port, Path.Combine(AppContext.BaseDirectory, "../../../../src"));
            Url = "http://127.0.0.1:" + port + "/";
        }

        public static void Page(string body, int ms = 10)
        {
            Browser.Open("<html><head></head><body>" + body + "</body></html>", Url + "blog/a-page/");
            Grass.SiteClosed = false;
            if (_scriptLoaded) Dollop.ReScrobble(jQuery.FromElement(Document.Body));
            else Browser.RunScript(typeof(Dollop).Assembly);
            _scriptLoaded = true;
            Browser.Advance(ms);
        }

        public static string PlfElement(string cls, string id, string options, string inner = "")
        {
            return "<div class='" + cls + "' id='" + id + "'><input type='hidden' class='plf-options' value='" + options + "'>" + inner + "</div>";
        }

        public static jQueryObject El(string selector)
        {
            return jQuery.Select(selector);
        }

        public static bool Visible(string selector)
        {
            return jQuery.Select(selector).Is(":visible");
        }
    }
}

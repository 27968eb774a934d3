/*
 * Exercises the counter, page and folder-listing calls against the PHP server that Host starts.
 * Requests made from the page through Counter, Wp and Dir only complete while Browser.Advance runs
 * the clock, so each check follows an Advance, while the HttpClient posts complete at once. The
 * server keeps counts and pages in memory for the whole run, so these results assume no other test
 * posts to the same counter or page.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Net.Http;
using Awaiter;
using jQueryApi;
using Nsb;
using Xunit;
using static ElneLix.Tests.Host;

namespace ElneLix.Tests
{
    // Counter, WpPost.php and Dir.ListAw, against the server stand-in.
    public class ServerTests
    {
        /// <summary>
        /// Posts the same form that a counter update sends, one request at a time and waiting on
        /// each, so every count is in before the page reads it.
        /// </summary>
        private static void PostCounter(string type, int times)
        {
            using (var http = new HttpClient())
                for (int i = 0; i < times; i++)
                    http.PostAsync(Url + "UrTenCounter.php", new FormUrlEncodedContent(new Dictionary<string, string> { { "update", "true" }, { "type", type } })).Wait();
        }

        [Fact]
        public void CounterShowsSharesAndCountsLinesUpAndUpdates()
        {
            Page("<input id='UrTenSig' value=''>" + PlfElement("plf-popup", "p", "{}"));
            PostCounter("shares", 1000);
            var shares = new Counter(new System.Dictionary("type", "shares", "label", "Shared", "title", "All shares"));
            var lines = new Counter(new System.Dictionary("type", "lines", "label", "Lines"));
            shares.Element.AppendTo(Document.Body);
            lines.Element.AppendTo(Document.Body);
            Assert.Equal("Shared", El(".BelriniaShareCounter label").GetHtml());
            Assert.Equal("All shares", El(".BelriniaShareCounter").GetAttribute("title"));
            // The first Update posts one line, so lines go from 0 to 1; shares show as 1,000, with
            // a thousands separator.
            lines.Update();
            Browser.Advance(200);
            Assert.Equal("1,000", El(".BelriniaShareCounter .BelriniaCounterText").GetHtml());
            Assert.Equal("1", El(".BelriniaLineCounter .BelriniaCounterText").GetHtml());
            PostCounter("lines", 150);
            // Counting from Update: the 150 new lines do not show at 5080 ms, are partway (52 to
            // 60) at 5120 ms and reach 151 by 5720 ms. The test therefore expects a refresh about
            // every 5 s that counts up rather than jumping.
            Browser.Advance(4880);
            Assert.Equal("1", El(".BelriniaLineCounter .BelriniaCounterText").GetHtml());
            Browser.Advance(40);
            Assert.InRange(int.Parse(El(".BelriniaLineCounter .BelriniaCounterText").GetHtml()), 52, 60);
            Browser.Advance(600);
            Assert.Equal("151", El(".BelriniaLineCounter .BelriniaCounterText").GetHtml());
            // With a value in UrTenSig, the next Update is expected not to count, so the shown
            // total stays 151 through another refresh.
            El("#UrTenSig").Attribute("value", "William Jefferson Clinton.");
            lines.Update();
            Browser.Advance(5000);
            Assert.Equal("151", El(".BelriniaLineCounter .BelriniaCounterText").GetHtml());
            // Two counters and one popup add just one style element per kind, keyed by data-key.
            Assert.Equal(2, jQuery.Select("style[data-key=Counter], style[data-key=Popup]").Length);
        }

        [Fact]
        public void PagesArePutAndGotThroughWpPost()
        {
            Page("<div class='BelriniaPopup'>p</div><span class='k'>k</span>");
            bool done = false;
            var put = new Await();
            // The put starts at once, and the 10 ms advance lets it finish before GetPageAw runs,
            // so the get finds the page and its content.
            Wp.PutPageAw(put, "home", "<p>Hi</p>", () => done = true);
            var got = new Await();
            Browser.Advance(10);
            Wp.GetPageAw(got, "home");
            Browser.Advance(10);
            Assert.True(done);
            Assert.Equal(true, ((System.Dictionary)put.Result)["result"]);
            Assert.Equal("<p>Hi</p>", ((System.Dictionary)got.Result)["content"]);
            Assert.Equal("p", Wp.PageElement(new WpOptions { type = "popup" }).GetHtml());
            Assert.Equal("k", Wp.PageElement(new WpOptions { tag = "span", keyClass = "k" }).GetHtml());
            var pluginUrl = Dirt.PluginUrl;
            // Loopback port 9 is expected to refuse the request. Commit runs PutPageAw at once,
            // before PluginUrl is restored, and the chain still reaches the Dx step with a null
            // Result, so a failed put still calls Done.
            Dirt.PluginUrl = "http://127.0.0.1:9/";
            bool finished = false;
            var down = new Await().AddAw(Wp.PutPageAw, "home", "gone").AddDx(aw => finished = aw.Result == null);
            down.Commit();
            Dirt.PluginUrl = pluginUrl;
            Browser.Advance(10);
            Assert.True(finished);
        }

        [Fact]
        public void DirListsFoldersAndFilesWithSizes()
        {
            Page("");
            var root = new Await();
            var images = new Await();
            Dir.ListAw(root, "");
            Dir.ListAw(images, "images");
            Browser.Advance(10);
            // Each listing is a dictionary keyed by entry name. An entry carries isDir, a path
            // relative to src and a size, and images also carry a width and height: close20.png
            // has 153 bytes and is 20x20.
            var entries = (Dictionary<string, DirEntry>)root.Result;
            Assert.True(entries["images"].isDir);
            Assert.Equal("images", entries["images"].path);
            Assert.False(entries["ElneLix.csproj"].isDir);
            Assert.True(entries["ElneLix.csproj"].size > 0);
            var icon = ((Dictionary<string, DirEntry>)images.Result)["close20.png"];
            Assert.Equal("images/close20.png", icon.path);
            Assert.Equal(Grass.ElneLixUrl + "close20.png", icon.url);
            Assert.Equal(new[] { 153, 20, 20 }, new[] { icon.size, icon.width, icon.height });
        }
    }
}

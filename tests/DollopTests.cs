/*
 * Checks Dollop, the base of the widgets: options read from the hidden plf-options input, the show
 * and close triggers, how Display applies options, the action and click registries, focus tracking
 * and Grass's closed sign. Host.Page has already advanced 10 ms, so the timings below count from
 * page start. Registered names and storage persist across tests, which is why each test uses names
 * of its own.
 */
using System;
using System.Html;
using System.IO;
using jQueryApi;
using Xunit;
using static ElneLix.Tests.Host;

namespace ElneLix.Tests
{
    // Options, triggers, display, actions, focus tracking and the maintenance sign.
    public class DollopTests
    {
        [Fact]
        public void OptionsComeFromTheHiddenJsonOntoTheirFields()
        {
            // Every option value arrives as a string and is converted for its field: count becomes
            // 3, time 1.5m becomes 90000 ms, wait 2s becomes 2000, true and false become bools,
            // and the string null becomes a null item. An element of a dollop class without
            // options is still marked as a dollop and still yields an options object.
            Page(PlfElement("plf-banner", "o", "{\"class\":\"k\",\"count\":\"3\",\"time\":\"1.5m\",\"wait\":\"2s\",\"noclose\":\"true\",\"cover\":\"false\",\"item\":\"null\",\"width\":\"120\"}")
                + "<div class='plf-banner' id='plain'>x</div>");
            var opts = Dollop.GetOpts("#o");
            Assert.Equal("k", opts.className);
            Assert.Equal(3, opts.count);
            Assert.Equal(90000, opts.time);
            Assert.Equal(2000, opts.wait);
            Assert.True(opts.noclose);
            Assert.False(opts.cover);
            Assert.Null(opts.item);
            Assert.Equal(120, opts.width);
            Assert.True(El("#plain").Is(Dollop.DotDollopKey));
            Assert.NotNull(Dollop.GetOpts("#plain"));
        }

        [Theory]
        [InlineData("2s", 2000)]
        [InlineData("1.5m", 90000)]
        [InlineData("700", 700)]
        public void TimeReadsSecondsMinutesAndMs(string time, int ms)
        {
            // s means seconds, m means minutes and a bare number means milliseconds, so 1.5m is
            // 1.5 x 60000 = 90000.
            Assert.Equal(ms, WpOptions.Time(time));
        }

        [Fact]
        public void ReScrobbleBuildsTheDollopsOfContentAddedLater()
        {
            Page("<div id='later'></div>");
            // Markup added after load has no dollop until ReScrobble scans its container; its
            // script now then shows it within one advance.
            El("#later").Html(PlfElement("plf-balloon", "b", "{\"content\":\"Late\",\"script\":\"now\"}"));
            Dollop.ReScrobble(El("#later"));
            Browser.Advance(10);
            Assert.True(Visible("#b"));
        }

        [Fact]
        public void TimedTriggersShowAndCloseTheirDollops()
        {
            Page(PlfElement("plf-banner", "delay", "{\"script\":\"delay\",\"time\":\"1s\"}")
                + PlfElement("plf-banner", "showfor", "{\"script\":\"showfor:500\"}")
                + "<textarea id='t'>one</textarea>"
                + PlfElement("plf-banner", "idle", "{\"script\":\"idle\",\"item\":\"#t\",\"time\":\"300\",\"max\":\"1\"}"));
            int shown = 0;
            Dollop.GetDollop("#idle").OnDisplay.Add(() => shown++);
            // showfor is up by 260 ms and gone by 1110 ms. After the keyup at 260 ms, idle (300
            // ms) is still hidden at 510 ms, and so is delay (1 s). By 1110 ms both are shown. max
            // 1 keeps OnDisplay at one call through another 500 ms.
            Browser.Advance(250);
            Assert.True(Visible("#showfor"));
            El("#t").Trigger("keyup");
            Browser.Advance(250);
            Assert.False(Visible("#delay"));
            Assert.False(Visible("#idle"));
            Browser.Advance(600);
            Assert.True(Visible("#delay"));
            Assert.True(Visible("#idle"));
            Assert.False(Visible("#showfor"));
            Browser.Advance(500);
            Assert.Equal(1, shown);
        }

        [Fact]
        public void UserTriggersShowTheirDollops()
        {
            Page("<button id='go'>go</button><textarea id='t'>a\nb\n</textarea>"
                + PlfElement("plf-banner", "enter", "{\"script\":\"mouseenter\",\"item\":\"this\"}")
                + PlfElement("plf-banner", "over", "{\"script\":\"mouseover\",\"item\":\"#go\"}")
                + PlfElement("plf-banner", "lines", "{\"script\":\"lines\",\"item\":\"#t\",\"count\":\"2\"}")
                + PlfElement("plf-banner", "button", "{\"script\":\"button\",\"item\":\"#go\"}")
                + PlfElement("plf-banner", "leave", "{\"script\":\"mouseleave\",\"item\":\"#go\"}"));
            // #leave is shown first so the mouseleave from #go has something to close. item this
            // ties mouseenter to the dollop itself, and the two newlines in the textarea meet
            // count 2 on keyup. A click on #go shows #button only after a delay, while mouseleave
            // closes #over and #leave.
            Dollop.GetDollop("#leave").Display();
            El("#enter").Trigger("mouseenter");
            El("#go").Trigger("mouseenter");
            El("#t").Trigger("keyup");
            Assert.True(Visible("#enter") && Visible("#over") && Visible("#lines") && Visible("#leave"));
            Assert.False(Visible("#button"));
            El("#go").Trigger("click").Trigger("mouseleave");
            Browser.Advance(300);
            Assert.True(Visible("#button"));
            Assert.False(Visible("#over") || Visible("#leave"));
        }

        [Fact]
        public void DisplayAppliesItsOptionsAndRunsTheDisplayAndCloseActions()
        {
            string shown = null, closed = null;
            Dollop.AddAction("shown", d => shown = d.Opts.content);
            Dollop.AddAction("closed", d => closed = d.Opts.content);
            Page("<div style='position:absolute;top:10px;left:20px'>" + PlfElement("plf-banner", "d",
                "{\"content\":\"Hi\",\"style\":\"color:red\",\"top\":\"5\",\"left\":\"7\",\"width\":\"200\",\"height\":\"50\",\"title\":\"T\","
                + "\"link\":\"http://x.test/\",\"ondisplay\":\"shown\",\"onclose\":\"closed\"}") + "</div>"
                + PlfElement("plf-banner", "h", "{\"content\":\"Hidden\",\"hide\":\"true\"}"));
            var dollop = Dollop.GetDollop("#d");
            Assert.Equal("Hi", El("#d").GetHtml());
            Assert.Equal("T", El("#d").GetAttribute("title"));
            // top and left are relative to the positioned parent at 10,20, so 10+5 = 15 and 20+7 =
            // 27.
            Assert.Equal(new[] { 15, 27, 200, 50 }, new[] { El("#d").GetOffset().Top, El("#d").GetOffset().Left, El("#d").GetWidth(), El("#d").GetHeight() });
            Assert.Contains("color: rgba(255, 0, 0, 1)", El("#d").GetAttribute("style"));
            Assert.False(Visible("#h"));
            // The click follows link, and the ondisplay action has already run with this dollop's
            // content.
            El("#d").Trigger("click");
            Assert.Equal("http://x.test/", Window.Location.Href);
            Assert.Equal("Hi", shown);
            // Close takes about 250 ms: the dollop is still visible right away and hidden
            // afterwards, and by then onclose has run.
            dollop.Close();
            Assert.True(Visible("#d"));
            Browser.Advance(250);
            Assert.False(Visible("#d"));
            Assert.Equal("Hi", closed);
        }

        [Fact]
        public void XButtonRunsOnxWhenSetElseCloses()
        {
            string onx = null;
            Dollop.AddAction("onx", d => onx = d.Opts.content);
            Page(PlfElement("plf-balloon", "x", "{\"content\":\"X\",\"script\":\"now\",\"onx\":\"onx\"}")
                + PlfElement("plf-balloon", "c", "{\"content\":\"C\",\"script\":\"now\"}"));
            // With onx set, the X runs that action instead of closing; without it, the X closes
            // the dollop.
            El("#x .PopupCloser").Trigger("click");
            El("#c .PopupCloser").Trigger("click");
            Browser.Advance(250);
            Assert.Equal("X", onx);
            Assert.True(Visible("#x"));
            Assert.False(Visible("#c"));
        }

        [Fact]
        public void ASingletonClosesTheOtherVisibleSingletons()
        {
            // Popups are singletons, so showing p2 through its button closes p1.
            Page(PlfElement("plf-popup", "p1", "{\"content\":\"1\",\"script\":\"now\"}") + PlfElement("plf-popup", "p2", "{\"content\":\"2\",\"script\":\"button\",\"item\":\"#go\"}") + "<b id='go'>go</b>");
            El("#go").Trigger("click");
            Browser.Advance(250);
            Assert.False(Visible("#p1"));
            Assert.True(Visible("#p2"));
        }

        [Fact]
        public void ActionsAndClickersRunByNameAndAnUnknownNameIsLogged()
        {
            Page(PlfElement("plf-banner", "a", "{\"content\":\"<i id=in>in</i>\"}"));
            Dollop ran = null;
            jQueryEvent clicked = null;
            Dollop.AddAction("Act", d => ran = d);
            Dollop.AddClicker("Clk", e => clicked = e);
            var dollop = Dollop.GetDollop(El("#in"));
            // Names match regardless of case: Act runs for act and Clk for clk. GetDollop finds
            // the enclosing dollop from an inner element. Unknown names are written to standard
            // error, which is captured here and then restored.
            dollop.DoAction("act");
            Dollop.DoClickEvent("clk", new jQueryEvent());
            var error = new StringWriter();
            Console.SetError(error);
            dollop.DoAction("nothing");
            Dollop.DoClickEvent("nothing", null);
            Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
            Browser.Advance(10);
            Assert.Same(dollop, ran);
            Assert.NotNull(clicked);
            Assert.Contains("Action [nothing] is not registered", error.ToString());
            Assert.Contains("Click event [nothing] is not registered", error.ToString());
            // From an inner element, KeyOpts and GetOpts return the dollop's own options object,
            // and KeyElement returns the outer element.
            Assert.Same(dollop.Opts, Dollop.KeyOpts(El("#in")));
            Assert.Same(dollop.Opts, Dollop.GetOpts(El("#in")));
            Assert.Equal("a", Dollop.KeyElement(El("#in")).GetAttribute("id"));
        }

        [Fact]
        public void FocusTrackingMarksFocusKeysAndBlur()
        {
            Page("<input type='text' id='i'>");
            Dollop.MarkKeyInput(El("#i"));
            Browser.Advance(100);
            // Times are clock milliseconds. focusin records the input in HasFocus and sets
            // FocusTime, with KeyTime and MouseTime set to the same value. A keydown 100 ms later
            // moves KeyTime to FocusTime + 100, and focusout empties HasFocus.
            El("#i").Trigger("focusin");
            int focused = Dollop.FocusTime;
            Assert.Equal("INPUT", Dollop.HasFocus[0].TagName);
            Assert.Equal(focused, Dollop.KeyTime);
            Assert.Equal(focused, Dollop.MouseTime);
            Browser.Advance(100);
            El("#i").Trigger("keydown");
            Assert.Equal(focused + 100, Dollop.KeyTime);
            El("#i").Trigger("focusout");
            Assert.Equal(0, Dollop.HasFocus.Length);
        }

        [Fact]
        public void ClosedSignStopsTheDollopsUnlessNotClosedIsStored()
        {
            Page("");
            // A stored NotClosed keeps ClosedSign from acting. Once it is removed, the sign shows
            // with one glass, and dollops scanned afterwards are not built.
            Window.LocalStorage["NotClosed"] = "true";
            Grass.ClosedSign();
            Window.LocalStorage.Remove("NotClosed");
            Assert.Equal(0, El(".ClusterGlass").Length);
            Grass.ClosedSign();
            Assert.Contains("Closed for maintenance", Browser.Html);
            Assert.Equal(1, El(".ClusterGlass").Length);
            El("body").Append(jQuery.FromHtml(PlfElement("plf-balloon", "b", "{\"content\":\"Hello\",\"script\":\"now\"}")));
            Dollop.ReScrobble(El("body"));
            Browser.Advance(10);
            Assert.False(El("#b").Is(Dollop.DotDollopKey));
        }
    }
}

/*
 * Checks each widget kind built from plf elements on a fresh page: how it shows, where it sits,
 * its X button and close behaviour, and the helpers that create widgets from code. Positions are
 * page offsets compared against the fixed Target box, and all timing comes from Browser.Advance.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.IO;
using jQueryApi;
using Xunit;
using static ElneLix.Tests.Host;

namespace ElneLix.Tests
{
    // Popup, Banner, Button, Balloon, Expando, Quote, Social, Output and Transcribe.
    public class WidgetTests
    {
        private const string Target = "<div id='t' style='position:absolute;top:100px;left:200px;width:100px;height:50px'></div>";

        [Fact]
        public void PopupShowsOnlyThroughItsScriptWithGlassAndGoesToNextOnClose()
        {
            // The popup starts inside #in but is expected to end up directly under body. cover
            // adds one glass, and next names the popup to show after this one closes.
            Page("<div id='in'>" + PlfElement("plf-popup", "p", "{\"content\":\"P\",\"script\":\"now\",\"cover\":\"true\",\"next\":\"#n\"}") + "</div>"
                + PlfElement("plf-popup", "n", "{\"content\":\"N\"}"));
            Assert.True(Visible("#p") && El("#p").Is(".AboveGlass"));
            Assert.Equal(1, El("body > #p.PlayFlowPopup").Length);
            Assert.Equal(1, El(".ClusterGlass").Length);
            Assert.False(Visible("#n"));
            // Closing removes the glass at once, but #n appears only between 200 and 220 ms after
            // the click.
            El("#p .PopupCloser").Trigger("click");
            Assert.Equal(0, El(".ClusterGlass").Length);
            Browser.Advance(200);
            Assert.False(Visible("#n"));
            Browser.Advance(20);
            Assert.True(Visible("#n"));
            Assert.False(Visible("#p"));
        }

        /// <summary>
        /// The popup is 60x40, and Target spans 200 to 300 across and 100 to 150 down. centerto:#t
        /// centers on the middle of the target (250,125): left 250-30=220, top 125-20=105.
        /// centertopof with offset 0 10 keeps left at 220 and puts the top at the target's top plus
        /// 10, which is 110. left:#t puts the popup's right edge at the target's left, 200-60=140,
        /// with top 100. The explicit form puts the popup's left top at the target's right bottom
        /// (300,150) plus 5 5, giving 305,155.
        /// </summary>
        [Theory]
        [InlineData("center", 364, 482)]
        [InlineData("centerto:#t", 105, 220)]
        [InlineData("centertopof:#t:0 10", 110, 220)]
        [InlineData("left:#t", 100, 140)]
        [InlineData("aboveright:#t", 50, 270)]
        [InlineData("aboveleft:#t", 50, 170)]
        [InlineData("belowright:#t", 160, 270)]
        [InlineData("belowleft:#t", 160, 170)]
        [InlineData("left top:right bottom:#t:5 5", 155, 305)]
        public void PopupAlignPlacesItByJQueryUiRules(string align, int top, int left)
        {
            Page(Target + PlfElement("plf-popup", "p", "{\"script\":\"now\",\"noclose\":\"true\",\"style\":\"width:60px;height:40px\",\"align\":\"" + align + "\"}"));
            Assert.Equal(new[] { top, left }, new[] { El("#p").GetOffset().Top, El("#p").GetOffset().Left });
            Assert.Equal(0, El("#p .PopupCloser").Length);
        }

        [Fact]
        public void ClosePopupClickerAndMessagesWorkFromADollopInsideThePopup()
        {
            Page(PlfElement("plf-popup", "p", "{\"script\":\"now\",\"cover\":\"true\"}", PlfElement("plf-button", "b", "{\"content\":\"Save\"}")));
            // The event's target is the face of a button dollop nested inside the popup. ShowMsg,
            // ClearMsg and the ClosePopup clicker are expected to find the enclosing popup from
            // it, and the message goes just before the button's wrapper.
            var e = new jQueryEvent { Target = El("#p .btn-face")[0] };
            Popup.ShowMsg(e, "Saved");
            Assert.Equal("Saved", El("#p .PlayFlowPopupMsg + .playflow-wrapper").Prev().GetHtml());
            Popup.ClearMsg(e);
            Assert.Equal(0, El(".PlayFlowPopupMsg").Length);
            Dollop.DoClickEvent("ClosePopup", e);
            Browser.Advance(250);
            Assert.False(Visible("#p"));
            Assert.Equal(0, El(".ClusterGlass").Length);
        }

        [Fact]
        public void BannerShowsFromThePageAndByCreate()
        {
            Page(PlfElement("plf-banner", "b", "{\"content\":\"Welcome\"}"));
            // Create takes a setter for the options and is expected to add a banner under body
            // carrying the given class.
            new Banner().Create(o => { o.content = "Made"; o.className = "mine"; });
            Assert.True(Visible("#b"));
            Assert.Equal("Welcome", El("#b").GetHtml());
            Assert.True(Visible("body > .dollop-banner.mine"));
            Assert.Equal("Made", El(".dollop-banner").GetHtml());
        }

        [Fact]
        public void ButtonBuildsItsFaceAndClicksDisablesAndIsCreated()
        {
            jQueryEvent clicked = null;
            Dollop.AddClicker("press", e => clicked = e);
            Page("<div id='box'></div>" + PlfElement("plf-button", "b", "{\"content\":\"Go\",\"basic\":\"true\",\"center\":\"true\",\"height\":\"40\",\"click\":\"press\"}"));
            Assert.Equal("Go", El("#b.playflow-wrapper .playflow-centerer button.btn-face.PlayFlowBtn").GetHtml());
            // center wraps the button in a div with align=center, which with #box makes two div
            // children of body. Disable is expected to add a third, and Enable removes it again.
            Assert.Equal(1, El("div[align=center] > #b").Length);
            Assert.Contains("text-align: center", El("#b .playflow-centerer").GetAttribute("style"));
            Assert.Equal(40, El("#b").GetHeight());
            El("#b .btn-face").Trigger("click");
            Assert.Equal("BUTTON", clicked.Target.TagName);
            var button = (Button)Dollop.GetDollop("#b");
            button.Disable("Wait");
            Assert.Equal("Wait", El("#b .btn-face").GetHtml());
            Assert.Equal(3, El("body > div").Length);
            button.Enable("Go");
            Assert.Equal(2, El("body > div").Length);
            new Button().Create(o => o.content = "New").ApnTo(El("#box"));
            Assert.Equal("New", El("#box .dollop-button .btn-face").GetHtml());
        }

        [Fact]
        public void BalloonAndExpandoHaveAnXButtonUnlessNoclose()
        {
            Page(PlfElement("plf-balloon", "b", "{\"content\":\"B\",\"noclose\":\"true\"}") + PlfElement("plf-expando", "e", "{\"content\":\"E\"}"));
            Assert.True(Visible("#b") && Visible("#e"));
            Assert.Equal(0, El("#b .PopupCloser").Length);
            El("#e .PopupCloser").Trigger("click");
            Browser.Advance(250);
            Assert.False(Visible("#e"));
        }

        [Fact]
        public void QuoteShowsARandomLineWithItsAuthorAndRotates()
        {
            // Each paragraph is one quote, and the text after ' -- ' becomes the author in a
            // floated div. The shown span is replaced between 24 s and 25 s.
            Page(PlfElement("plf-quote", "q", "{\"content\":\"<p>One -- A</p><p>Two -- B</p>\"}"));
            Assert.Matches("^(One|Two) <br><div style=\"clear:both;float:right;\">-- +(A|B)</div>", El("#q > span").GetHtml());
            El("#q > span").AddClass("old");
            Browser.Advance(24000);
            Assert.Equal(1, El("#q > span.old").Length);
            Browser.Advance(1000);
            Assert.True(Visible("#q"));
            Assert.Equal(0, El("#q > span.old").Length);
            // Without spaces around the dashes, only the last -- splits: Rock--and--roll--Anon
            // gives the text Rock--and--roll and the author Anon.
            Page(PlfElement("plf-quote", "r", "{\"content\":\"Rock--and--roll--Anon\"}"));
            Assert.StartsWith("Rock--and--roll<br><div style=\"clear:both;float:right;\">-- Anon</div>", El("#r > span").GetHtml());
        }

        [Fact]
        public void SocialHasLineLikeAndCommentsForThePageAndFacebookOnce()
        {
            Page(PlfElement("plf-social", "s", "{}") + PlfElement("plf-social", "n", "{\"noline\":\"true\",\"nocomments\":\"true\"}"));
            // #s gets a rule, a like and comments, each tied to the page URL, while #n, with
            // noline and nocomments, keeps only the like. The Facebook SDK script is added once
            // for both.
            Assert.Equal(3, El("#s").Find("hr, .fb-like[data-href='" + Url + "blog/a-page/'], .fb-comments[data-href='" + Url + "blog/a-page/']").Length);
            Assert.Equal(1, El("#n").Find("hr, .fb-like, .fb-comments").Length);
            Assert.Equal(1, El("#n .fb-like").Length);
            Assert.Equal(1, El("#facebook-jssdk").Length);
            // After the URL changes, Display is expected to set data-href to the new URL,
            // apostrophe included.
            Window.Location.Href = Url + "blog/a-page/?q=it's";
            Dollop.GetDollop("#n").Display();
            Assert.Equal(Window.Location.Href, El("#n .fb-like").GetAttribute("data-href"));
        }

        [Fact]
        public void OutputShowsALocalOrSessionValue()
        {
            // The values are stored before Page runs, so they exist when the outputs are built.
            Window.LocalStorage["greeting"] = "Hi";
            Window.SessionStorage["visit"] = "Again";
            Page(PlfElement("plf-output", "l", "{\"type\":\"local\",\"item\":\"greeting\"}") + PlfElement("plf-output", "s", "{\"type\":\"session\",\"item\":\"visit\"}"));
            Assert.Equal("Hi", El("span#l").GetHtml());
            Assert.Equal("Again", El("span#s").GetHtml());
        }

        [Fact]
        public void TranscribeSplitsLinesAndParagraphs()
        {
            // p, br and line breaks split lines, curly quotes become straight and blank lines are
            // dropped, so Lines and FillListFromString both give five lines; the trailing [break]
            // adds none. Paragraphs splits at [break], trims and drops empty parts, so ' a [break]
            // [break]b c' gives a and b c.
            const string text = "<p>One</p><p>\u201cTwo\u201d</p>Three<br>Four<br/>\r\n\nFive";
            var expected = new List<string> { "One", "\"Two\"", "Three", "Four", "Five" };
            Assert.Equal(expected, new Transcribe(text + "[break]").Lines());
            var list = new List<string>();
            Wp.FillListFromString(list, text);
            Assert.Equal(expected, list);
            Assert.Equal(new List<string> { "a", "b c" }, new Transcribe(" a [break] [break]b c").Paragraphs());
            var error = new StringWriter();
            Console.SetError(error);
            // Empty text is expected to write an error to standard error.
            new Transcribe("");
            Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
            Assert.Contains("PnPageFlow.Transcribe text empty", error.ToString());
        }
    }
}

/*
 * Covers the slide window, WpUtil's position and polling helpers, and Gaw stepping with a PhpComm.
 * Slides builds a 420 px window of four list items with a 1000 ms automatic advance. The scroll
 * checks read SlideOuter's scrollLeft, which sits at 200 times the slide index, so slide 2 is at
 * 400.
 */
using System.Html;
using jQueryApi;
using Xunit;
using static ElneLix.Tests.Host;

namespace ElneLix.Tests
{
    // SlideWindow with BelriniaSlides, WpUtil, and Gaw with PhpComm.
    public class UtilityTests
    {
        private static SlideWindow Slides(System.Action<SlideWindow> fn)
        {
            Page("<div id='sw' style='width:420px'></div>");
            // fn runs inside the Init callback after Items and AutomateTime are set, so a test can
            // override them or set Slide and NoArrows in the same place.
            var slides = new SlideWindow().Init(El("#sw"), w =>
            {
                w.Items = BelriniaSlides.GetSlidesFromString("<ul><li>A</li><li>B</li><li><div class='plf-banner' id='in'>C</div></li><li>D</li></ul>");
                w.AutomateTime = 1000;
                fn(w);
            });
            Browser.Advance(10);
            return slides;
        }

        [Fact]
        public void SlideWindowBuildsSlotsAndAutoAdvancesAndWraps()
        {
            var slides = Slides(w => { });
            Assert.Equal(4, El("#sw .SlideSlot").Length);
            Assert.Equal(200, El("#sw .SlideSlot").GetWidth());
            Assert.True(El("#in").Is(".BelriniaDollop"));
            Assert.False(Visible("#sw .SlideLeft"));
            Assert.True(Visible("#sw .SlideRight"));
            // 1400 ms covers the 1000 ms automatic step plus the scroll. From the last slide the
            // next step wraps back to 0, and the right arrow is hidden on the last slide.
            Browser.Advance(1400);
            Assert.Equal(200, El("#sw .SlideOuter").GetScrollLeft());
            Assert.True(Visible("#sw .SlideLeft"));
            Browser.Advance(1000);
            Assert.Equal(400, El("#sw .SlideOuter").GetScrollLeft());
            Assert.False(Visible("#sw .SlideRight"));
            Browser.Advance(1000);
            Assert.Equal(0, El("#sw .SlideOuter").GetScrollLeft());
            slides.ShowSlide(1);
            Assert.Equal(200, El("#sw .SlideOuter").GetScrollLeft());
        }

        [Fact]
        public void SlideWindowArrowsAndMouseScroll()
        {
            Slides(w => w.Slide = 1);
            Assert.Equal(200, El("#sw .SlideOuter").GetScrollLeft());
            El("#sw .SlideRight").Trigger("click");
            Browser.Advance(400);
            Assert.Equal(400, El("#sw .SlideOuter").GetScrollLeft());
            El("#sw .SlideLeft").Trigger("click");
            Browser.Advance(400);
            Assert.Equal(200, El("#sw .SlideOuter").GetScrollLeft());
            bool eyesOff = false;
            El("body").Bind(SlideWindow.EyesOffCmd, e => eyesOff = true);
            // Hovering is expected to signal EyesOffCmd on body and to map the mouse x onto the
            // scroll: pageX 300 gives 380 and pageX 100 gives 20. The automatic advance then stays
            // stopped, so 5000 ms later the scroll is still 20.
            El("#sw").Trigger(new jQueryEvent { Type = "mouseenter", PageX = 300 });
            Browser.Advance(400);
            Assert.True(eyesOff);
            Assert.Equal(380, El("#sw .SlideOuter").GetScrollLeft());
            El("#sw").Trigger(new jQueryEvent { Type = "mousemove", PageX = 100 });
            Assert.Equal(20, El("#sw .SlideOuter").GetScrollLeft());
            Browser.Advance(5000);
            Assert.Equal(20, El("#sw .SlideOuter").GetScrollLeft());
        }

        [Fact]
        public void SlideWindowWithoutArrowsHidesThem()
        {
            Slides(w => w.NoArrows = true);
            Assert.False(Visible("#sw .SlideLeft") || Visible("#sw .SlideRight"));
        }

        [Fact]
        public void WpUtilReadsCopiesAndWaitsForElementsAndFields()
        {
            // #a sits at 5,7 inside #p at 50,60. GetPosition gives 5,7 relative to the parent, and
            // CopyPosition puts #b, a child of body, at page offset 5,7.
            Page("<div id='p' style='position:absolute;top:50px;left:60px'><div id='a' style='position:absolute;top:5px;left:7px'></div></div><div id='b'></div>");
            var pos = WpUtil.GetPosition(El("#a"));
            Assert.Equal(new[] { 5, 7 }, new[] { pos.Top, pos.Left });
            WpUtil.CopyPosition(El("#a"), El("#b"));
            Assert.Equal(new[] { 5, 7 }, new[] { El("#b").GetOffset().Top, El("#b").GetOffset().Left });
            jQueryObject found = null, never = null;
            bool set = false;
            var o = new System.Dictionary();
            // ForElement and ForObject poll: .late and the name key appear after 100 ms and are
            // seen within 11 ms. .never is added only after 11 s, and the watch is expected to
            // have stopped by then, so it is never reported.
            WpUtil.ForElement(".late", el => found = el);
            WpUtil.ForElement(".never", el => never = el);
            WpUtil.ForObject(o, "name", () => set = true);
            Browser.Advance(100);
            Assert.Null(found);
            El("body").Append(jQuery.FromHtml("<i class='late'/>"));
            o["name"] = "x";
            Browser.Advance(11);
            Assert.Equal(1, found.Length);
            Assert.True(set);
            Browser.Advance(11000);
            El("body").Append(jQuery.FromHtml("<i class='never'/>"));
            Browser.Advance(100);
            Assert.Null(never);
        }

        [Fact]
        public void GawRunsAPhpCommStepAndGoesOn()
        {
            var comm = PhpComm.NewPhpComm;
            PhpComm seen = null;
            bool after = false;
            var gaw = new Gaw();
            // Every step calls Done at once, so Commit runs the whole chain synchronously; the
            // four-argument AddAw returns the same Gaw, so calls can be chained.
            gaw.AddAw((aw, p) => { seen = p; aw.Done(); }, comm);
            Assert.Same(gaw, gaw.AddAw((aw, a, b, c) => aw.Done(), 1, 2, 3));
            gaw.AddDx(aw => after = true).Commit();
            Assert.Same(comm, seen);
            Assert.True(after);
        }
    }
}

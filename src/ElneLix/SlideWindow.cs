/*
 * Builds a horizontally scrolling strip of slots, one per BelriniaSlideItem, with left and right
 * arrows, mouse-driven scrolling and a timed advance. Create attaches the element, adds the CSS
 * and lets the caller set options through optFn. Dispatch then builds the markup from those
 * options, which is why Init calls them in that order. The sizes are measured in a deferred
 * callback, which also wires the mouse handlers, sets the arrows and starts the timer. The arrow,
 * mouse and timer paths all share the wrapper's scroll position, _maxScroll and _mouseOver.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Linq;
using Nsb;
using Nsb.Classes;
using jQueryApi;

namespace ElneLix
{
    public class SlideWindow : Actor
    {
        public List<BelriniaSlideItem> Items;
        public int SlotWidth;
        public int Width;
        public int Slots;
        public string Style;
        public bool NoScroll;
        public bool NoArrows;
        public bool NoAutomate;
        /// <summary>
        /// Dead zone, in pixels, at each end of the mouse-to-scroll mapping in ScrollTo, so cursor
        /// positions close to the left edge map to a scroll of 0.
        /// </summary>
        public int InactiveMargin= 160;
        public int AutomateTime = 7000; //7 seconds unless overridden by options
        /// <summary>
        /// Slot index to jump to once setup is done; 0 leaves the start in view.
        /// </summary>
        public int Slide;

        public const string ClassCss = @"
div.SlideWindow {
    position: relative;
    padding: 8px 10px;
    vertical-align: top;
}
div.SlideWindow div.SlideOuter {
    position: relative;
    overflow: hidden;
    white-space: nowrap;
    width: 100%;
    height: 100%;
    margin: 0;
    padding: 0;
	-webkit-border-radius: 20px;
	-moz-border-radius: 20px;
	border-radius: 20px;
    vertical-align: top;
}
div.SlideWindow div.SlideInner {
    display: inline-block;
	-webkit-border-radius: 20px;
	-moz-border-radius: 20px;
	border-radius: 20px;
    vertical-align: top;
}
div.SlideWindow div.SlideSlot {
    display: inline-block;
    position: relative;
    vertical-align: top;
    text-align: center;
    margin: 5px 0;
    padding: 0;
}
div.SlideWindow div.SlideSlot > a {
    display: inline-block;
    text-decoration: none;
    margin: 0;
    padding: 0;
}
div.SlideWindow a > img {
}
div.SlideWindow a.SlideLeft, div.SlideWindow a.SlideRight {
    display: block;
    position: absolute;
    width: 40px;
    vertical-align: middle;
    text-align: center;
    color: #e6d560;
    font-weight: bold;
    font-size: 32pt;
    opacity: 0.75;
    line-height: 216px;
    top: 0;
    bottom: 0;
    cursor: default;
    text-shadow: 0.1em 0.1em 0.2em black
}
div.SlideWindow a.SlideLeft {
    left: 0;
    text-align: right;
}
div.SlideWindow a.SlideRight {
    right: 0;
    text-align: left;
}
        ";

        #region Private Local Members
        private int _automaterTmr;
        private jQueryObject _wrapper;
        private jQueryObject _bar;
        private jQueryObject _lefter;
        private jQueryObject _righter;
        private int _wrapperWidth;
        /// <summary>
        /// The strip width plus twice InactiveMargin; only ScrollTo's mapping uses it.
        /// </summary>
        private int _barWidth;
        private int _barHeight;
        /// <summary>
        /// The largest useful scrollLeft, which is the strip width minus the visible width; the
        /// arrows and the automatic wrap compare against it.
        /// </summary>
        private int _maxScroll;
        /// <summary>
        /// True while the mouse is inside the element; timed slides are skipped then.
        /// </summary>
        private bool _mouseOver;
        #endregion

        public virtual SlideWindow Create(jQueryObject el, Action<SlideWindow> optFn)
        {
            Css.AddStyleOnce(typeof(SlideWindow).FullName, ClassCss);
            this.Element = el;
            this.Element.AddClass("SlideWindow");
            // optFn runs after Element is set, so it can read Element, and before Dispatch reads
            // the options.
            optFn(this);
            return this;
        }

        public const string EyesOffCmd = "EyesOff";

        public virtual SlideWindow Dispatch()
        {
            Css.AddStyleOnce(Style);
            Width = (Width > 0) ? Width : this.Element.GetWidth();
            // The 20 px taken off equals the 10 px left plus 10 px right padding in ClassCss.
            Width -= 20;//fudge
            Slots = (Slots > 0) ? Slots : 2;
            this.Element.CSS(new
            {
                width = Width,
            });
            _wrapper = jQuery.FromHtml(@"<div class='SlideOuter'/>").AppendTo(this.Element);
            _bar = jQuery.FromHtml(@"<div class='SlideInner'/>").AppendTo(_wrapper);
            _lefter = jQuery.FromHtml(@"<a class='SlideLeft'>&lt;</a>").AppendTo(this.Element).Click(e => SlideLeft(e));
            _righter = jQuery.FromHtml(@"<a class='SlideRight'>&gt;</a>").AppendTo(this.Element).Click(SlideRight);
            _wrapperWidth = _wrapper.GetWidth();
            // Without an explicit SlotWidth, the visible width is shared by Slots slots (default
            // 2); for example, 600 / 2 gives 300.
            SlotWidth = (SlotWidth > 0) ? SlotWidth : _wrapperWidth / Slots;
            foreach (BelriniaSlideItem item in Items)
            {
                jQueryObject slot = jQuery.FromHtml(@"<div class='SlideSlot'/>").AppendTo(_bar);
                var cq = slot.CSS(new { width = SlotWidth }).Html(item.content);
                Dollop.ReScrobble(cq);
            }
            // The sizes are read inside the deferred callback, after all the slots have been
            // appended to the strip.
            Defer(() => {
                // For example, a 1200 px strip with the default 160 margin gives _barWidth 1520,
                // and in a 600 px wrapper it gives _maxScroll 600.
                _barWidth = _bar.GetOuterWidth() + 2 * InactiveMargin;  //a window's width + twice the magic margin.
                _maxScroll = _bar.GetOuterWidth() - _wrapperWidth;      //maximum scroll left for the inner window
                _barHeight = _bar.GetOuterHeight();
                if (!NoArrows)
                {
                    // The arrow line height is set to the strip height so the glyphs sit centred,
                    // replacing the 216px from ClassCss.
                    var css = new Dictionary("line-height", _barHeight + "px");
                    _lefter.CSS(css);
                    _righter.CSS(css);
                }
                if (!NoScroll)
                {
                    this.Element.Bind("mouseenter", e => {
                        this._mouseOver = true;
                        // Drops any tracking handler from an earlier visit before gliding to the
                        // cursor; MouseMove runs when the 400 ms glide completes and starts live
                        // tracking.
                        this.Element.Unbind("mousemove");
                        BlingOff();
                        ScrollTo(e.PageX, MouseMove);
                    }).Bind("mouseleave", e=> {
                        this._mouseOver = false;
                        this.Element.Unbind("mousemove");
                        ReAutomate();
                    });
                }
                // At position 0 the left arrow is hidden, and the right arrow shows only if the
                // strip overflows.
                ShowHideBtns(0);
                ReAutomate();
                if (Slide > 0)
                    ShowSlide(Slide);
            });
            return this;
        }

        public virtual SlideWindow Init(jQueryObject el, Action<SlideWindow> optFn)
        {
            Create(el, optFn);
            return Dispatch();
        }
        private void MouseMove()
        {
            // Unbinding first keeps a single mousemove handler, and live moves set scrollLeft
            // directly without animating.
            this.Element.Unbind("mousemove").Bind("mousemove", e=>{
                ScrollTo(e.PageX, null);
            });
            ReAutomate();
        }
        private void ScrollTo(int pageX, Action fn)
        {
            var off = _wrapper.GetOffset();
            // The cursor's x inside the wrapper is stretched over _barWidth minus the visible
            // width and shifted left by InactiveMargin. For example, with a 600 wrapper, a 1520
            // _barWidth and a 160 margin, cursor 300 gives 300 × 920 / 600 − 160 = 300, while
            // cursors within about 104 px of the left edge give 0. Values past _maxScroll are held
            // back by the browser's scrollLeft range.
            int x = Math.Max((pageX - off.Left) * (_barWidth - _wrapperWidth) / _wrapperWidth - InactiveMargin, 0);
            if (fn != null)
                _wrapper.Stop().Animate(new Dictionary("scrollLeft", x), new
                {
                    duration = 400,
                    complete = fn
                });
            else
                _wrapper.ScrollLeft(x);
            // The arrows use the unclamped x, so the right arrow hides once x reaches _maxScroll.
            ShowHideBtns(x);
        }
        public SlideWindow ShowSlide(int slide)
        {
            // For example, slide 2 with 300 px slots scrolls to 600; the jump happens without
            // animation.
            int x = Number.ParseInt(slide * SlotWidth);
            _wrapper.ScrollLeft(x);
            return this;
        }
        public void ReAutomate()
        {
            // Clearing first keeps a single interval; with NoAutomate the old interval is still
            // cleared and no new one starts.
            Window.ClearInterval(_automaterTmr);
            if (!NoAutomate)
                _automaterTmr = Window.SetInterval(() => {
                    // Passing null marks the call as automatic, which lets SlideRight wrap back to
                    // the start.
                    if (!_mouseOver)
                        SlideRight(null);
                }, AutomateTime);
        }
        public void ShowHideBtns(int pos)
        {
            if (NoArrows)
            {
                _lefter.Hide(); _righter.Hide();
            }
            else
            {
                if (pos > 0) _lefter.Show(); else _lefter.Hide();
                if (pos < _maxScroll) _righter.Show(); else _righter.Hide();
            }
        }

        public void SlideLeft(jQueryEvent e)
        {
            // Moves one slot back, floored at 0; the arrows follow the target rather than the
            // animated position.
            int tgt = Math.Max(_wrapper.GetScrollLeft() - SlotWidth, 0);
            _wrapper.Stop().Animate(new Dictionary("scrollLeft", tgt), new
            {
                duration= 400
            });
            ShowHideBtns(tgt);
        }

        public void SlideRight(jQueryEvent e)
        {
            //for automatic (non event driven) slides, loop around when we get to the right most position
            if (e == null && _wrapper.GetScrollLeft() >= _maxScroll)
            {
                // On a normal page a pageX of 0 lies at or left of the wrapper, so ScrollTo clamps
                // to 0 and glides back. MouseMove then binds tracking and restarts the timer.
                ScrollTo(0, MouseMove);
                return;
            }
            // Snaps to the next slot boundary, for example SlotWidth 300 and scrollLeft 450 give
            // slot 1 and a target of 600. Number.ParseInt drops the fraction, and the +1 makes a
            // scrollLeft of 299 count as slot 1, so the strip moves on to 600 rather than to 300.
            int lslot = Number.ParseInt((_wrapper.GetScrollLeft() + 1) / SlotWidth);
            int tgt = (lslot * SlotWidth) + SlotWidth;
            _wrapper.Stop().Animate(new Dictionary("scrollLeft", tgt), new
            {
                duration = 400
            });
            ShowHideBtns(tgt);
        }

        public SlideWindow Show()
        {
            this.Element.Show();
            return this;
        }

        public void BlingOff()
        {
            try
            {
                // Errors thrown by EyesOff handlers are swallowed, so the mouseenter handler still
                // goes on to scroll.
                jQuery.FromElement(Document.Body).Trigger(EyesOffCmd);
            }
            catch { }
        }
    }
}

/*
 * Turns .plf-popup elements into popups and registers ClosePopup as a named click handler. On
 * display, the outer element is moved to the document body at the element's old page offset. It is
 * then placed with the Jewl plugin's Position call, using my/at/of settings taken from the align
 * option. The outer element carries the PlayFlowPopup class and holds the popup under DollopKey,
 * and ClosePopup and ClearMsg use that class as the KeyElement key. Display calls
 * Cluster.Hider(true) only when cover is set, while Close always calls Cluster.Hider(false) and
 * can chain to the Dollop of the element named by next.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Linq;
using System.Runtime.CompilerServices;
using Nsb;
using Nsb.Classes;
using jQueryApi;

namespace ElneLix
{
    public class Popup : Dollop
    {
        private const string ClassCss = @"
.dollop-popup {
	position: absolute;
	width: 60%;
	margin: 0;
	padding: 20px 30px;
	border: 5px solid forestgreen;
	-webkit-border-radius: 20px;
	-moz-border-radius: 20px;
	border-radius: 20px;
background: rgb(255,255,255);
background: -moz-linear-gradient(top,rgba(255,255,255,1) 0%,rgba(159,210,242,1) 100%);
background: -webkit-gradient(linear,left top,left bottom,color-stop(0%,rgba(255,255,255,1)),color-stop(100%,rgba(159,210,242,1)));
background: -webkit-linear-gradient(top,rgba(255,255,255,1) 0%,rgba(159,210,242,1) 100%);
background: -o-linear-gradient(top,rgba(255,255,255,1) 0%,rgba(159,210,242,1) 100%);
background: -ms-linear-gradient(top,rgba(255,255,255,1) 0%,rgba(159,210,242,1) 100%);
background: linear-gradient(to bottom,rgba(255,255,255,1) 0%,rgba(159,210,242,1) 100%);
	-moz-box-shadow: 2px 2px 10px 7px #777777;
	-webkit-box-shadow: 2px 2px 10px 7px #777777;
	box-shadow: 2px 2px 10px 7px #777777;
}

.PlayFlowPopupMsg {
    font-style: italic;
    color: blue;
}
        ";

        public const string DollopClass = "dollop-popup";
        private static Dictionary<string, Popup> _popups = new Dictionary<string, Popup>();

        static Popup()
        {
            Scrobble(".plf-popup", el => new Popup().WpSetFrom(el));
            // The handler registered as ClosePopup starts from the click target and closes the
            // popup that contains it.
            AddClicker("ClosePopup", ClosePopup);
        }
        public Popup()
        {
            FadeIn = 300;
            FadeOut = 200;
            // The stylesheet is passed under the key "Popup", which is the same for every
            // instance.
            Css.AddStyleOnce(typeof(Popup).Name, ClassCss);
            AddSingleton(this);
        }
        public override Dollop Display()
        {
            base.Display();
            if (!Opts.noclose)
                this.Element.Prepend(Closer(this.Element));
            this.Element.AddClass("AboveGlass");
            // The offset is read while the element is still in its original place, before the
            // outer element moves to the body, so a popup with no align option appears where the
            // element sat.
            var apos = this.Element.GetOffset();
            if (Opts.cover)
            {
                // Close reverses this with Cluster.Hider(false), and it does so whether or not
                // cover was set.
                Cluster.Hider(true);
            }
            OuterElement.CSS(new { position="absolute" }).AppendTo(Document.Body);
            OuterElement.CSS(new {top=apos.Top, left=apos.Left});
            // The PlayFlowPopup class and the DollopKey data are how ClosePopup and ClearMsg get
            // from a DOM element back to this popup.
            OuterElement.AddClass("PlayFlowPopup").Data(DollopKey, this);
            if (Opts.align != null)
            {
                // Appending ":::" guarantees at least four colon-separated fields, so info[1] to
                // info[3] always exist; for example, "centertopof:#hdr:0 20" splits into
                // "centertopof", "#hdr", "0 20" and empty strings.
                string[] info = (Opts.align + ":::").Split(":");
                string pos = info[0].Trim().ToLowerCase();
                // An empty second field falls back to Opts.item; for example, align "left" with
                // item "#nav" puts the popup's right top at #nav's left top.
                string item = (info[1] == "" ? Opts.item ?? "" : info[1]).Trim();
                string shw = (info[2] ?? "").Trim();
                switch (pos)
                {
                    case "center":
                        Inform.Debug("centering popup");
                        OuterElement.Plugin<Jewl>().Position(new
                        {
                            my = "center",
                            at = "center",
                            of = Window.Self
                        });
                        break;
                    case "centerto":
                        Inform.Debug("aligning popup to {0}", Opts.item);
                        OuterElement.Plugin<Jewl>().Position(new
                        {
                            my = "center",
                            at = "center",
                            of = jQuery.Select(item)
                        });
                        break;
                    // The third field becomes the offset here, for example "0 20" to drop the
                    // popup 20 pixels below the target's top.
                    case "centertopof":
                        Inform.Debug("aligning popup to {0}", Opts.item);
                        OuterElement.Plugin<Jewl>().Position(new
                        {
                            my = "center top",
                            at = "center top",
                            of = jQuery.Select(item),
                            offset = shw
                        });
                        break;
                    case "left":
                        OuterElement.Plugin<Jewl>().Position(new
                        {
                            my = "right top",
                            at = "left top",
                            of = jQuery.Select(item)
                        });
                        break;
                    // The fixed offsets "0 -10" and "0 10" in these four cases leave a 10-pixel
                    // gap above or below the target's corner.
                    case "aboveright":
                        OuterElement.Plugin<Jewl>().Position(new
                        {
                            my = "center bottom",
                            at = "right top",
                            of = jQuery.Select(item),
                            offset = "0 -10"
                        });
                        break;
                    case "aboveleft":
                        OuterElement.Plugin<Jewl>().Position(new
                        {
                            my = "center bottom",
                            at = "left top",
                            of = jQuery.Select(item),
                            offset = "0 -10"
                        });
                        break;
                    case "belowright":
                        OuterElement.Plugin<Jewl>().Position(new
                        {
                            my = "center top",
                            at = "right bottom",
                            of = jQuery.Select(item),
                            offset = "0 10"
                        });
                        break;
                    case "belowleft":
                        OuterElement.Plugin<Jewl>().Position(new
                        {
                            my = "center top",
                            at = "left bottom",
                            of = jQuery.Select(item),
                            offset = "0 10"
                        });
                        break;
                    // Any other first field is read as a raw my:at:selector:offset specification;
                    // for example, "left top:right bottom:#menu:5 0" sets my "left top", at "right
                    // bottom", of the first #menu element and offset "5 0". The offset is left out
                    // when it is blank, and my arrives lowercased.
                    default:
                        string offset = (info[3] ?? "").Trim();
                        var opts = new Dictionary();
                        opts["my"] = pos;
                        opts["at"] = item;
                        opts["of"] = jQuery.Select(shw)[0];
                        if (!string.IsNullOrEmpty(offset))
                            opts["offset"] = offset;
                        OuterElement.Plugin<Jewl>().Position(opts);
                        break;
                }
            }
            return this;
        }
        public override Dollop Dispatch()
        {
            // Runs DoScript only when a script option is given, and does not call base.Dispatch.
            if (Opts.script != null)
                DoScript();
            return this;
        }
        public override void Close()
        {
            Cluster.Hider(false);
            if (Opts.next != null)
            {
                // The next Dollop is read from the DollopKey data of the element that next selects
                // and is displayed after 210 ms, which is longer than the 200 ms FadeOut set in
                // the constructor, while base.Close below runs at once.
                Window.SetTimeout(() => {
                    var el = jQuery.Select(Opts.next);
                    var dol = (Dollop)el.GetDataValue(DollopKey);
                    dol.Display();
                }, 210);
            }
            base.Close();
        }

        [PreserveName, PreserveCase]
        public static void ClosePopup(jQueryEvent e)
        {
            // Uses the PlayFlowPopup key that Display puts on the outer element, then reads the
            // Popup stored there and closes it.
            jQueryObject el = Dollop.KeyElement(jQuery.FromElement(e.Target), "PlayFlowPopup");
            Popup c = (Popup)Dollop.GetDollop(el);
            c.Close();
        }

        public static void ShowMsg(jQueryEvent e, string msg)
        {
            // Called without a key, unlike ClosePopup and ClearMsg; the message div, with msg set
            // as its HTML, is inserted as a sibling just before the element found.
            jQueryObject el = Dollop.KeyElement(jQuery.FromElement(e.Target));
            el.Before(jQuery.FromHtml(@"<div class='PlayFlowPopupMsg'/>").Html(msg));
        }

        public static void ClearMsg(jQueryEvent e)
        {
            jQueryObject el = Dollop.KeyElement(jQuery.FromElement(e.Target), "PlayFlowPopup");
            // Removes every message div inside the popup found from the event target.
            el.Find(".PlayFlowPopupMsg").Remove();
        }
    }
}

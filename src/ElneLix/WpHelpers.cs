/*
 * Helpers for page content loaded from and saved to the server script WpPost.php and for option
 * sets read from page elements. The two Ajax helpers post JSON requests and report back through an
 * Await, storing the response in its Result before calling Done. Options reads a WpOptions from an
 * element's jQuery data or from a hidden JSON input, and WpOptions.Normalize then types the raw
 * values. FillListFromString turns HTML-ish text into trimmed lines, and Gaw adapts Await chaining
 * to PhpComm arguments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Serialization;
using jQueryApi;
using Nsb.Classes;
using Awaiter;
using Nsb;

namespace ElneLix {
    public static class Wp {
        public const string WpOptionsKey = "DollopOptions";

        public static void
            PutPageAw(Await awp, string page, string content) { PutPageAw(awp, page, content, null); }

        /// <summary>
        /// On error Done is still called but Result is left untouched, so callers must check Result
        /// themselves; completeFn runs in Complete, after either outcome.
        /// </summary>
        public static void
            PutPageAw(Await awp, string page, string content, Action completeFn) {
            jQuery.Ajax(new jQueryAjaxOptions {
                Url = Uri.Join(Dirt.AppUrl, "WpPost.php"),
                Type = "POST",
                DataType = "json",
                Data = FileBlobBase.PhpData(new {
                    put = true,
                    page = page,
                    content = content
                }),
                Success = (data, textStatus, request) => {
                    awp.Result = data;
                    awp.Done();
                },
                Error = (e, s, err) => { awp.Done(); },
                Complete = (e, t) => { if (completeFn != null) completeFn(); }
            });
        }

        /// <summary>
        /// Falls back to a fresh, empty WpOptions when there is no hidden input, its value is
        /// empty, or parsing throws.
        /// </summary>
        public static WpOptions Options(jQueryObject el) {
            try {
                var opt = (WpOptions)el.GetDataValue(WpOptionsKey);
                if (opt != null) return opt;

                // No data, get from hidden element
                var json = (el.Find("input[type=hidden].plf-options").GetValue() ?? "").Unescape();
                if (String.IsNullOrEmpty(json)) return new WpOptions();

                var hash = (Dictionary <string, object >)Json.Parse(json);
                // Hidden inputs carry values as text, so the literal strings "true", "false" and
                // "null" are turned into real booleans and null before they are copied into Raw.
                foreach (var kv in hash) {
                    if (kv.Value as string == "true") hash[kv.Key] = true;
                    if (kv.Value as string == "false") hash[kv.Key] = false;
                    if (kv.Value as string == "null") hash[kv.Key] = null;
                }

                opt = new WpOptions();

                foreach (var kv in hash)
                    opt.Raw[kv.Key] = kv.Value;

                opt.Normalize();

                return opt;
            } catch (Exception e) {
                Inform.Error("Exception getting wp options: {0}", e);
            }
            return new WpOptions();
        }

        public static jQueryObject PageElement(WpOptions opts) {
            // With tag "span" and keyClass "x" the selector is "span.x"; a missing tag defaults to
            // div and a missing keyClass is built from type.
            return jQuery.Select((opts.tag ?? "div") + "." + (opts.keyClass ?? "Belrinia" + Strings.ParaCase(opts.type)));
        }

        /// <summary>
        /// Curly quotes become straight quotes, paragraph ends and br tags become newlines, and
        /// runs of newlines collapse, so "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&lt;/p&gt;" yields "a" and
        /// "b"; empty text adds one empty string.
        /// </summary>
        public static void FillListFromString(List<string> list, string text) {
            foreach (var s in
                text.Trim()
                    .Replace("“", "\"").Replace("”", "\"").Replace("\r", "")
                    .Replace("<p>", "").Replace("</p>", "\n")
                    .ReplaceRegex((RegularExpression)Script.Literal("/<br\\s?\\/?>/ig"), "\n")
                    .ReplaceRegex((RegularExpression)Script.Literal("/\\n+/g"), "\n").Trim()
                    .Split("\n")
            ) {
                list.Add(s.Trim());
            }
        }

        public static void GetPageAw(Await awp, string page) {
            jQuery.Ajax(new jQueryAjaxOptions {
                Url = Uri.Join(Dirt.AppUrl, "WpPost.php"),
                Type = "POST",
                DataType = "json",
                Data = FileBlobBase.PhpData(new {
                    get = true,
                    page = page
                }),
                Success = (data, textStatus, request) => {
                    awp.Result = data;
                    awp.Done();
                },
                Error = (e, s, err) => { awp.Done(); }
            });
        }
    }

    public sealed class WpOptions {
        public string align;
        public string alt;
        public bool basic;
        public string caption;
        public bool center;
        public string className;
        public string click;
        public string content;
        public int count;
        public bool cover;
        public int defer;
        public bool glass;
        public int height;
        public bool hide;
        public string id;
        public string item;
        public string keyClass;
        public string label;
        public int left;
        public string link;
        public int max;
        public string next;
        public bool noclose;
        public bool nocomments;
        public bool nolike;
        public bool noline;
        public string onclose;
        public string ondisplay;
        public string onx;
        public string page;
        public string placeholder;
        public string popup;
        public string script;
        public string squence;
        public string style;
        public string subject;
        public string tag;
        public int time;
        public string title;
        public int top;
        public string type;
        public int wait;
        public int width;
        /// <summary>
        /// Holds the untyped key/value pairs that Normalize copies onto the fields.
        /// </summary>
        public readonly Dictionary Raw = new Dictionary();

        public WpOptions FillWith(Action<WpOptions> fn) {
            fn(this);
            return this;
        }

        public void Normalize() {
            var o = Raw;
            // jQuery.Extend copies every Raw key onto the matching field, so numeric fields may
            // hold strings until the parsing lines below run. The key "class" is mapped separately
            // because class cannot be a field name.
            jQuery.Extend(this, o);
            if (o["class"] != null) className = (string)o["class"];

            if (o["count"] != null) count = Number.ParseInt(count);
            if (o["defer"] != null) defer = Number.ParseInt(defer);
            if (o["max"] != null) max = Number.ParseInt(max);
            if (o["time"] != null) time = Time(o["time"]);
            if (o["wait"] != null) wait = Time(o["wait"]);

            if (o["top"] != null) top = Number.ParseInt(top);
            if (o["left"] != null) left = Number.ParseInt(left);
            if (o["width"] != null) width = Number.ParseInt(width);
            if (o["height"] != null) height = Number.ParseInt(height);
        }
        /// <summary>
        /// Turns "1.5s" into 1500 and "2m" into 120000 milliseconds, because parseFloat stops at
        /// the unit letter; any other value goes through ParseInt as plain milliseconds.
        /// </summary>
        public static int Time(object t) {
            var s = t.ToString().Trim().ToLowerCase();
            if (((RegularExpression)Script.Literal("/^(\\d{0,6})?([\\.]{1})?(\\d{0,4})s/i")).Test(s))
                return Number.ParseInt(Number.ParseDouble(s) * 1000);
            else if (((RegularExpression)Script.Literal("/^(\\d{0,6})?([\\.]{1})?(\\d{0,4})m/i")).Test(s))
                return Number.ParseInt(Number.ParseDouble(s) * 60 * 1000);
            return Number.ParseInt(s);
        }
    }

    public class PhpComm {
        public string data;
        public string description;
        public jQueryObject div;
        public string file;
        public string font;
        public string img;
        public jQueryObject itm;
        public WpOptions o1;
        public WpOptions o2;
        public string source;
        public string text;
        public string text2;
        public string text3;
        public string title;
        public string type;
        public bool update;

        /// <summary>
        /// Each read creates a new instance.
        /// </summary>
        public static PhpComm NewPhpComm {
            get { return new PhpComm(); }
        }
    }

    public class Gaw : Await {
        /// <summary>
        /// Wraps a two-argument callback into the base four-argument form, passing the captured
        /// PhpComm and ignoring the others.
        /// </summary>
        public Await AddAw(Action<Await, PhpComm> fn, PhpComm arg1) { return AddAw((aw, a1, a2, a3) => fn(aw, arg1), arg1, null, null); }

        public override Await AddAw(Action<Await, object, object, object> fn, object arg1, object arg2, object arg3) {
            // Returns this instead of the base result so calls can be chained on the Gaw.
            base.AddAw(fn, arg1, arg2, arg3);
            return this;
        }
    }

    public abstract class WpPostResult {
        public bool result;
        public string content;
        public List <string> names;
    }

    public delegate Dollop DollopNwDelegate(jQueryObject el);
}

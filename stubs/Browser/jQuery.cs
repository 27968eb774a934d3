// Stand-in for jQuery and jQuery UI's position over the AngleSharp page of System.Html: handlers kept per
// element and fired by Trigger, fades and animations finishing on the virtual clock, plain sizes and offsets,
// and Ajax sending real HTTP requests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Html;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Serialization;
using System.Text.RegularExpressions;
using AngleSharp.Css.Dom;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Element = System.Html.Element;

namespace jQueryApi
{
    public delegate void jQueryEventHandler(jQueryEvent e);

    public delegate bool ElementInterruptibleIterationCallback(int index, Element element);

    public class jQueryEvent
    {
        public string Type;
        public Element Target;
        public int PageX;
    }

    public class jQueryPosition
    {
        public int Top;
        public int Left;
    }

    public class jQueryXmlHttpRequest
    {
    }

    public class jQueryAjaxOptions
    {
        public string Url;
        public string Type;
        public string DataType;
        public object Data;
        public Action<object, string, jQueryXmlHttpRequest> Success;
        public Action<jQueryXmlHttpRequest, string, Exception> Error;
        public Action<jQueryXmlHttpRequest, string> Complete;
    }

    public static class jQuery
    {
        private static readonly HttpClient Http = new HttpClient();

        public static jQueryObject Select(string selector)
        {
            // The search runs only below the html element, so Select("html") finds nothing here,
            // unlike jQuery, which returns the root element.
            return new jQueryObject(Browser.Page.DocumentElement).Find(selector);
        }

        public static jQueryObject Select(string selector, jQueryObject context)
        {
            return context.Find(selector);
        }

        public static jQueryObject FromElement(Element element)
        {
            return new jQueryObject(element?.Node);
        }

        // As jQuery: "<div class='x'/>" is an open and a close tag.
        public static jQueryObject FromHtml(string html)
        {
            var holder = Browser.Page.CreateElement("div");
            holder.InnerHtml = Regex.Replace(html,
                @"<(?!area|br|col|embed|hr|img|input|link|meta|param)(([a-z][^/\0>\s]*)[^>]*)/>", "<$1></$2>", RegexOptions.IgnoreCase);
            var els = holder.Children.ToArray();
            foreach (var el in els) el.Remove();
            return new jQueryObject(els);
        }

        // Copies the values of source onto the fields of target by name, converting them as JavaScript would read them.
        public static object Extend(object target, object source)
        {
            foreach (var kv in Script.Props(source))
            {
                var f = target.GetType().GetField(kv.Key);
                // On a typed target, keys with no field of that name are dropped, while jQuery
                // adds them. jQuery also copies values as they are, without converting them.
                if (target is IDictionary<string, object> d) d[kv.Key] = kv.Value;
                else if (f != null) f.SetValue(target, Convert(kv.Value, f.FieldType));
            }
            return target;
        }

        private static object Convert(object v, System.Type t)
        {
            if (v == null || t.IsInstanceOfType(v)) return v;
            if (t == typeof(int)) return Number.ParseInt(v);
            if (t == typeof(string)) return v.ToString();
            if (t == typeof(bool)) return !(v is string s ? s == "" : v.Equals(0.0));
            var list = (IList)Activator.CreateInstance(t);
            foreach (var item in (IList)v) list.Add(Convert(item, t.GetGenericArguments()[0]));
            return list;
        }

        // Sends the request at once; Success or Error, then Complete, run on the clock.
        public static void Ajax(jQueryAjaxOptions o)
        {
            var fields = Script.Props(o.Data).Select(kv => new KeyValuePair<string, string>(kv.Key,
                kv.Value is bool b ? (b ? "true" : "false") : kv.Value?.ToString() ?? ""));
            var url = new System.Uri(new System.Uri(Window.Location.Href), o.Url).ToString();
            var form = new FormUrlEncodedContent(fields);
            var request = o.Type == "POST" ? new HttpRequestMessage(HttpMethod.Post, url) { Content = form }
                : new HttpRequestMessage(HttpMethod.Get, url + "?" + form.ReadAsStringAsync().Result);
            object data = null;
            Exception error = null;
            try
            {
                var response = Http.Send(request);
                data = response.Content.ReadAsStringAsync().Result;
                response.EnsureSuccessStatusCode();
                if (o.DataType == "json" || response.Content.Headers.ContentType?.MediaType == "application/json")
                    data = Json.Parse((string)data);
            }
            catch (Exception e)
            {
                error = e;
            }
            var xhr = new jQueryXmlHttpRequest();
            Window.SetTimeout(delegate
            {
                if (error == null) o.Success?.Invoke(data, "success", xhr);
                else o.Error?.Invoke(xhr, "error", error);
                o.Complete?.Invoke(xhr, error == null ? "success" : "error");
            }, 1);
        }
    }

    public class jQueryObject
    {
        private sealed class State
        {
            public readonly Dictionary<string, object> Data = new Dictionary<string, object>();
            public readonly List<(string Type, string Ns, jQueryEventHandler Fn)> Handlers = new List<(string, string, jQueryEventHandler)>();
            public readonly List<int> Timers = new List<int>();
            public int ScrollLeft;
            public int Until;
        }

        private static readonly ConditionalWeakTable<IElement, State> States = new ConditionalWeakTable<IElement, State>();

        internal IElement[] Els;

        public jQueryObject(params IElement[] els)
        {
            Els = els.Where(e => e != null).Distinct().ToArray();
        }

        private jQueryObject Each(Action<IElement> fn)
        {
            foreach (var el in Els) fn(el);
            return this;
        }

        private jQueryObject Map(Func<IElement, IEnumerable<IElement>> fn)
        {
            return new jQueryObject(Els.SelectMany(fn).ToArray());
        }

        private static State Of(IElement el)
        {
            return States.GetOrCreateValue(el);
        }

        public int Length
        {
            get { return Els.Length; }
        }

        public Element this[int index]
        {
            get { return index < Els.Length ? new Element(Els[index]) : null; }
        }

        public T Plugin<T>() where T : jQueryObject, new()
        {
            return new T { Els = Els };
        }

        public jQueryObject Each(ElementInterruptibleIterationCallback fn)
        {
            for (int i = 0; i < Els.Length; i++) if (!fn(i, new Element(Els[i]))) break;
            return this;
        }

        // Events: "type.namespace", handlers fired by Trigger on the element and, but for mouseenter and mouseleave, its ancestors.
        public jQueryObject Bind(string eventName, jQueryEventHandler fn)
        {
            var parts = eventName.Split('.');
            // Only the first namespace is kept, and a list such as "click keydown" is taken as one
            // type, where jQuery binds each.
            return Each(el => Of(el).Handlers.Add((parts[0], parts.Length > 1 ? parts[1] : null, fn)));
        }

        public jQueryObject Unbind(string eventName)
        {
            var parts = eventName.Split('.');
            // A call with only a namespace, such as ".ns", removes nothing here, where jQuery
            // removes every handler in that namespace.
            return Each(el => Of(el).Handlers.RemoveAll(h => h.Type == parts[0] && (parts.Length == 1 || h.Ns == parts[1])));
        }

        public jQueryObject Click(jQueryEventHandler fn) { return Bind("click", fn); }
        public jQueryObject MouseEnter(jQueryEventHandler fn) { return Bind("mouseenter", fn); }
        public jQueryObject MouseLeave(jQueryEventHandler fn) { return Bind("mouseleave", fn); }
        public jQueryObject FocusIn(jQueryEventHandler fn) { return Bind("focusin", fn); }
        public jQueryObject FocusOut(jQueryEventHandler fn) { return Bind("focusout", fn); }
        public jQueryObject Keydown(jQueryEventHandler fn) { return Bind("keydown", fn); }

        public jQueryObject Trigger(string eventName)
        {
            return Trigger(new jQueryEvent { Type = eventName });
        }

        public jQueryObject Trigger(jQueryEvent e)
        {
            bool bubbles = e.Type != "mouseenter" && e.Type != "mouseleave";
            return Each(el =>
            {
                e.Target = new Element(el);
                for (var at = el; at != null; at = bubbles ? at.ParentElement : null)
                    foreach (var h in Of(at).Handlers.Where(h => h.Type == e.Type).ToList()) h.Fn(e);
            });
        }

        // Tree
        public jQueryObject Find(string selector)
        {
            return string.IsNullOrEmpty(selector) ? new jQueryObject() : Map(el => el.QuerySelectorAll(selector));
        }

        public jQueryObject Closest(string selector) { return Map(el => new[] { el.Closest(selector) }); }
        public jQueryObject First() { return new jQueryObject(Els.Take(1).ToArray()); }
        public jQueryObject Prev() { return Map(el => new[] { el.PreviousElementSibling }); }

        public jQueryObject OffsetParent()
        {
            return Map(el => new[] { el.Ancestors<IElement>().FirstOrDefault(a => !new[] { "", "static" }.Contains(Css(a, "position"))) ?? el.Owner.DocumentElement });
        }

        public bool Is(string selector)
        {
            return Els.Any(el => selector == ":visible" ? Visible(el) : el.Matches(selector));
        }

        private static bool Visible(IElement el)
        {
            return el.IsConnected() && !new[] { el }.Concat(el.Ancestors<IElement>()).Any(a => Css(a, "display") == "none");
        }

        /// <summary>
        /// With several targets, the same nodes move to each target in turn and end up in the last,
        /// where jQuery clones them for all but the last.
        /// </summary>
        public jQueryObject Append(jQueryObject content) { return Each(el => el.Append(content.Els)); }
        public jQueryObject Prepend(jQueryObject content) { return Each(el => el.Prepend(content.Els)); }
        public jQueryObject Before(jQueryObject content) { return Each(el => el.Before(content.Els)); }
        public jQueryObject AppendTo(jQueryObject target) { target.Append(this); return this; }
        public jQueryObject AppendTo(Element target) { return AppendTo(jQuery.FromElement(target)); }
        public jQueryObject ReplaceWith(jQueryObject content) { return Each(el => el.Replace(content.Els)); }
        public jQueryObject Remove() { return Each(el => el.Remove()); }
        public jQueryObject Empty() { return Each(el => el.InnerHtml = ""); }

        public jQueryObject WrapInner(jQueryObject wrapper)
        {
            return Each(el =>
            {
                // The single wrapper element is moved rather than cloned as in jQuery, so with
                // several elements the children gather in the last one.
                wrapper.Els[0].Append(el.ChildNodes.ToArray());
                el.Append(wrapper.Els[0]);
            });
        }

        public jQueryObject Html(string html) { return Each(el => el.InnerHtml = html ?? ""); }
        public string GetHtml() { return Els.FirstOrDefault()?.InnerHtml; }

        public string GetValue()
        {
            var el = Els.FirstOrDefault();
            // A select element gives null here, where jQuery's val() returns its chosen value.
            return (el as IHtmlInputElement)?.Value ?? (el as IHtmlTextAreaElement)?.Value;
        }

        // Attributes, classes and data
        public jQueryObject Attribute(string name, string value) { return Each(el => el.SetAttribute(name, value)); }
        public string GetAttribute(string name) { return Els.FirstOrDefault()?.GetAttribute(name); }
        public jQueryObject RemoveAttr(string name) { return Each(el => el.RemoveAttribute(name)); }

        public jQueryObject AddClass(string names)
        {
            return Each(el => el.ClassList.Add(names.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
        }

        public jQueryObject RemoveClass(string names)
        {
            return Each(el => el.ClassList.Remove(names.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
        }

        public jQueryObject Data(string key, object value) { return Each(el => Of(el).Data[key] = value); }
        /// <summary>
        /// Only values set through Data are read, not data-* attributes as jQuery's data() reads
        /// them.
        /// </summary>
        public object GetDataValue(string key) { return Els.Length > 0 ? Of(Els[0]).Data.GetValueOrDefault(key) : null; }
        public jQueryObject RemoveData(string key) { return Each(el => Of(el).Data.Remove(key)); }

        // Style, display and effects on the clock
        private static readonly HashSet<string> Unitless = new HashSet<string> { "opacity", "z-index" };

        public jQueryObject CSS(object properties)
        {
            foreach (var kv in Script.Props(properties))
            {
                var name = Regex.Replace(kv.Key, "[A-Z]", m => "-" + m.Value.ToLowerInvariant());
                var value = System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                // Only opacity and z-index stay unitless here; jQuery also leaves lineHeight,
                // fontWeight and zoom without px.
                if (!(kv.Value is string || Unitless.Contains(name))) value += "px";
                Each(el => el.GetStyle().SetProperty(name, value));
            }
            return this;
        }

        private static string Css(IElement el, string name)
        {
            return el.Owner.DefaultView.GetComputedStyle(el).GetPropertyValue(name);
        }

        public jQueryObject Show()
        {
            return Each(el =>
            {
                el.GetStyle().RemoveProperty("display");
                // An element that a stylesheet hides is shown as block whatever its tag, while
                // jQuery uses the tag's default display, such as inline for a span.
                if (Css(el, "display") == "none") el.GetStyle().SetProperty("display", "block");
            });
        }

        public jQueryObject Hide() { return Each(el => el.GetStyle().SetProperty("display", "none")); }
        /// <summary>
        /// The element shows at once, ignoring duration and any queued effects, with no change of
        /// opacity, unlike jQuery.
        /// </summary>
        public jQueryObject FadeIn(int duration = 400) { return Show(); }
        public jQueryObject FadeOut(int duration) { return FadeOut(duration, null); }

        public jQueryObject FadeOut(int duration, Action complete)
        {
            return Later(duration, el =>
            {
                new jQueryObject(el).Hide();
                complete?.Invoke();
            });
        }

        public jQueryObject Animate(Dictionary properties, object options)
        {
            var opts = Script.Props(options);
            // The final values are set in one step when the duration ends, not eased in between as
            // in jQuery.
            return Later(Number.ParseInt(opts.GetValueOrDefault("duration") ?? 400), el =>
            {
                foreach (var kv in properties)
                {
                    if (kv.Key == "scrollLeft") new jQueryObject(el).ScrollLeft(Number.ParseInt(kv.Value));
                    else new jQueryObject(el).CSS(new Dictionary(kv.Key, kv.Value));
                }
                (opts.GetValueOrDefault("complete") as Action)?.Invoke();
            });
        }

        // Effects queue on each element, one after the other.
        private jQueryObject Later(int duration, Action<IElement> fn)
        {
            return Each(el =>
            {
                var state = Of(el);
                state.Until = Math.Max(state.Until, Window.Now) + duration;
                state.Timers.Add(Window.SetTimeout(() => fn(el), state.Until - Window.Now));
            });
        }

        public jQueryObject Stop()
        {
            return Each(el =>
            {
                // Every queued effect is dropped without running, while jQuery's stop() with no
                // arguments halts only the current effect and lets the queue go on.
                Of(el).Timers.ForEach(Window.ClearInterval);
                Of(el).Timers.Clear();
                Of(el).Until = Window.Now;
            });
        }

        // Sizes: px or % from the style, inline-block shrinks to its children, a block fills its parent, the window is 1024x768.
        private static double Size(IElement el, bool width)
        {
            if (el == null) return width ? 1024 : 768;
            var value = Css(el, width ? "width" : "height");
            if (value.EndsWith("px")) return Number.ParseDouble(value);
            if (value.EndsWith("%")) return Number.ParseDouble(value) * Size(el.ParentElement, width) / 100;
            if (width && Css(el, "display") != "inline-block") return Size(el.ParentElement, true);
            return el.Children.Sum(c => Outer(c, width));
        }

        private static double Outer(IElement el, bool width)
        {
            return Size(el, width) + Px(Css(el, width ? "padding-left" : "padding-top")) + Px(Css(el, width ? "padding-right" : "padding-bottom"));
        }

        public int GetWidth() { return (int)Size(Els.FirstOrDefault(), true); }
        public int GetHeight() { return (int)Size(Els.FirstOrDefault(), false); }
        public int GetOuterWidth() { return (int)Outer(Els.FirstOrDefault(), true); }
        public int GetOuterHeight() { return (int)Outer(Els.FirstOrDefault(), false); }

        public int GetScrollLeft() { return Els.Length > 0 ? Of(Els[0]).ScrollLeft : 0; }

        public jQueryObject ScrollLeft(int value)
        {
            return Each(el => Of(el).ScrollLeft = (int)Math.Max(0, Math.Min(value, el.Children.Sum(c => Outer(c, true)) - Size(el, true))));
        }

        // Offsets add up the top and left of the element and its ancestors.
        public jQueryPosition GetOffset()
        {
            var pos = new jQueryPosition();
            foreach (var el in Els.Take(1).Concat(Els.Take(1).SelectMany(e => e.Ancestors<IElement>())))
            {
                pos.Top += (int)Px(Css(el, "top"));
                pos.Left += (int)Px(Css(el, "left"));
            }
            return pos;
        }

        private static double Px(string value)
        {
            var px = Number.ParseDouble(value);
            return double.IsNaN(px) ? 0 : px;
        }
    }

    // jQuery UI: position(my, at, of, offset) sets top and left against the window or an element.
    public class Jewl : jQueryObject
    {
        public jQueryObject Position(object options)
        {
            var o = Script.Props(options);
            var of = o["of"] is Element e ? new jQueryObject(e.Node) : o["of"] as jQueryObject;
            var at = of == null ? new jQueryPosition() : of.GetOffset();
            double ofWidth = of == null ? 1024 : of.GetOuterWidth(), ofHeight = of == null ? 768 : of.GetOuterHeight();
            var my = Anchor((string)o["my"]);
            var atAnchor = Anchor((string)o["at"]);
            var shift = ((string)o.GetValueOrDefault("offset") ?? "0 0").Split(' ');
            // There is no collision handling, so the element may land outside the window, where
            // jQuery UI by default flips it to the other side.
            double left = at.Left + atAnchor[0] * ofWidth - my[0] * GetOuterWidth() + Number.ParseInt(shift[0]);
            double top = at.Top + atAnchor[1] * ofHeight - my[1] * GetOuterHeight() + Number.ParseInt(shift.Length > 1 ? shift[1] : shift[0]);
            var css = CSS(new { left = 0, top = 0 }).GetOffset();
            return CSS(new { left = (int)left - css.Left, top = (int)top - css.Top });
        }

        // "right top" as fractions of the width and height; one word leaves the other axis at the center.
        private static double[] Anchor(string spec)
        {
            var words = spec.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1) words = words[0] == "top" || words[0] == "bottom" ? new[] { "center", words[0] } : new[] { words[0], "center" };
            Func<string, double> at = w => w == "left" || w == "top" ? 0 : w == "center" ? 0.5 : 1;
            return new[] { at(words[0]), at(words[1]) };
        }
    }
}

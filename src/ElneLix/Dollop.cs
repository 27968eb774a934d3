/*
 * Dollop ties a page widget to a jQuery element. WpSetFrom binds it, using a data key and class so
 * that GetDollop can find it again. Dispatch then either shows it at once or runs the trigger
 * named in Opts.script. Display applies options, builds nested widgets through the static selector
 * registry (Scrobblers), and runs the named ondisplay action. Close and Xbutton fade the widget
 * out and run onclose or onx. Shared static maps hold the constructors per selector, the named
 * actions and the singleton group. The static focus, key and mouse timestamps are set by the Mark
 * handlers.
 */
using Awaiter;
using jQueryApi;
using System;
using System.Collections.Generic;
using System.Html;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Nsb;
using Nsb.Classes;
using Nsb.Web;

namespace ElneLix
{
    public class Dollop : Grass
    {
        const string ClassCss = @"
.WpMenuItem {z-index: 3000} /* from #access ul li */

div.PopupCloser {
    padding: 0;
	border: none;
    opacity: 0.65;
}
div.PopupCloser:hover {
    opacity: 1;
}
        ";

        /// <summary>
        /// Used both as the jQuery data key holding the Dollop and as the class marking its
        /// element; DotDollopKey is the matching class selector.
        /// </summary>
        public const string DollopKey = "BelriniaDollop";
        public const string DotDollopKey = ".BelriniaDollop";

        /// <summary>
        /// A fresh Await is built by each DoScript and committed at its end; DelayScript adds its
        /// wait step before that commit.
        /// </summary>
        private Await _script;

        public readonly static string ModuleUrlPath = ElneLixUrl;

        /// <summary>
        /// Only the first constructor registered for a selector is kept.
        /// </summary>
        private static readonly Dictionary<string, DollopNwDelegate> Scrobblers = new Dictionary<string, DollopNwDelegate>();
        /// <summary>
        /// Keys are lowercased names. Values are Action&lt;Dollop&gt; from AddAction or
        /// jQueryEventHandler from AddClicker: DoAction casts to the first, DoClickEvent to the
        /// second.
        /// </summary>
        protected static readonly Dictionary<string, object> Actions = new Dictionary<string, object>();
        /// <summary>
        /// Keyed by the Uid of the Dollop that called AddSingleton.
        /// </summary>
        private static readonly Dictionary<string, Dollop> _singletons = new Dictionary<string, Dollop>();

        public List<Action> OnClose = new List<Action>();
        public List<Action> OnDisplay = new List<Action>();

        /// <summary>
        /// An empty jQuery set, so HasFocus is never null after a blur.
        /// </summary>
        public readonly static jQueryObject EmptyEl = (jQueryObject)Script.Literal("jQuery()");
        public static jQueryObject HasFocus = EmptyEl;
        public static int FocusTime;
        public static int KeyTime;
        public static int MouseTime;

        protected int Left;
        public WpOptions Opts;
        protected jQueryObject Outer;
        protected string Uid = Formulas.NewId;
        protected int Top;

        static Dollop()
        {
            Css.AddStyle(ClassCss);
        }

        public static void Scrobble(string selector, DollopNwDelegate nw) { Scrobble(selector, nw, null); }
        public static jQueryObject KeyElement(jQueryObject el) { return KeyElement(el, null); }
        public static Dollop GetDollop(string select) { return GetDollop(jQuery.Select(select)); }
        public static WpOptions GetOpts(string select) { return GetOpts(jQuery.Select(select)); }


        public virtual void Close() { Close(null); }
        public virtual void Xbutton() { Xbutton(null); }


        /// <summary>
        /// Opts.script has the form "trigger:arg". For "showfor:3000", trigger is "showfor" and arg
        /// is "3000". For "now", appending ":" yields "now:", so arg is "". An unrecognised trigger
        /// does nothing beyond committing _script.
        /// </summary>
        protected virtual void DoScript()
        {
            if (SiteClosed) return;
            _script = new Await();
            var trigger = Opts.script.Split(":")[0].Trim().ToLowerCase();
            var arg = ((Opts.script + ":").Split(":")[1] ?? "").Trim();
            switch (trigger)
            {
                case "now":
                    Display();
                    break;
                case "delay":
                    DelayScript();
                    break;
                case "showfor":
                    OnDisplay.Add(delegate {
                        Window.SetTimeout(delegate {
                            Close();
                        }, int.Parse(arg));
                    });
                    Display();
                    break;
                case "mouseenter":
                    jQueryObject el0 = Item();
                    if (el0.Length > 0) el0.MouseEnter(delegate { Display(); });
                    break;
                case "mouseleave":
                    jQueryObject el1 = Item();
                    if (el1.Length > 0) el1.MouseLeave(delegate { Close(); });
                    break;
                case "mouseover":
                    var el = Item();
                    if (el.Length > 0)
                    {
                        el.MouseEnter(delegate { Display(); });
                        el.MouseLeave(delegate { Close(); });
                    }
                    break;
                // Fires only when the line count equals Opts.count exactly. triggerCnt is compared
                // before it is incremented: with max 2 it displays on three matches and unbinds on
                // the third. A max of 0 never unbinds.
                case "lines":
                    int triggerCnt = 0;
                    var el2 = Item();
                    el2.Bind("keyup.lines", delegate {
                        if (Type.HasField(Opts, "count") && LineCount(el2) == Opts.count)
                        {
                            Display();
                            if (Opts.max > 0)
                            {
                                if (triggerCnt++ >= Opts.max)
                                {
                                    el2.Unbind("keyup.lines");
                                }
                            }
                        }
                    });
                    break;
                // Each keyup pushes the deadline Opts.time ms ahead, and a 100 ms interval checks
                // it. After firing, endTime is set to int.MaxValue, so nothing fires again until
                // another keyup. max is counted the same way as for "lines".
                case "idle":
                    int endTime = new Date().GetTime() + Opts.time;
                    var el3 = Item();
                    var idleTimer = 0;
                    int idleCount = 0;
                    el3.Bind("keyup.idle", delegate {
                        endTime = new Date().GetTime() + Opts.time;
                    });
                    idleTimer = Window.SetInterval(delegate {
                        if (new Date().GetTime() >= endTime)
                        {
                            Display();
                            endTime = int.MaxValue;
                            if (Opts.max > 0)
                            {
                                if (idleCount++ >= Opts.max)
                                {
                                    Window.ClearInterval(idleTimer);
                                    el3.Unbind("keyup.idle");
                                }
                            }
                        }
                    }, 100);
                    break;
                case "button":
                    // Binding happens on a 1 ms timeout, so Opts.item is looked up only after the
                    // current call returns.
                    Window.SetTimeout(delegate {
                        var elBtn = jQuery.Select(Opts.item);
                        if (elBtn.Length > 0) elBtn.Click(delegate { Display(); });
                    }, 1);
                    break;
            }
            _script.Commit();
            return;
        }

        protected virtual void DelayScript()
        {
            var endTime = new Date().GetTime() + Opts.time;
            // Polls until Opts.time ms have passed since this call, then displays; 3600000 is
            // passed to WaitDx as its wait limit.
            _script.WaitDx(() => new Date().GetTime() >= endTime, 3600000)
                .AddDx(delegate { Display(); });
        }

        protected virtual void MouseoverScript()
        {
            jQueryObject el = jQuery.Select(Opts.item);
            if (el.Length > 0)
            {
                el.MouseEnter(delegate { Display(); });
            }
        }

        protected void LinkOver()
        {
            if (Opts.link != null)
                Element.Click(delegate (jQueryEvent e)
                {
                    Window.Location.Href = Opts.link;
                }).CSS(new { cursor = "pointer" });
        }

        protected jQueryObject Item()
        {
            // "this" in any letter case selects the widget's own element.
            if (Opts.item.ToLowerCase() == "this") return Element;
            else return jQuery.Select(Opts.item);
        }

        public static void MarkFocus(jQueryEvent e)
        {
            HasFocus = jQuery.FromElement(e.Target);
            FocusTime = new Date().GetTime();
            // Focusing a text input or textarea also resets KeyTime and MouseTime to the focus
            // time.
            if (HasFocus.Is("input[type=text], textarea")) KeyTime = MouseTime = FocusTime;
            Inform.Debug("MarkFocus [{0}]", HasFocus[0].TagName);
        }

        public static void BlurFocus(jQueryEvent e)
        {
            HasFocus = EmptyEl;
            Inform.Debug("BlurFocus");
        }

        public static void MarkKey(jQueryEvent e)
        {
            KeyTime = new Date().GetTime();
        }

        public static void MarkMouse(jQueryEvent e)
        {
            MouseTime = new Date().GetTime();
        }

        public static void MarkKeyInput(jQueryObject el)
        {
            el.FocusIn(MarkFocus)
                .FocusOut(BlurFocus)
                .Keydown(MarkKey);
        }


        /// <summary>
        /// Element must be set before SetOpts, because SetOpts writes the id attribute onto
        /// Element. The data key and class set here are what GetDollop and KeyElement search for.
        /// Initialize is the subclass hook and supplies the return value.
        /// </summary>
        public Dollop WpSetFrom(jQueryObject el)
        {
            if (el == null) return this;
            FadeIn = 0;
            FadeOut = 200;
            Element = el;
            // Offsets are read while the element is briefly shown, since a hidden element has no
            // layout position.
            el.Show();          // top/left minus built-in offset
            var offset = el.GetOffset();
            el.Hide();
            Top = offset.Top;
            Left = offset.Left;
            el.Data(DollopKey, this);
            el.AddClass(DollopKey);
            SetOpts(Wp.Options(el));
            return Initialize(el);
        }

        /// <summary>
        /// AddAction and AddClicker share the Actions map, so a later registration under the same
        /// name replaces the earlier one.
        /// </summary>
        public static void AddAction(string name, Action<Dollop> fn)
        {
            Actions[name.ToLowerCase()] = fn;
        }

        public static void AddClicker(string name, jQueryEventHandler fn)
        {
            Actions[name.ToLowerCase()] = fn;
        }

        public void DoAction(string action)
        {
            if (action != null && !SiteClosed)
            {
                // The handler runs on a 1 ms timeout, after Display or Close has finished. An
                // unknown name is reported through Inform.Error.
                Action<Dollop> fn = (Action<Dollop>)Actions.GetValueOrDefault(action.ToLowerCase());
                if (fn != null)
                    Window.SetTimeout(delegate { fn(this); }, 1);
                else Inform.Error("Action [{0}] is not registered", action);
            }
        }

        [PreserveName, PreserveCase]
        public static void DoClickEvent(string action, jQueryEvent e)
        {
            if (action != null && !SiteClosed)
            {
                // Unlike DoAction, the handler runs synchronously with the event.
                jQueryEventHandler fn = (jQueryEventHandler)Actions.GetValueOrDefault(action.ToLowerCase());
                if (fn != null) fn(e);
                else Inform.Error("Click event [{0}] is not registered", action);
            }
        }

        /// <summary>
        /// Each match found in scope (the body by default) is built and dispatched on its own
        /// timeout. For a class selector, that class is removed first, so a later ReScrobble will
        /// not build the same element twice.
        /// </summary>
        public static void Scrobble(string selector, DollopNwDelegate nw, jQueryObject scope)
        {
            if (SiteClosed) return;
            if (!Scrobblers.ContainsKey(selector))
            {
                Scrobblers[selector] = nw;
            }
            if (scope == null) scope = jQuery.FromElement(Document.Body);
            ForEach(selector, delegate (int i, Element domEl)
            {
                Window.SetTimeout(delegate
                {
                    jQueryObject el = jQuery.FromElement(domEl);
                    if (selector.CharAt(0) == '.') el.RemoveClass(selector.Substr(1));
                    var dollop = nw(el);
                    dollop.Dispatch();
                }, 1);
                // Returning true keeps the Each iteration going over all matches.
                return true;
            }, scope);
        }

        /// <summary>
        /// Display calls this on its own element, so newly inserted content that matches any
        /// registered selector gets its widgets built.
        /// </summary>
        public static void ReScrobble(jQueryObject el)
        {
            foreach (var entry in Scrobblers)
            {
                Scrobble(entry.Key, entry.Value, el);
            }
        }

        protected static void ForEach(string selector, ElementInterruptibleIterationCallback fn, jQueryObject scope)
        {
            jQuery.Select(selector, scope).Each(fn);
        }

        public jQueryObject OuterElement
        {
            get
            {
                // Outer exists only after VerticalCenter wraps the element.
                return Outer ?? Element;
            }
        }

        public virtual bool Visible
        {
            get
            {
                return OuterElement.Is(":visible");
            }
        }

        public Dollop SetOpts(WpOptions opts)
        {
            Opts = opts;
            if (opts != null && Opts.id != null) Element.Attribute("id", Opts.id);
            return this;
        }

        public virtual Dollop Initialize(jQueryObject el)
        {
            return this;
        }

        protected Dollop CreateDollop(string type, string tag, Action<WpOptions> fn)
        {
            var opts = new WpOptions();
            opts.type = type;
            fn(opts);
            // WpSetFrom reads options from the new element, and SetOpts then replaces them with
            // the options filled in by fn. The element's class joins opts.className with "dollop-"
            // plus the type.
            WpSetFrom(jQuery.FromHtml(tag).AddClass(Strings.WordJoin(opts.className, "dollop-" + type)));
            SetOpts(opts);
            Dispatch();
            return this;
        }

        public static jQueryObject KeyElement(jQueryObject el, string key)
        {
            return el.Closest("." + (key ?? DollopKey));
        }

        public static Dollop GetDollop(jQueryObject keyEl)
        {
            // A selector string passed in place of a jQuery object at run time is resolved here.
            if (Type.GetScriptType(keyEl) == "string") keyEl = jQuery.Select((string)(object)keyEl);
            // The search checks the element itself, then its first marked descendant, then its
            // nearest marked ancestor.
            if (!keyEl.Is(DotDollopKey))
            {
                var child = keyEl.Find(DotDollopKey).First();
                if (!child.Is(DotDollopKey)) child = keyEl.Closest(DotDollopKey);
                if (child.Is(DotDollopKey)) keyEl = child;
            }
            return (Dollop)keyEl.GetDataValue(DollopKey);
        }

        public static WpOptions GetOpts(jQueryObject keyEl)
        {
            return GetDollop(keyEl).Opts;
        }

        public static WpOptions KeyOpts(jQueryObject keyEl)
        {
            return GetDollop(keyEl).Opts;
        }

        public virtual Dollop Dispatch()
        {
            if (Opts.script == null) Display();
            else DoScript();
            return this;
        }

        /// <summary>
        /// Singletons are closed before the SiteClosed check, so they close even when the site is
        /// closed. For a nonzero offset, the element is moved into the body with absolute
        /// coordinates on a timeout; for example, Top 100 and Opts.top 20 give top 120. With
        /// Opts.hide, content is still set and the actions still run, but the element stays hidden.
        /// </summary>
        public virtual Dollop Display()
        {
            CloseSingletons();
            if (SiteClosed) return this;
            if (Opts.style != null) Element.Attribute("style", Opts.style);
            if (Opts.top != 0 || Opts.left != 0)
            {
                Action fn = delegate {
                    Element.CSS(new { top = Top + Opts.top, left = Left + Opts.left });
                    Element.AppendTo(Document.Body);
                };
                Window.SetTimeout(fn, 1);
            }
            if (Opts.width > 0)
            {
                OuterElement.CSS(new { width = Opts.width });
            }
            if (Opts.height > 0)
            {
                OuterElement.CSS(new { height = Opts.height });
            }
            LinkOver();
            if (!String.IsNullOrEmpty(Opts.content))
                Element.Html(Opts.content);
            ReScrobble(Element);
            if (!Opts.hide)
            {
                if (FadeIn != 0) Element.FadeIn(FadeIn);
                else Element.Show();
            }
            DoAction(Opts.ondisplay);
            foreach (var fn in OnDisplay) fn();
            if (Opts.title != null) OuterElement.Attribute("title", Opts.title);
            return this;
        }

        public void AddSingleton(Dollop dollop)
        {
            _singletons[Uid] = dollop;
        }

        public void CloseSingletons()
        {
            // Acts only if this Dollop's Uid was registered. It then closes every other registered
            // Dollop that is visible.
            if (_singletons.ContainsKey(Uid))
            {
                foreach (var entry in _singletons)
                {
                    if (entry.Key != Uid && entry.Value.Visible) entry.Value.Close();
                }
            }
        }

        public virtual void Disable(string face)
        {

        }

        public virtual void Enable(string face)
        {

        }

        public virtual void Close(jQueryEvent e)
        {
            // The fade-out is started, then the deferred onclose action is queued, and then the
            // OnClose listeners run synchronously.
            OuterElement.FadeOut(FadeOut);
            DoAction(Opts.onclose);
            foreach (var fn in OnClose) fn();
        }

        public virtual void Xbutton(jQueryEvent e)
        {
            // Setting onx replaces the default close with the named action.
            if (Opts.onx != null)
            {
                DoAction(Opts.onx);
            }
            else
            {
                Close();
            }
        }

        protected int LineCount(jQueryObject el)
        {
            // Counts runs of line breaks, not single breaks: "a\nb\nc" gives 2, while "a\n\nb"
            // gives 1.
            var re = (RegularExpression)Script.Literal("/(\\r*\\n)+/g");
            var str = el.GetValue();
            var matches = str.Match(re);
            if (matches != null) return matches.Length;
            return 0;
        }

        /// <summary>
        /// Moves the Dollop data, id and classes from oldEl to newEl, so lookups through the data
        /// key follow the replacement.
        /// </summary>
        protected void ReFlow(jQueryObject oldEl, jQueryObject newEl)
        {
            var dollopData = oldEl.GetDataValue(DollopKey);
            oldEl.RemoveData(DollopKey);
            if (dollopData != null) newEl.Data(DollopKey, dollopData);
            var id = oldEl.GetAttribute("id");
            var className = oldEl.GetAttribute("class");
            if (!String.IsNullOrEmpty(id)) newEl.Attribute("id", id);
            if (!String.IsNullOrEmpty(className)) newEl.AddClass(className);
            oldEl.RemoveAttr("id");
            oldEl.RemoveClass(className);
        }

        protected jQueryObject ReplaceElement(jQueryObject newEl)
        {
            ReFlow(Element, newEl);
            Element.ReplaceWith(newEl);
            Element = newEl;
            return newEl;
        }

        protected void VerticalCenter()
        {
            // The table and table-cell wrappers centre the element vertically. ReFlow moves the
            // key class and data to Outer, so KeyElement and GetDollop resolve to the wrapper.
            Outer = jQuery.FromHtml("<div class='playflow-wrapper'/>");
            var wframe = jQuery.FromHtml("<div style='display:table;width:100%;height:100%'/>");
            var cframe = jQuery.FromHtml("<div style='display:table-cell;vertical-align:middle'/>");
            var outside = jQuery.FromHtml("<div class='playflow-centerer'/>");
            Outer.Append(wframe);
            wframe.Append(cframe);
            cframe.Append(outside);
            ReFlow(Element, Outer);
            Element.ReplaceWith(Outer);
            outside.Append(Element);
        }

        public jQueryObject Closer(jQueryObject el)
        {
            // The button's click goes to Xbutton, so Opts.onx decides whether it closes or runs an
            // action.
            return jQuery.FromHtml(@"<div class='PopupCloser'><img src='" + ModuleUrlPath +
                @"images/close20.png' width='20' height='20' border='0'/></div>")
                .CSS(new
                {
                    color = "#900",
                    position = "absolute",
                    top = 8, right = 8,
                    cursor = "pointer",
                    fontSize = "16pt",
                    fontFamily = "arial"
                })
                .Click(Xbutton);
        }
    }
}

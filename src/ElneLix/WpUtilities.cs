/*
 * Positions elements relative to their offset parent and waits for elements or object members to
 * appear. It polls every 11 ms, up to a countdown.
 */
using System;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;

namespace ElneLix {
    public abstract class Pos {
        public int Left;
        public int Top;
    }

    public static class WpUtil {
        public static jQueryPosition GetPosition(jQueryObject el) {
            var pos = el.GetOffset();
            // With an element at document offset (150, 300) and its offset parent at (100, 200),
            // the result is (50, 100).
            jQueryPosition rel = el.OffsetParent().GetOffset();
            pos.Top = pos.Top - rel.Top;
            pos.Left = pos.Left - rel.Left;
            return pos;
        }

        public static void CopyPosition(jQueryObject el1, jQueryObject el2) {
            jQueryPosition pos = GetPosition(el1);
            el2.CSS(new {
                top = pos.Top,
                left = pos.Left
            });
        }

        public static void ForElement(string selector, Action <jQueryObject > fn) { ForElement(selector, fn, 1000); }

        public static void ForElement(string selector, Action<jQueryObject> fn, int countdown) {
            // The default countdown of 1000 gives up silently after about 11 seconds, and fn is
            // never called.
            if (countdown <= 0) return;

            var el = jQuery.Select(selector);
            if (el.Length == 0)
                Window.SetTimeout(() => ForElement(selector, fn, --countdown), 11);
            else
                fn(el);
        }

        public static void ForObject(object o, string has, Action fn) { ForObject(o, has, fn, 1000); }

        public static void ForObject(object o, string has, Action fn, int countdown) {
            if (countdown <= 0) return;

            // The == null test in script also treats an undefined member as missing.
            if (Script.Literal("{0}[{1}]", o, has) == null)
                Window.SetTimeout(() => ForObject(o, has, fn, --countdown), 11);
            else
                fn.Invoke();
        }
    }
}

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
            var pos = (Pos)(object)el.GetOffset();
            jQueryPosition rel = el.OffsetParent().GetOffset();
            pos.Top = pos.Top - rel.Top;
            pos.Left = pos.Left - rel.Left;
            return (jQueryPosition)(object)pos;
        }

        public static void CopyPosition(jQueryObject el1, jQueryObject el2) {
            jQueryPosition pos = GetPosition(el1);
            el2.CSS(new {
                top = pos.Top,
                left = pos.Left
            });
        }

        [AlternateSignature]
        public extern static void ForElement(string selector, Action <jQueryObject > fn);

        public static void ForElement(string selector, Action<jQueryObject> fn, int countdown) {
            if (Arguments.Length < 3) countdown = 1000;
            if (countdown <= 0) return;

            var el = jQuery.Select(selector);
            if (el.Length == 0)
                Window.SetTimeout(() => ForElement(selector, fn, --countdown), 11);
            else
                fn(el);
        }

        [AlternateSignature]
        public extern static void ForObject(object o, string has, Action fn);

        public static void ForObject(object o, string has, Action fn, int countdown) {
            if (Arguments.Length < 4) countdown = 1000;
            if (countdown <= 0) return;

            if (!(bool)Script.Literal("{0}[{1}]", o, has))
                Window.SetTimeout(() => ForObject(o, has, fn, --countdown), 11);
            else
                fn.Invoke();
        }
    }
}

/*
 * Static helpers that the page script shares: URL building from the page's address, adding styles
 * and scripts at most once, numbering ids, logging, string formatting, a dimming overlay, reading
 * stored values, and a server folder listing. Several lean on each other. Hider adds its rule
 * through AddStyleOnce. GetDirAw builds its address with Uri.Join from ThemeBase.AppUri, packs its
 * form with PhpData, fills a DirMap through jQuery.Extend and then moves its Await chain on.
 * GetLocal reads LocalStore and parses the text as JSON. The shared state is PluginUrl, the id
 * counter and one random generator.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Serialization;
using System.Text.RegularExpressions;
using Awaiter;
using jQueryApi;
using ThemeChain;

namespace Nsb
{
    public static class Dirt
    {
        /// <summary>
        /// AppUrl hands this back unchanged, so it stays null until something assigns it.
        /// </summary>
        public static string PluginUrl;

        // The site's root, from the page's location.
        public static string FrontUrl
        {
            get { return new System.Uri(Window.Location.Href).GetLeftPart(UriPartial.Authority) + "/"; }
        }

        public static string AppUrl
        {
            get { return PluginUrl; }
        }
    }

    public static class Uri
    {
        // The parts joined by single slashes, empty parts skipped.
        public static string Join(params string[] parts)
        {
            string url = null;
            foreach (var part in parts)
            {
                if (String.IsNullOrEmpty(part)) continue;
                url = url == null ? part : url.TrimEnd('/') + "/" + part.TrimStart('/');
            }
            return url ?? "";
        }
    }
}

namespace Nsb.Classes
{
    public class Actor
    {
        public jQueryObject Element;
        public int FadeIn;
        public int FadeOut;

        /// <summary>
        /// The 1 ms timer makes fn start after the current code has returned, not inside it.
        /// </summary>
        protected void Defer(Action fn)
        {
            Window.SetTimeout(fn, 1);
        }
    }

    public static class Css
    {
        public static jQueryObject AddStyle(string css)
        {
            // The new style element is returned so that callers such as AddStyleOnce can tag it.
            return jQuery.FromHtml("<style/>").Html(css).AppendTo(jQuery.Select("head"));
        }

        public static void AddStyleOnce(string key, string css)
        {
            bool found = false;
            // Each stops as soon as its callback returns false. The assignment sets found, and the
            // negation returns false on the first style whose data-key equals key, so the scan
            // ends with found true.
            jQuery.Select("style").Each((i, el) => !(found = jQuery.FromElement(el).GetAttribute("data-key") == key));
            // The data-key attribute is what later calls match on; without it, each call would add
            // the style again.
            if (!found) AddStyle(css).Attribute("data-key", key);
        }

        public static void AddStyleOnce(string css)
        {
            // The css text serves as its own key, so identical text is added only once, and null
            // adds nothing. Hider's rule, for one, is added only once however often Hider runs.
            if (css != null) AddStyleOnce(css, css);
        }
    }

    public static class Formulas
    {
        private static readonly Random Random = new Random();
        private static int _lastId;

        public static string NewId
        {
            // _lastId is raised before use and never reset, so ids run nsb1, nsb2, and so on
            // across all callers.
            get { return "nsb" + ++_lastId; }
        }

        // An index from 0 to max.
        public static int RandomOf(int max)
        {
            // Random.Next's bound is exclusive, hence max + 1. RandomOf(2) gives 0, 1 or 2, and
            // RandomOf(0) always gives 0.
            return Random.Next(max + 1);
        }
    }

    public static class Inform
    {
        public static void Debug(string format, params object[] args)
        {
            // args fill {0}, {1} and so on in format, and a literal brace must be doubled or
            // Format throws. Calls to Debug.WriteLine are compiled away unless DEBUG is defined.
            System.Diagnostics.Debug.WriteLine(String.Format(format, args));
        }

        public static void Error(string format, params object[] args)
        {
            // Output goes to standard error with an "Error: " prefix, and the same brace rule
            // applies.
            Console.Error.WriteLine("Error: " + String.Format(format, args));
        }
    }

    public static class Strings
    {
        public static string WordJoin(string a, string b)
        {
            // Null counts as empty and the outer spaces are trimmed, so WordJoin("a", null) is "a"
            // and WordJoin("a", "b") is "a b".
            return ((a ?? "") + " " + (b ?? "")).Trim();
        }

        public static string ParaCase(string s)
        {
            // Only the first character is raised, so "hello world" becomes "Hello world", and null
            // or empty gives "".
            return String.IsNullOrEmpty(s) ? "" : s.Substring(0, 1).ToUpper() + s.Substring(1);
        }

        public static string AddCommas(this string s)
        {
            // A comma goes at each point inside a word that is followed by whole groups of three
            // digits up to the end of the digit run. So "1234567" becomes "1,234,567", and "999"
            // stays as it is.
            return Regex.Replace(s, @"\B(?=(\d{3})+(?!\d))", ",");
        }
    }

    // Glass over the page, under the elements of class AboveGlass.
    public static class Cluster
    {
        public static void Hider(bool show, double opacity = 0.5)
        {
            // Any earlier glass is removed first, so repeated calls keep at most one overlay, and
            // Hider(false) only removes it.
            jQuery.Select(".ClusterGlass").Remove();
            if (!show) return;
            // The 1001 lifts elements of class AboveGlass over the glass's 1000.
            Css.AddStyleOnce(".AboveGlass {z-index: 1001}");
            jQuery.FromHtml("<div class='ClusterGlass'/>").CSS(new
            {
                position = "fixed", top = 0, left = 0, width = "100%", height = "100%",
                background = "black", opacity = opacity, zIndex = 1000
            }).AppendTo(Document.Body);
        }
    }

    public static class FbApi
    {
        // Facebook's SDK script, added to the page once.
        public static void IncludeFacebookApi()
        {
            // The script's id is the marker: once it is present, later calls return before adding
            // a second fb-root or script.
            if (jQuery.Select("#facebook-jssdk").Length > 0) return;
            jQuery.FromHtml("<div id='fb-root'/>").AppendTo(Document.Body);
            jQuery.FromHtml("<script id='facebook-jssdk' src='//connect.facebook.net/en_US/all.js#xfbml=1'></script>").AppendTo(Document.Body);
        }
    }

    /// <summary>
    /// jQuery.Extend fills these fields by matching names with the keys of the JSON reply, so
    /// renaming a field loses its value.
    /// </summary>
    public sealed class DirMap
    {
        public string dirpath;
        public List<string> dirs;
        public List<string> files;
        public List<int> sizes;
        public List<string> imgsizes;
    }

    public static class FileBlobBase
    {
        // The fields of data as the form data of a PHP endpoint.
        public static Dictionary PhpData(object data)
        {
            // An anonymous object such as new { dir = "img", imgsizes = true } becomes a
            // Dictionary holding dir and imgsizes.
            return (Dictionary)jQuery.Extend(new Dictionary(), data);
        }

        // Lists a folder under the app's root: its folders, files and their sizes, and WxH image sizes when imgSizes.
        public static void GetDirAw(Await aw, string path, bool imgSizes)
        {
            // The signature fits Await.AddAw<string, bool>, so this can run as a step of a chain.
            // The reply arrives later, and only Success calls Done. On failure the error is only
            // logged, and the steps after this one do not run.
            jQuery.Ajax(new jQueryAjaxOptions
            {
                Url = Uri.Join(ThemeBase.AppUri, "FileBlob.php"),
                Type = "POST",
                DataType = "json",
                Data = PhpData(new { dir = path, imgsizes = imgSizes }),
                Success = (data, status, request) =>
                {
                    // Result is set before Done because, when this is the last step, Done passes
                    // Result on to the parent chain.
                    aw.Result = jQuery.Extend(new DirMap(), data);
                    aw.Done();
                },
                Error = (request, status, error) => Inform.Error("Listing {0} failed: {1}", path, error.Message)
            });
        }
    }
}

namespace Nsb.Web
{
    public static class Storage
    {
        // The JSON value stored under key in local storage, or null.
        public static object GetLocal(string key)
        {
            // A missing key gives null. Stored text that is not JSON is not caught here, so
            // Parse's failure reaches the caller.
            var json = (string)Nsb.Storage.LocalStore.Get(key);
            return json == null ? null : Json.Parse(json);
        }
    }
}

namespace Nsb.Storage
{
    public static class LocalStore
    {
        public static object Get(string key)
        {
            // A key that was never stored gives null.
            return Window.LocalStorage.GetValueOrDefault(key);
        }
    }

    public static class SessionStore
    {
        public static object Get(string key)
        {
            return Window.SessionStorage.GetValueOrDefault(key);
        }
    }
}

/*
 * Holds the plugin base URLs and the site-wide flags that widgets derived from it read. The static
 * constructor builds the URLs from Dirt.FrontUrl, points Dirt.PluginUrl at this plugin's URL, and
 * reads NewStuff from local storage, defaulting to false. ClosedSign sets SiteClosed and shows a
 * full-page notice.
 */
using jQueryApi;
using System.Html;
using Nsb;
using Nsb.Classes;
using Nsb.Web;

namespace ElneLix
{
    public class Grass : Actor
    {
        static Grass()
        {
            BelriniaGamesUrl = Dirt.FrontUrl + "wp-content/plugins/belrinia-games/";
            ElneLixUrl = Dirt.FrontUrl + "wp-content/plugins/elnelix/";
            // A missing stored value falls back to false.
            NewStuff = (bool)(Storage.GetLocal("NewStuff") ?? false);
            Dirt.PluginUrl = ElneLixUrl;
        }

        public static string BelriniaGamesUrl;
        public static string ElneLixUrl;
        private static bool _isTest;
        public static bool NewStuff;
        public static bool SiteClosed;

        public static bool IsTest { get { return _isTest; } set { _isTest = value; } }

        public static void ClosedSign()
        {
            // A true "NotClosed" value in local storage skips the notice and leaves SiteClosed
            // false.
            if ((bool)(Storage.GetLocal("NotClosed") ?? false)) return;
            // Dollop checks this flag in DoScript, Display, DoAction, DoClickEvent and Scrobble.
            SiteClosed = true;
            var el = jQuery.FromHtml("<div style='position:absolute;color:yellow;text-align:center;font-size:24pt;z-index:99999'/>")
                .Html("Closed for maintenance,<br>try again soon.");
            Cluster.Hider(true, 0.9);
            // Centred on the window and shifted 200 px up, above the overlay from Cluster.Hider.
            el.AppendTo(Document.Body).FadeIn()
                .Plugin<Jewl>().Position(new
                {
                    my = "center", at = "center",
                    of = Window.Self, offset = "0 -200"
                });
        }
    }
}

/*
 * Builds markup for a rule, a Facebook like box and a comments box for the current page, omitting
 * each one whose noline, nolike or nocomments option is set. It stores the markup as the content,
 * displays it, then includes the Facebook API.
 */
using System.Html;
using Nsb;
using Nsb.Classes;
using jQueryApi;

namespace ElneLix
{
    public class Social : Dollop
    {
        static Social()
        {
            Scrobble(".plf-social", el => new Social().WpSetFrom(el));
        }

        public override Dollop Display()
        {
            string con = "";
            // & and ' become entities because the URL sits inside single-quoted data-href
            // attributes; for example, "a&b" becomes "a&amp;b".
            string href = Window.Location.Href.Replace("&", "&amp;").Replace("'", "&#39;");
            if (!Opts.noline)
                con+="<hr>";
            if (!Opts.nolike)
                con += "<div class='fb-like' data-href='" + href + "' data-send='true' data-width='470' data-show-faces='true' data-font='tahoma'></div>";
            if (!Opts.nocomments)
                con += "<div class='fb-comments' data-href='" + href + "' data-num-posts='2' data-width='470'></div>";
            Opts.content = con;
            base.Display();
            FbApi.IncludeFacebookApi();
            return this;
        }
    }
}

/*
 * Prepends a clickable marker to an element that shows or hides another element, its text flipping
 * between [+] and [-].
 */
using System.Linq;
using Nsb;
using Nsb.Classes;
using jQueryApi;

namespace ElneLix
{
    public class PnPageFlow
    {
        private static void AddExpander(jQueryObject el, jQueryObject show)
        {
            jQueryObject exp = jQuery.FromHtml("<b>[+] </b>");
            exp.Click(e => {
                // Real visibility is read on each click, so the label corrects itself after one
                // click if it starts out wrong.
                if (show.Is(":visible"))
                {
                    exp.Html("<b>[+] </b>");
                    show.Hide();
                }
                else
                {
                    exp.Html("<b>[-] </b>");
                    show.Show();
                }
            });
            el.Prepend(exp);
        }
    }
}

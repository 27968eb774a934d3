/*
 * Shows one random line of the content option as a quote with an attribution and replaces it on a
 * timer. Initialize splits the content into lines. Display then picks a line and starts the
 * interval, and each tick fades the element out over 2000 before showing another random line. The
 * text after the last "--" in a line becomes the attribution.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Linq;
using Nsb.Classes;
using Nsb;
using jQueryApi;


namespace ElneLix
{
    public class Quote : Dollop
    {
        private List<string> _quotes = new List<string>();
        public int AutomateTime = 23000; //23 seconds unless overridden
        private int _automaterTmr;

        static Quote()
        {
            Scrobble(".plf-quote", el => new Quote().WpSetFrom(el));
        }
        public Quote()
        {
            FadeIn = 2000;
        }
        public override Dollop Initialize(jQueryObject el)
        {
            _quotes = new Transcribe(Opts.content).Lines();
            return this;
        }

        public void ShowRandom()
        {
            ShowAt(Formulas.RandomOf(_quotes.Count - 1));
        }
        protected void ShowAt(int idx)
        {
            // Does nothing for an index out of range or when there is no element.
            if (Element.Length > 0 && idx >= 0 && idx < _quotes.Count)
            {
                string quote = _quotes[idx];
                string[] parts = quote.Split("--");
                // Only the last "--" separates the author; for example, "A--B--Ann" is rejoined as
                // "A--B" with the author "Ann".
                if (parts.Length > 2)
                {
                    string[] np = new string[2];
                    np[0] = "";
                    for (int i = 0; i < parts.Length - 1; i++)
                        np[0] = np[0] + (i > 0 ? "--" : "") + parts[i];
                    np[1] = parts[parts.Length - 1];
                    parts = np;
                }
                quote = String.Format("{0}<br><div style='clear:both;float:right;'>-- {1}</div>", parts[0], parts[1]);
                // The hidden span records the 1-based position, for example "(3 of 10)" for index
                // 2 in ten lines.
                quote += String.Format(" <span style='font-size:9pt;display:none'>({0} of {1})</span>", idx + 1, _quotes.Count);
                Element.Hide().Empty()
                    .Append(jQuery.FromHtml("<span/>").Html(quote)).FadeIn(2000);
            }
        }

        public override Dollop Display()
        {
            ShowRandom();
            ReAutomate();
            return this;
        }
        
        public void ReAutomate()
        {
            // The old interval is cleared first, so repeated Display calls leave a single timer
            // running.
            Window.ClearInterval(_automaterTmr);
            _automaterTmr = Window.SetInterval(()=> {
                Element.FadeOut(2000, () => {
                    ShowRandom();
                });
            }, AutomateTime);
        }

    }
}

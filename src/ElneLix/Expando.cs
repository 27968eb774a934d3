/*
 * Gives Scrobble a factory for .plf-expando elements whose Dollop fades in over 600 and, on
 * display, prepends a Closer unless noclose is set.
 */
using System.Linq;
using Nsb.Classes;
using Nsb;
using jQueryApi;

namespace ElneLix
{
    public class Expando : Dollop
    {
        static Expando()
        {
            Scrobble(".plf-expando", el => new Expando().WpSetFrom(el));
        }
        public Expando()
        {
            FadeIn = 600;
        }

        public override Dollop Display()
        {
            base.Display();
            if (!Opts.noclose)
                this.Element.Prepend(Closer(this.Element));
            return this;
        }
    }
}

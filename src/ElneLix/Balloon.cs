/*
 * Builds balloons for .plf-balloon elements; each uses a FadeIn of 600 and gets a closer unless
 * Opts.noclose is set.
 */
using Nsb.Classes;
using jQueryApi;

namespace ElneLix {
	public class Balloon : Dollop {
		static Balloon() {
			Scrobble(".plf-balloon", (el) => new Balloon().WpSetFrom(el));
		}

		public Balloon() {
			FadeIn = 600;
		}

		public override Dollop Display() {
			base.Display();
			if (!Opts.noclose) {
				Element.Prepend(Closer(Element));
			}
			return this;
		}
	}
}

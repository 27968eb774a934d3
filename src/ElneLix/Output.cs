/*
 * Fills .plf-output elements with HTML read from local or session storage under Opts.item, as
 * chosen by Opts.type.
 */
using System.Runtime.CompilerServices;
using Nsb.Classes;
using Nsb.Storage;
using jQueryApi;

namespace ElneLix {
	public class Output : Dollop {
		static Output() {
			Scrobble(".plf-output", (el) => new Output().WpSetFrom(el));
		}

		public override Dollop Display() {
			string html = null;
			switch (Opts.type) {
				case "local":
					html = (string) LocalStore.Get(Opts.item);
					break;
				case "session":
					html = (string) SessionStore.Get(Opts.item);
					break;
			}

			// A type other than local or session leaves html null before the span replaces the
			// element.
			ReplaceElement(jQuery.FromHtml("<span/>").Html(html));

			Element.Show();
			return this;
		}
	}
}

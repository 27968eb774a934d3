/*
 * Turns .plf-banner elements, or banners made through Create, into rounded, shadowed banner boxes
 * whose stylesheet is injected into the page once per type name.
 */
using Nsb.Classes;
using System;
using jQueryApi;

namespace ElneLix {
	using System.Html;

	public class Banner : Dollop {
		private const string ClassCss = @"
.dollop-banner {
	position: relative;
	width: 80%;
	margin: 0 auto 20px;
	padding: 0 20px;
	border: 1px solid #800;
	-webkit-border-radius: 20px;
	-moz-border-radius: 20px;
	border-radius: 20px;
	background: #fefcea;
	background: -moz-linear-gradient(top,#fefcea 21%,#ffff99 100%);
	background: -webkit-gradient(linear,left top,left bottom,color-stop(21%,#fefcea),color-stop(100%,#ffff99));
	background: -webkit-linear-gradient(top,#fefcea 21%,#ffff99 100%);
	background: -o-linear-gradient(top,#fefcea 21%,#ffff99 100%);
	background: -ms-linear-gradient(top,#fefcea 21%,#ffff99 100%);
	background: linear-gradient(to bottom,#fefcea 21%,#ffff99 100%);
	-moz-box-shadow: 2px 2px 10px 7px #555;
	-webkit-box-shadow: 2px 2px 10px 7px #555;
	box-shadow: 2px 2px 10px 7px #555;
}
        ";

		static Banner() {
			Scrobble(".plf-banner", (el) => new Banner().WpSetFrom(el));
		}

		public Banner() {
			// Keyed on the full type name, so the stylesheet is added on the first construction
			// and skipped for every later banner.
			Css.AddStyleOnce(typeof (Banner).FullName, ClassCss);
		}

		public Banner Create(Action<WpOptions> fn) {
			var dollop = (Banner) CreateDollop("banner", "<div/>", fn);
			// Appends this instance's outer element to the document body before the created banner
			// is returned.
			OuterElement.AppendTo(Document.Body);
			return dollop;
		}
	}
}

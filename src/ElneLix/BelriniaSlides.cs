/*
 * Parses HTML into slide items: the markup goes into a temporary offscreen div, each li with
 * non-blank content becomes a slide, and the div is removed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Html;
using jQueryApi;

namespace ElneLix {
	public class BelriniaSlides {
		public static List<BelriniaSlideItem> GetSlidesFromString(string txt) {
			var content = jQuery.FromHtml("<div class='Offscreen'/>").Html(txt).AppendTo(Document.Body);
			var slides = GetSlidesFromElements(jQuery.Select("li", content));
			content.Remove();
			return slides;
		}

		public static List<BelriniaSlideItem> GetSlidesFromContent(WpOptions opts) {
			return GetSlidesFromString(opts.content);
		}

		public static List<BelriniaSlideItem> GetSlidesFromElements(jQueryObject el) {
			var ls = new List<BelriniaSlideItem>();
			el.Each((i, domEl) => {
				var j = jQuery.FromElement(domEl);
				var content = j.GetHtml().Trim();
				// Whitespace-only items are skipped, but the stored content is the untrimmed HTML;
				// href and title are left empty.
				if (!String.IsNullOrEmpty(content)) {
					var slide = new BelriniaSlideItem("", "", j.GetHtml());
					ls.Add(slide);
				}
				// Returning true keeps Each iterating over all items.
				return true;
			});
			return ls;
		}
	}

	public sealed class BelriniaSlideItem {
		public string content;
		public string href;
		public string title;

		public BelriniaSlideItem(string href, string title, string content) {
			this.href = href;
			this.title = title;
			this.content = content;
		}
	}
}

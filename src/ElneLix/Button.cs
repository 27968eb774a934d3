/*
 * Builds styled push buttons from .plf-button elements or Create, driven by the Opts set before
 * Dispatch. Dispatch swaps the element for a button or div face and records the face HTML. It then
 * applies optional height, centering and click wrapping, and stores the instance on its dollop-key
 * container before the base dispatch runs. Disable and Enable share _disabler: disabling lays an
 * absolutely positioned div over the button, and enabling removes it and rewrites the face.
 */
using System;
using System.Html;
using Nsb.Classes;
using jQueryApi;

namespace ElneLix {
	public class Button : Dollop {
		private const string ClassCss = @"
.PlayFlowBtn {
    font-size: 12pt;
    font-family: helvetica,arial;
    text-shadow: 1px 1px 2px rgba(0,0,0,.5);
}
div.dollop-button {
	position: relative;
	margin: 0;
	padding: 0;
    cursor: pointer;
    border: none;
	-webkit-border-radius: 20px;
	-moz-border-radius: 20px;
	border-radius: 20px;
    background: #ebf4c3; /* Old browsers */
    background: -moz-linear-gradient(top, #ebf4c3 0%, #b1dd73 45%, #398235 100%); /* FF3.6+ */
    background: -webkit-gradient(linear, left top, left bottom, color-stop(0%,#ebf4c3), color-stop(45%,#b1dd73), color-stop(100%,#398235)); /* Chrome,Safari4+ */
    background: -webkit-linear-gradient(top, #ebf4c3 0%,#b1dd73 45%,#398235 100%); /* Chrome10+,Safari5.1+ */
    background: -o-linear-gradient(top, #ebf4c3 0%,#b1dd73 45%,#398235 100%); /* Opera 11.10+ */
    background: -ms-linear-gradient(top, #ebf4c3 0%,#b1dd73 45%,#398235 100%); /* IE10+ */
    background: linear-gradient(to bottom, #ebf4c3 0%,#b1dd73 45%,#398235 100%); /* W3C */
    -moz-box-shadow: 1px 1px 5px 2px #444;
	-webkit-box-shadow: 1px 1px 5px 2px #444;
	box-shadow: 1px 1px 5px 2px #444;
}

div.dollop-button:hover {
    background: #f8ffe8; /* Old browsers */
    background: -moz-linear-gradient(top, #f8ffe8 0%, #e3f5ab 52%, #b7df2d 100%); /* FF3.6+ */
    background: -webkit-gradient(linear, left top, left bottom, color-stop(0%,#f8ffe8), color-stop(52%,#e3f5ab), color-stop(100%,#b7df2d)); /* Chrome,Safari4+ */
    background: -webkit-linear-gradient(top, #f8ffe8 0%,#e3f5ab 52%,#b7df2d 100%); /* Chrome10+,Safari5.1+ */
    background: -o-linear-gradient(top, #f8ffe8 0%,#e3f5ab 52%,#b7df2d 100%); /* Opera 11.10+ */
    background: -ms-linear-gradient(top, #f8ffe8 0%,#e3f5ab 52%,#b7df2d 100%); /* IE10+ */
    background: linear-gradient(to bottom, #f8ffe8 0%,#e3f5ab 52%,#b7df2d 100%); /* W3C */
}

button.dollop-button-button {
    padding: 0 5px;
}
        ";
		/// <summary>
		/// Overlay covering the button while disabled; null whenever enabled.
		/// </summary>
		private jQueryObject _disabler;
		private jQueryObject _span;

		static Button() {
			Scrobble(".plf-button", (el) => new Button().WpSetFrom(el));
		}

		public Button() {
			Css.AddStyleOnce(typeof (Button).FullName, ClassCss);
		}

		public override Dollop Dispatch() {
			// The span is attached to the body and removed again at once, leaving _span holding
			// the parsed content detached.
			_span =
				jQuery.FromHtml("<span class='ButtonSpan'/>").Html(Opts.content).AppendTo(Document.Body);
			_span.Remove();
			VerticalCenter();

			// Opts.basic chooses a native button element with the padding class; otherwise a
			// styled div is used.
			if (Opts.basic) {
				ReplaceElement(jQuery.FromHtml("<button class='dollop-button-button btn-face'/>"));
			} else {
				ReplaceElement(jQuery.FromHtml("<div class='btn-face'/>"));
			}
			// Stores the original content as data 'face' on the nearest .btn-face, which can be
			// the element itself.
			Element.Closest(".btn-face").Data("face", Opts.content);

			if (Opts.height != 0) {
				Element.Closest(".playflow-wrapper").CSS(new Dictionary("height", Opts.height));
			}

			// Centering wraps the outer element in a new centered div placed where it stood, then
			// sets auto side margins.
			if (Opts.center) {
				Element.Closest(".playflow-centerer").CSS(new Dictionary("text-align", "center"));
				var newEl = jQuery.FromHtml("<div align='center' style='text-align:center;vertical-align:middle'/>");
				OuterElement.ReplaceWith(newEl);
				newEl.Append(OuterElement);
				OuterElement.CSS(new Dictionary("margin-left", "auto", "margin-right", "auto"));
			}

			// The full-size block link around the inner content makes the whole button area
			// clickable and routes clicks through DoClickEvent.
			if (Opts.click != null) {
				var link =
					jQuery.FromHtml("<a style='display:block;width:100%;height:100%'/>")
						.Click((e) => DoClickEvent(Opts.click, e));
				OuterElement.WrapInner(link);
			}

			Element.AddClass("PlayFlowBtn");
			// Registers this instance on the nearest dollop-key container, so it can be looked up
			// from the DOM.
			Element.Closest(DotDollopKey).Data(DollopKey, this);

			return base.Dispatch();
		}

		public override Dollop Display() {
			base.Display();
			Window.SetTimeout(() => {
			}, 1);
			return this;
		}

		public override void Disable(string face) {
			// Calling Enable first removes any earlier overlay, so repeated Disable calls leave
			// just one.
			Enable(face);
			_disabler =
				jQuery.FromHtml("<div/>").AppendTo(Document.Body).CSS(new Dictionary("position", "absolute", "width",
					OuterElement.GetWidth(), "height", OuterElement.GetHeight()));
			// Aligns the overlay's top-left corner with the button's, so it covers the width and
			// height measured above.
			_disabler.Plugin<Jewl>().Position(new Dictionary("my", "left top", "at", "left top", "of", OuterElement));
		}

		public override void Enable(string face) {
			if (_disabler != null) {
				_disabler.Remove();
			}
			_disabler = null;
			Element.Html(face);
		}

		public Button Create(Action<WpOptions> fn) {
			return (Button) CreateDollop("button", "<span/>", fn);
		}

		public Button ApnTo(jQueryObject el) {
			OuterElement.AppendTo(el);
			return this;
		}
	}
}

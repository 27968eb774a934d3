/*
 * Shows live share and line counters fetched from UrTenCounter.php on the games server. Each
 * Counter builds its own labelled element with a type-dependent class, then starts polling. Every
 * poll writes the share total into every share counter on the page and, when the line total
 * changes, flashes the line counters and counts up toward the new value. _lastCounters is static,
 * so all instances compare against the last fetched totals. Update posts an increment for this
 * counter's type and triggers an early poll.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using Nsb.Classes;
using jQueryApi;

namespace ElneLix {
	public class Counter : Dollop {
		private const string ClassCss = @"
div.BelriniaCounter {
    position: relative;
    width: 130px;
}
div.BelriniaCounterBack {
    position: relative;
    margin: 0;
    text-align: center;
	-webkit-border-radius: 7px;
	-moz-border-radius: 7px;
	border-radius: 7px;
    opacity: 0.75;
}
div.BelriniaCounterText {
    position: absolute;
    top: 0;
    left: 0;
    right: 0;
    margin: 0;
    text-align: center;
    background: transparent;
    font-family: times new roman;
}
div.BelriniaCounter label {
    display: block;
    margin: 3px auto;
    font-family: times new roman;
    font-style: italic;
    text-align: center;
}

div.BelriniaLineCounter {
    float: right;
    width: 160px;
    margin-top: -55px;
    margin-right: 20px;
}
div.BelriniaShareCounter {
    margin: 8px auto;
}
div.BelriniaLineCounter div.BelriniaCounterDual {
    padding: 8px 4px;
    color: black;
    font-size: 16pt;
    text-shadow: 1px 1px 2px rgba(190,0,0,.5);
}
div.BelriniaShareCounter div.BelriniaCounterDual {
    padding: 8px 4px;
    color: white;
    font-size: 16pt;
}
div.BelriniaLineCounter div.BelriniaCounterBack {
    background: gold;
	-moz-box-shadow: inset 0 -1px 10px 4px #333;
	-webkit-box-shadow: inset 0 -1px 10px 4px #333;
	box-shadow: inset 0 -1px 10px 4px #333;
}
div.BelriniaShareCounter div.BelriniaCounterBack {
    background: black;
	-moz-box-shadow: inset 0 -1px 10px 4px #999;
	-webkit-box-shadow: inset 0 -1px 10px 4px #999;
	box-shadow: inset 0 -1px 10px 4px #999;
}
div.BelriniaLineCounter label {
    font-size: 11pt;
}
div.BelriniaShareCounter label {
    font-size: 14pt;
}

        ";

		/// <summary>
		/// Shared by all instances; holds zeroes until the first successful poll.
		/// </summary>
		private static BelriniaCounters _lastCounters = new BelriniaCounters();
		private readonly string CounterPhp = "UrTenCounter.php";
		private readonly string LinesClass = "BelriniaLineCounter";
		private readonly string ShareClass = "BelriniaShareCounter";
		private readonly CounterConfig _config;
		private int _displayCounterTmr;

		public Counter(Dictionary config) {
			// Config values override the defaults; a type other than shares or lines keeps
			// whatever className the config supplied.
			_config = (CounterConfig) jQuery.Extend(new CounterConfig(), config);

			Css.AddStyleOnce(typeof (Counter).Name, ClassCss);

			switch (_config.type) {
				case "shares":
					_config.className = ShareClass;
					break;
				case "lines":
					_config.className = LinesClass;
					break;
			}

			Element =
			jQuery.FromHtml(
				String.Format(
					@"<div class='BelriniaCounter {0}'><div class='BelriniaCounterDual BelriniaCounterBack'>&nbsp;</div><div class='BelriniaCounterDual BelriniaCounterText'>&nbsp;</div><label>{1}</label></div>",
					_config.className, _config.label));

			if (_config.title != null) {
				Element.Attribute("title", _config.title);
			}

			Window.SetTimeout(DisplayAllCounters, 100);
		}

		public void DisplayAllCounters() {
			// Clearing before rescheduling keeps one 5-second poll per instance even when it is
			// also called by the timeout and by Update.
			Window.ClearInterval(_displayCounterTmr);
			_displayCounterTmr = Window.SetInterval(DisplayAllCounters, 5000);

			jQuery.Ajax(new jQueryAjaxOptions {
				Url = Uri.Join(Grass.BelriniaGamesUrl, CounterPhp),
				Type = "GET",
				Success = delegate(object data, string status, jQueryXmlHttpRequest xr) {
					var newCounters = (BelriniaCounters) jQuery.Extend(new BelriniaCounters(), data);
					// Updates every matching element on the page, not only this instance's.
					jQuery.Select("."+ShareClass+" div.BelriniaCounterText").Html(newCounters.shares.ToString().AddCommas());

					if (_lastCounters.lines != newCounters.lines) {
						var lines1 = _lastCounters.lines;
						var lines2 = newCounters.lines;
						// With no previous total, the count starts one below the new value, so
						// only the final number is shown.
						if (lines1 == 0) {
							lines1 = lines2 - 1;
						}
						// Limits the count-up to 100 steps: going from 200 to 500 starts at 400
						// and shows 401 through 500.
						lines1 = Math.Max(lines1, lines2 - 100);

						var lines = jQuery.Select("." + LinesClass + " div.BelriniaCounterText");
						// Prev selects the back layer, whose opacity pulses to 1 and back to 0.75
						// as a flash.
						lines.Prev()
						 .Animate(new Dictionary("opacity", "1"), new Dictionary("duration", 50, "queue", true))
						 .Animate(new Dictionary("opacity", "0.75"), new Dictionary("duration", 50, "queue", true));

						IncrementLines(lines, lines1, lines2);
					}
					_lastCounters = newCounters;
				}
			});
		}

		private void IncrementLines(jQueryObject lines, int lines1, int lines2) {
			// Each call shows one more number and reschedules itself after 5 ms until lines2 is
			// reached; if the total went down, nothing is written.
			if (lines1 < lines2) {
				lines1++;
				lines.Html(lines1.ToString().AddCommas());
				Window.SetTimeout(() => IncrementLines(lines, lines1, lines2), 5);
			}
		}

		/// <summary>
		/// Strips spaces and dots from the #UrTenSig value, lowercases it and compares it to a
		/// fixed string; when it matches, Update posts nothing.
		/// </summary>
		public static bool MyIsTest {
		    get {
		        return jQuery.Select("#UrTenSig").GetValue().Replace(" ", "").Replace(".", "").Trim().ToLowerCase() == "williamjeffersonclinton";
		    }
		}

		public void Update() {
			if (MyIsTest) return;
			var data = new CounterData();
			data.update = true;
			data.type = _config.type;
			jQuery.Ajax(new jQueryAjaxOptions {Url = Uri.Join(Grass.BelriniaGamesUrl, CounterPhp), Type="POST", Data = data});
			// Polls shortly after the POST is sent, without waiting for its response.
			Window.SetTimeout(DisplayAllCounters, 100);
		}
	}

	public sealed class BelriniaCounters {
		public int shares;
		public int lines;
	}

	public sealed class CounterData {
		public string type;
		public bool update;
	}

	public sealed class CounterConfig {
		public string className;
		public string label;
		public string title;
		public string type;
	}
}

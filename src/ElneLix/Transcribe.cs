/*
 * Splits stored text into trimmed, non-empty pieces: paragraphs at [break] markers, or lines after
 * curly quotes become straight quotes and paragraph tags, br tags and breaks become newlines. Both
 * methods append to and return one shared list, so repeated or mixed calls accumulate their
 * results in call order.
 */
using System;
using System.Collections.Generic;
using Nsb;
using Nsb.Classes;
using jQueryApi;

namespace ElneLix
{
    public class Transcribe
    {
        readonly string _intxt;
        readonly List<string> _list = new List<string>();
        public Transcribe(String text)
        {
            _intxt = text;
            // Null or empty text only reports an error and triggers the debugger, and construction
            // still completes.
            if (string.IsNullOrEmpty(text))
            {
                Nsb.Classes.Inform.Error("PnPageFlow.Transcribe text empty");
                System.Script.Literal("debugger");
            }
        }
        public List<String> Paragraphs()
        {
            string[] paras = _intxt.Trim().Split("[break]");
            foreach (string t in paras)
            {
                string p = t.Trim();
                if (!string.IsNullOrEmpty(p))
                    _list.Add(p);
            }
            return _list;
        }
        public List<String> Lines()
        {
            // Runs of newlines collapse to one, so "a<br><br>b" yields the two lines "a" and "b".
            string[] lins = _intxt.Trim().Replace("“", "\"")
                .Replace("”", "\"")
                .Replace("\r", "")
                .Replace("<p>", "")
                .Replace("</p>", "\n")
                .Replace("[break]", "\n")
                .ReplaceRegex((RegularExpression)System.Script.Literal("/<br\\s?\\/?>/ig"), "\n")
                .ReplaceRegex((RegularExpression)System.Script.Literal("/\\n+/g"), "\n")//the g indicates a replace all
                .Trim().Split("\n");
            foreach (string t in lins)
            {
                string p = t.Trim();
                if (!string.IsNullOrEmpty(p))
                    _list.Add(p);
            }
            return _list;
        }
    }
}

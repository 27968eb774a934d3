// Stand-in for Script#'s runtime: the members of its mscorlib that ElneLix calls, acting as their JavaScript.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using jQueryApi;

namespace System
{
    public static class Script
    {
        // Only the literals ElneLix writes: "jQuery()", "debugger", "{0}[{1}]" and regular expressions.
        public static object Literal(string code, params object[] args)
        {
            if (code == "jQuery()") return new jQueryObject();
            if (code == "debugger") return null;
            if (code == "{0}[{1}]") return Member(args[0], (string)args[1]);
            if (code.StartsWith("/")) return new RegularExpression(code);
            throw new NotSupportedException("Script.Literal " + code);
        }

        internal static object Member(object o, string name)
        {
            if (o is IDictionary<string, object> d) return d.TryGetValue(name, out var v) ? v : null;
            var f = o?.GetType().GetField(name);
            if (f != null) return f.GetValue(o);
            return o?.GetType().GetProperty(name)?.GetValue(o);
        }

        // An object's own fields and properties, or a dictionary's entries, by name.
        internal static Dictionary<string, object> Props(object o)
        {
            if (o is IDictionary<string, object> d) return new Dictionary<string, object>(d);
            var props = new Dictionary<string, object>();
            if (o == null) return props;
            foreach (var f in o.GetType().GetFields()) props[f.Name] = f.GetValue(o);
            foreach (var p in o.GetType().GetProperties()) if (p.GetIndexParameters().Length == 0) props[p.Name] = p.GetValue(o);
            return props;
        }
    }

    public static class Number
    {
        public static int ParseInt(object value)
        {
            if (value is int i) return i;
            if (value is double d) return double.IsNaN(d) ? 0 : (int)Math.Truncate(d);
            // Text without leading digits, and NaN, give 0 here, where JavaScript's parseInt gives
            // NaN.
            var m = Regex.Match(value?.ToString() ?? "", @"^\s*[-+]?\d+");
            return m.Success ? int.Parse(m.Value, CultureInfo.InvariantCulture) : 0;
        }

        public static double ParseDouble(string value)
        {
            // No exponent is read, so "1e3" gives 1 here but 1000 from JavaScript's parseFloat.
            var m = Regex.Match(value ?? "", @"^\s*[-+]?(\d+\.?\d*|\.\d+)");
            return m.Success ? double.Parse(m.Value, CultureInfo.InvariantCulture) : double.NaN;
        }
    }

    // Dates read the stand-in's virtual clock, in ms.
    public class Date
    {
        /// <summary>
        /// The clock starts at 0 with the program, so times here are not milliseconds since the
        /// Unix epoch as in JavaScript.
        /// </summary>
        private readonly int _time = System.Html.Window.Now;

        public int GetTime()
        {
            return _time;
        }
    }

    public class RegularExpression
    {
        internal readonly Regex Regex;
        internal readonly bool Global;

        public RegularExpression(string literal)
        {
            int end = literal.LastIndexOf('/');
            string flags = literal.Substring(end + 1);
            Global = flags.Contains('g');
            Regex = new Regex(literal.Substring(1, end - 1), flags.Contains('i') ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        public bool Test(string s)
        {
            return Regex.IsMatch(s);
        }
    }

    // JavaScript's plain object: a missing key reads as null.
    public class Dictionary : Dictionary<string, object>
    {
        public Dictionary(params object[] keyValues)
        {
            for (int i = 0; i + 1 < keyValues.Length; i += 2) base[(string)keyValues[i]] = keyValues[i + 1];
        }

        public new object this[string key]
        {
            get { return TryGetValue(key, out var v) ? v : null; }
            set { base[key] = value; }
        }
    }

    public static class ScriptStrings
    {
        public static string ToLowerCase(this string s)
        {
            return s.ToLowerInvariant();
        }

        public static string Substr(this string s, int start)
        {
            // A negative start throws here, where JavaScript's substr counts it from the end.
            return s.Substring(start);
        }

        public static char CharAt(this string s, int index)
        {
            // An index out of range throws here, where JavaScript's charAt returns an empty
            // string.
            return s[index];
        }

        public static string Unescape(this string s)
        {
            // A %u sequence with four hex digits is left as it is here, while JavaScript's
            // unescape decodes it.
            return Uri.UnescapeDataString(s);
        }

        public static string[] Match(this string s, RegularExpression re)
        {
            var first = re.Regex.Match(s);
            if (!re.Global) return first.Success ? first.Groups.Cast<Group>().Select(g => g.Value).ToArray() : null;
            var all = re.Regex.Matches(s).Select(m => m.Value).ToArray();
            return all.Length > 0 ? all : null;
        }

        public static string ReplaceRegex(this string s, RegularExpression re, string replacement)
        {
            return re.Global ? re.Regex.Replace(s, replacement) : re.Regex.Replace(s, replacement, 1);
        }
    }
}

namespace ScriptSharp
{
    // Script#'s System.Type; src finds it first through a global alias.
    public static class Type
    {
        // As JavaScript's "in": a field that holds nothing was never set.
        public static bool HasField(object o, string name)
        {
            var f = o.GetType().GetField(name);
            return f != null && !Equals(f.GetValue(o), f.FieldType.IsValueType ? System.Activator.CreateInstance(f.FieldType) : null);
        }

        public static string GetScriptType(object o)
        {
            if (o is string) return "string";
            if (o is bool) return "boolean";
            if (o is int || o is double) return "number";
            return o is System.Delegate ? "function" : "object";
        }
    }
}

namespace System.Serialization
{
    // JSON as JavaScript reads it: objects become Dictionary, arrays List<object>, numbers double.
    public static class Json
    {
        public static object Parse(string json)
        {
            using (var doc = JsonDocument.Parse(json)) return Value(doc.RootElement);
        }

        private static object Value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary();
                    foreach (var p in e.EnumerateObject()) d[p.Name] = Value(p.Value);
                    return d;
                case JsonValueKind.Array: return e.EnumerateArray().Select(Value).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveNameAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveCaseAttribute : Attribute
    {
    }
}

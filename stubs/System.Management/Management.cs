// A stand-in for WMI, not WMI itself. WMI is part of Windows and Mono's System.Management only
// throws NotImplementedException, so this assembly of the same name holds just the members that
// Atlas Nebula's Collector calls. Each WQL query (SELECT props FROM Class, with an optional
// WHERE Prop = value) is answered from a repository file of class instances with typed values,
// whose path the environment variable WMI_REPOSITORY gives; with none set, or a file that cannot
// be read, every query returns no instances.
//
// The repository file: a line "[ClassName]" starts an instance of that class (the namespace is
// not part of it, as the class names do not repeat across namespaces); each following line
// "Property : Type = value" sets one property. Types are String, Boolean, Byte, UInt16, UInt32,
// UInt64, Int16, Int32, Int64 and arrays of them (UInt16[] = 8, 10), values in the invariant
// culture; a CIM datetime is a String as in WMI. "Property : Type = null" leaves it empty. Blank
// lines and lines starting with # are skipped.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// The error WMI gives for a property that the query did not select or the class lacks.
    /// </summary>
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    /// <summary>
    /// One instance: its selected properties with the values of the repository file.
    /// </summary>
    public class ManagementBaseObject : IDisposable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal HashSet<string> Selected;
        internal string ClassName;

        /// <summary>
        /// A selected property that the instance has no value for gives null, as an empty WMI
        /// property does; one that was not selected is an error, as in WMI.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                if (Selected != null && !Selected.Contains(propertyName))
                    throw new ManagementException("Not found: " + ClassName + "." + propertyName);
                object v;
                return Values.TryGetValue(propertyName, out v) ? v : null;
            }
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementBaseObject> items;
        internal ManagementObjectCollection(List<ManagementBaseObject> items) { this.items = items; }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        static readonly Regex Wql = new Regex(
            @"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<cls>\w+)(\s+WHERE\s+(?<wp>\w+)\s*=\s*(?<wv>'[^']*'|""[^""]*""|\S+))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        readonly string query;

        /// <summary>
        /// The scope (a WMI namespace) is accepted as on Windows; the class name alone picks the
        /// instances.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString) { query = queryString; }

        public ManagementObjectCollection Get()
        {
            Match m = Wql.Match(query ?? "");
            if (!m.Success) throw new ManagementException("Invalid query: " + query);
            HashSet<string> selected = null;
            string props = m.Groups["props"].Value.Trim();
            if (props != "*")
            {
                selected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string p in props.Split(',')) selected.Add(p.Trim());
            }
            string cls = m.Groups["cls"].Value, wp = m.Groups["wp"].Value, wv = m.Groups["wv"].Value.Trim('\'', '"');
            var found = new List<ManagementBaseObject>();
            foreach (var inst in Repository.Load())
            {
                if (!string.Equals(inst.ClassName, cls, StringComparison.OrdinalIgnoreCase)) continue;
                if (wp.Length > 0)
                {
                    object v;
                    // WQL compares the property's value; strings ignore case and Booleans are
                    // written TRUE or FALSE.
                    if (!inst.Values.TryGetValue(wp, out v) || v == null) continue;
                    string have = v is bool ? ((bool)v ? "TRUE" : "FALSE") : Convert.ToString(v, CultureInfo.InvariantCulture);
                    if (!string.Equals(have, wv, StringComparison.OrdinalIgnoreCase)) continue;
                }
                var o = new ManagementBaseObject { ClassName = inst.ClassName, Selected = selected };
                foreach (var kv in inst.Values)
                    if (selected == null || selected.Contains(kv.Key)) o.Values[kv.Key] = kv.Value;
                found.Add(o);
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose() { }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>
        /// A CIM datetime is yyyymmddHHMMSS.mmmmmm then the sign and the offset from UTC in
        /// minutes; the result is in local time, as on Windows.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            if (dmtfDate == null || dmtfDate.Length < 14) throw new ArgumentOutOfRangeException("dmtfDate");
            var d = DateTime.ParseExact(dmtfDate.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            int us;
            if (dmtfDate.Length >= 21 && int.TryParse(dmtfDate.Substring(15, 6), NumberStyles.None, CultureInfo.InvariantCulture, out us))
                d = d.AddTicks(us * 10L);
            int off;
            if (dmtfDate.Length >= 25 && int.TryParse(dmtfDate.Substring(21, 4), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out off))
                return DateTime.SpecifyKind(d.AddMinutes(-off), DateTimeKind.Utc).ToLocalTime();
            return d;
        }
    }

    /// <summary>
    /// Reads the repository file named by WMI_REPOSITORY, anew for every query, so a test or a
    /// rescan sees the file as it stands.
    /// </summary>
    static class Repository
    {
        static readonly Regex Line = new Regex(@"^(?<name>\w+)\s*:\s*(?<type>\w+)(?<arr>\[\])?\s*=\s*(?<value>.*)$");

        internal static List<ManagementBaseObject> Load()
        {
            var list = new List<ManagementBaseObject>();
            string path = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return list;
            ManagementBaseObject cur = null;
            int n = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                n++;
                string s = raw.Trim();
                if (s.Length == 0 || s[0] == '#') continue;
                if (s[0] == '[' && s[s.Length - 1] == ']')
                {
                    cur = new ManagementBaseObject { ClassName = s.Substring(1, s.Length - 2).Trim() };
                    list.Add(cur);
                    continue;
                }
                Match m = Line.Match(s);
                if (cur == null || !m.Success)
                    throw new ManagementException(path + ":" + n + ": expected [Class] or Property : Type = value");
                string type = m.Groups["type"].Value, value = m.Groups["value"].Value.Trim();
                object v;
                if (value == "null") v = null;
                else if (m.Groups["arr"].Success)
                {
                    string[] parts = value.Length == 0 ? new string[0] : value.Split(',');
                    Array a = Array.CreateInstance(TypeOf(type), parts.Length);
                    for (int i = 0; i < parts.Length; i++) a.SetValue(Parse(type, parts[i].Trim()), i);
                    v = a;
                }
                else v = Parse(type, value);
                cur.Values[m.Groups["name"].Value] = v;
            }
            return list;
        }

        static Type TypeOf(string type)
        {
            Type t = Type.GetType("System." + type, false, true);
            if (t == null || !t.IsPrimitive && t != typeof(string))
                throw new ManagementException("Unknown type: " + type);
            return t;
        }

        static object Parse(string type, string value)
        {
            Type t = TypeOf(type);
            if (t == typeof(string)) return value;
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }
    }
}

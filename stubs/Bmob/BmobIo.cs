// Stand-in for the Bmob SDK's data classes (cn.bmob.io): tables, typed values, query, row reader/writer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace cn.bmob.io
{
    /// <summary>A row type: readFields fills it from a stored row, write lists the columns to save.</summary>
    public class BmobTable
    {
        public string objectId { get; set; }
        public string createdAt { get; set; }
        public string updatedAt { get; set; }

        public virtual void readFields(BmobInput input)
        {
            objectId = input.getString("objectId");
            createdAt = input.getString("createdAt");
            updatedAt = input.getString("updatedAt");
        }

        public virtual void write(BmobOutput output, bool all) { }
    }

    public class BmobInput
    {
        readonly IDictionary<string, object> row;
        internal BmobInput(IDictionary<string, object> row) { this.row = row; }
        object Raw(string name) => row.TryGetValue(name, out var v) ? v : null;

        public string getString(string name) => (string)BmobValue.To(typeof(string), Raw(name));
        public BmobInt getInt(string name) => (BmobInt)BmobValue.To(typeof(BmobInt), Raw(name));
        public BmobBoolean getBoolean(string name) => (BmobBoolean)BmobValue.To(typeof(BmobBoolean), Raw(name));
        public BmobFile getFile(string name) => (BmobFile)BmobValue.To(typeof(BmobFile), Raw(name));
        public List<T> getList<T>(string name) => (List<T>)BmobValue.To(typeof(List<T>), Raw(name));
    }

    public class BmobOutput
    {
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        /// <summary>A null value is not sent (so an update leaves that column as it is).</summary>
        public void Put(string key, object value) { if (value != null) fields[key] = BmobValue.Normalize(value); }
    }

    public class BmobQuery
    {
        internal readonly Dictionary<string, object> where = new Dictionary<string, object>();
        internal bool count;
        public BmobQuery WhereEqualTo(string column, object value) { where[column] = BmobValue.Normalize(value); return this; }
        /// <summary>Also return the number of matches (QueryCallbackData.count).</summary>
        public BmobQuery Count() { count = true; return this; }
    }

    public class BmobInt
    {
        readonly int value;
        public BmobInt(int value) { this.value = value; }
        public int Get() => value;
        public static implicit operator BmobInt(int value) => new BmobInt(value);
        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public class BmobBoolean
    {
        readonly bool value;
        public BmobBoolean(bool value) { this.value = value; }
        public bool Get() => value;
        public override string ToString() => value ? "true" : "false";
    }

    public class BmobFile
    {
        public string filename { get; set; }
        public string url { get; set; }
    }

    /// <summary>Conversions between script values and the store's JSON-like values (always copies).</summary>
    internal static class BmobValue
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static object Normalize(object v)
        {
            switch (v)
            {
                case null: case string _: case bool _: return v;
                case BmobInt i: return (long)i.Get();
                case BmobBoolean b: return b.Get();
                case BmobFile f: return new Dictionary<string, object> { { "__type", "File" }, { "filename", f.filename }, { "url", f.url } };
                case int _: case long _: case short _: case byte _: case sbyte _: case uint _: case ushort _: case ulong _: return Convert.ToInt64(v, Inv);
                case float _: case double _: case decimal _: return Convert.ToDouble(v, Inv);
                case IDictionary d:
                    var r = new Dictionary<string, object>();
                    foreach (DictionaryEntry e in d) r[Convert.ToString(e.Key, Inv)] = Normalize(e.Value);
                    return r;
                case IEnumerable e: return e.Cast<object>().Select(Normalize).ToList();
                default: return v;
            }
        }

        public static bool Same(object a, object b)
            => a is long || a is double ? (b is long || b is double) && Convert.ToDouble(a, Inv) == Convert.ToDouble(b, Inv) : Equals(a, b);

        public static object To(Type t, object v)
        {
            if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v as string ?? Convert.ToString(v, Inv);
            if (t == typeof(BmobInt)) return new BmobInt(Convert.ToInt32(v, Inv));
            if (t == typeof(BmobBoolean)) return new BmobBoolean(Convert.ToBoolean(v, Inv));
            if (t == typeof(BmobFile))
                return v is IDictionary<string, object> d
                    ? new BmobFile { filename = d.TryGetValue("filename", out var n) ? n as string : null, url = d.TryGetValue("url", out var u) ? u as string : null }
                    : throw new InvalidCastException("not a file: " + v);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in (IEnumerable)v) list.Add(To(t.GetGenericArguments()[0], x));
                return list;
            }
            return t == typeof(object) ? v : Convert.ChangeType(v, t, Inv);
        }
    }
}

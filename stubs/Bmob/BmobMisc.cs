// Stand-in for the rest of the Bmob SDK the scripts name: callbacks, replies, errors, debug log, JSON dump.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace cn.bmob.http
{
    public delegate void BmobCallback<T>(T resp, cn.bmob.exception.BmobException exception);
}

namespace cn.bmob.response
{
    public class QueryCallbackData<T>
    {
        public List<T> results { get; set; }
        public int count { get; set; }
    }

    public class CreateCallbackData
    {
        public string objectId { get; set; }
        public string createdAt { get; set; }
    }

    public class UpdateCallbackData
    {
        public string updatedAt { get; set; }
    }
}

namespace cn.bmob.exception
{
    public class BmobException : Exception
    {
        public BmobException(string message) : base(message) { }
    }
}

namespace cn.bmob.tools
{
    public static class BmobDebug
    {
        static Action<object> logger;
        public static void Register(Action<object> log) { logger = log; }
        internal static void Log(object message) => logger?.Invoke(message);
    }
}

namespace cn.bmob.json
{
    public class JsonAdapter
    {
        public static readonly JsonAdapter JSON = new JsonAdapter();

        public string ToDebugJsonString(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj is cn.bmob.io.BmobTable t ? cn.bmob.api.BmobStore.Fields(t) : cn.bmob.io.BmobValue.Normalize(obj));
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case long _: case double _: sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
                case IDictionary<string, object> d:
                    sb.Append('{');
                    var first = true;
                    foreach (var kv in d) { if (!first) sb.Append(','); first = false; Write(sb, kv.Key); sb.Append(':'); Write(sb, kv.Value); }
                    sb.Append('}');
                    break;
                case IList l:
                    sb.Append('[');
                    for (var i = 0; i < l.Count; i++) { if (i > 0) sb.Append(','); Write(sb, l[i]); }
                    sb.Append(']');
                    break;
                default:
                    sb.Append('"').Append(v.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n")).Append('"');
                    break;
            }
        }
    }
}

// Namespaces the scripts import but take nothing from.
namespace cn.bmob.scope { internal static class Anchor { } }
namespace cn.bmob.drawable { internal static class Anchor { } }
namespace cn.bmob.config { internal static class Anchor { } }

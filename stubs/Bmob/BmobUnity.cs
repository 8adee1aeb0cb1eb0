// Stand-in for the Bmob Unity SDK's BmobUnity component and the in-process table store behind it (no network).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using cn.bmob.exception;
using cn.bmob.http;
using cn.bmob.io;
using cn.bmob.response;
using cn.bmob.tools;
using UnityEngine;

namespace cn.bmob.api
{
    /// <summary>The SDK component: each request is answered from BmobStore, and its callback comes on a later frame
    /// (dropped if this component has been destroyed, as the real SDK's request coroutine would be).</summary>
    public class BmobUnity : MonoBehaviour
    {
        public void Find<T>(string tablename, BmobQuery query, BmobCallback<QueryCallbackData<T>> callback) where T : BmobTable, new()
            => BmobStore.Send(this, callback, () => BmobStore.Find<T>(tablename, query));

        public void Create(string tablename, BmobTable data, BmobCallback<CreateCallbackData> callback)
            => BmobStore.Send(this, callback, () => BmobStore.Create(tablename, data));

        public void Update(string tablename, string objectId, BmobTable data, BmobCallback<UpdateCallbackData> callback)
            => BmobStore.Send(this, callback, () => BmobStore.Update(tablename, objectId, data));
    }

    /// <summary>Stand-in only (tests and start/ use it, the scripts never do): the cloud's tables, rows kept as
    /// dictionaries of JSON-like values (string, bool, long, double, List&lt;object&gt;, Dictionary; a file is
    /// {"__type":"File","filename","url"}). Starts empty; emptied by Reset and by Host.Reset.</summary>
    public static class BmobStore
    {
        static readonly Dictionary<string, List<Dictionary<string, object>>> tables = new Dictionary<string, List<Dictionary<string, object>>>();
        static readonly List<(int frame, BmobUnity owner, Action deliver)> pending = new List<(int, BmobUnity, Action)>();
        static int frames, lastId;

        static BmobStore() { Host.OnFrame += Deliver; Host.OnReset += Reset; }

        public static void Reset() { tables.Clear(); pending.Clear(); lastId = 0; }

        /// <summary>Adds a row as the cloud would hold it; objectId/createdAt/updatedAt are set here. Returns the objectId.</summary>
        public static string Insert(string table, IDictionary<string, object> fields)
            => Add(table, fields.ToDictionary(kv => kv.Key, kv => BmobValue.Normalize(kv.Value)));

        /// <summary>The live rows of a table (empty if it has none).</summary>
        public static List<Dictionary<string, object>> Rows(string table) => Table(table).ToList();

        static List<Dictionary<string, object>> Table(string table)
        {
            if (!tables.TryGetValue(table, out var rows)) tables[table] = rows = new List<Dictionary<string, object>>();
            return rows;
        }

        static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        static string Add(string table, Dictionary<string, object> row)
        {
            var id = "ob" + (++lastId).ToString("D8");
            row["objectId"] = id;
            row["createdAt"] = Now();
            row["updatedAt"] = row["createdAt"];
            Table(table).Add(row);
            return id;
        }

        internal static Dictionary<string, object> Fields(BmobTable data)
        {
            var output = new BmobOutput();
            data.write(output, false);
            return output.fields;
        }

        internal static QueryCallbackData<T> Find<T>(string table, BmobQuery query) where T : BmobTable, new()
        {
            var results = Table(table)
                .Where(row => query.where.All(w => BmobValue.Same(row.TryGetValue(w.Key, out var v) ? v : null, w.Value)))
                .Select(row => { var t = new T(); t.readFields(new BmobInput(row)); return t; })
                .ToList();
            return new QueryCallbackData<T> { results = results, count = query.count ? results.Count : 0 };
        }

        internal static CreateCallbackData Create(string table, BmobTable data)
        {
            var row = Fields(data);
            return new CreateCallbackData { objectId = Add(table, row), createdAt = (string)row["createdAt"] };
        }

        internal static UpdateCallbackData Update(string table, string objectId, BmobTable data)
        {
            var row = Table(table).FirstOrDefault(r => Equals(r["objectId"], objectId))
                ?? throw new BmobException("object not found for " + objectId + ".");
            foreach (var kv in Fields(data)) row[kv.Key] = kv.Value;   // unset (null) fields were not written: they keep their value
            row["updatedAt"] = Now();
            return new UpdateCallbackData { updatedAt = (string)row["updatedAt"] };
        }

        internal static void Send<R>(BmobUnity owner, BmobCallback<R> callback, Func<R> request)
        {
            R resp = default;
            BmobException error = null;
            try { resp = request(); }
            catch (Exception e) { error = e as BmobException ?? new BmobException(e.Message); BmobDebug.Log("[Bmob] " + error.Message); }
            pending.Add((frames, owner, () => callback?.Invoke(resp, error)));
        }

        // Runs once per frame after Update: delivers what was asked before the previous frame's delivery, so a
        // callback never arrives in the frame of its request.
        static void Deliver()
        {
            var due = pending.Where(p => p.frame < frames).ToList();
            pending.RemoveAll(p => p.frame < frames);
            foreach (var p in due)
            {
                if (p.owner == null) continue;
                try { p.deliver(); } catch (Exception e) { Debug.LogException(e); }
            }
            frames++;
        }
    }
}

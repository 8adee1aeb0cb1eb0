// Stand-in for the lesson backend's HTTP API (kidlessons, activation service, IMEI, park app): a local HTTP proxy/server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Backend
{
    /// <summary>One request the server received.</summary>
    public class BackendRequest
    {
        public string Method, Host, Path, Query, Body;
        public override string ToString() => Method + " " + Host + Path + (Query.Length > 0 ? "?" + Query : "") + " " + Body;
    }

    public class BackendServer
    {
        class User { public int Id; public string UserName, Phone, Imei, Birthday, ReceiverMobile, Address; public int Gender, Age; }
        class Work { public int Id, Uid, Votes, IsPrize; public string TypeName; }

        readonly object gate = new object();
        readonly Dictionary<string, string> codes = new Dictionary<string, string>();
        readonly List<User> users = new List<User>();
        readonly List<Dictionary<string, string>> orders = new List<Dictionary<string, string>>();
        readonly List<Work> works = new List<Work>();
        readonly List<BackendRequest> requests = new List<BackendRequest>();
        readonly System.Random random = new System.Random();
        int nextId = 1;
        TcpListener listener;
        Thread acceptThread;
        volatile bool running;

        public int Port { get; private set; }
        public string ProxyUrl => "http://127.0.0.1:" + Port + "/";

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            running = true;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "BackendServer" };
            acceptThread.Start();
        }

        public void Stop()
        {
            running = false;
            listener?.Stop();
            acceptThread?.Join(2000);
        }

        // ---- test hooks (stand-in only) ----
        /// <summary>The code last sent by VerifyCode/Post to this phone (the SMS a person would read), or null.</summary>
        public string LastCode(string phone) { lock (gate) return codes.TryGetValue(phone, out var c) ? c : null; }
        /// <summary>Stores a park-app work for a user; returns its id.</summary>
        public int AddWork(int uid, string typeName, int votes = 0, int isPrize = 0)
        { lock (gate) { var w = new Work { Id = nextId++, Uid = uid, TypeName = typeName, Votes = votes, IsPrize = isPrize }; works.Add(w); return w.Id; } }
        /// <summary>What the QR-code address page would store for a user.</summary>
        public void SetAddress(int uid, string name, string mobile, string address)
        { lock (gate) foreach (var u in users) if (u.Id == uid) { u.UserName = name; u.ReceiverMobile = mobile; u.Address = address; } }
        public List<BackendRequest> Requests { get { lock (gate) return requests.ToList(); } }

        void AcceptLoop()
        {
            while (running)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => { try { Serve(client); } catch (Exception) { } finally { client.Close(); } });
            }
        }

        static string ReadLine(Stream s)
        {
            var b = new List<byte>();
            for (int i = 0; i < 65536; i++)
            {
                int c = s.ReadByte();
                if (c < 0) break;
                if (c == '\n') return Encoding.UTF8.GetString(b.ToArray()).TrimEnd('\r');
                b.Add((byte)c);
            }
            return b.Count > 0 ? Encoding.UTF8.GetString(b.ToArray()) : null;
        }

        void Serve(TcpClient client)
        {
            client.ReceiveTimeout = client.SendTimeout = 10000;
            var s = client.GetStream();
            string line = ReadLine(s);
            if (string.IsNullOrEmpty(line)) return;
            var parts = line.Split(' ');
            if (parts.Length < 2) return;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < 200; i++)
            {
                string h = ReadLine(s);
                if (string.IsNullOrEmpty(h)) break;
                int c = h.IndexOf(':');
                if (c > 0) headers[h.Substring(0, c).Trim()] = h.Substring(c + 1).Trim();
            }
            string target = parts[1], host = headers.TryGetValue("Host", out var hv) ? hv : "";
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                var u = new Uri(target);
                host = u.Authority; target = u.PathAndQuery;
            }
            int q = target.IndexOf('?');
            string path = q < 0 ? target : target.Substring(0, q), query = q < 0 ? "" : target.Substring(q + 1);
            if (headers.TryGetValue("Expect", out var ex) && ex.StartsWith("100", StringComparison.Ordinal))
            { var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"); s.Write(cont, 0, cont.Length); }
            int len = headers.TryGetValue("Content-Length", out var cl) && int.TryParse(cl, out var n) ? Math.Min(n, 1 << 20) : 0;
            var body = new byte[len];
            for (int got = 0; got < len;) { int r = s.Read(body, got, len - got); if (r <= 0) break; got += r; }
            var req = new BackendRequest { Method = parts[0].ToUpperInvariant(), Host = host, Path = path, Query = query, Body = Encoding.UTF8.GetString(body) };
            lock (gate) requests.Add(req);

            string json; int status = 200;
            lock (gate) json = Handle(req);
            if (json == null) { status = 404; json = "{\"success\":false,\"message\":\"not found\"}"; }
            var payload = Encoding.UTF8.GetBytes(json);
            var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") +
                "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + payload.Length + "\r\nConnection: close\r\n\r\n");
            s.Write(head, 0, head.Length);
            s.Write(payload, 0, payload.Length);
            s.Flush();
        }

        // ---- the API: answers from the stored state and what was sent ----
        string Handle(BackendRequest r)
        {
            var a = Fields(r);
            string Get(string k) => a.TryGetValue(k, out var v) && v != null ? v : "";
            switch (r.Path.TrimEnd('/').ToLowerInvariant())
            {
                case "/verifycode/post":
                {
                    string phone = Get("phoneNumber");
                    if (phone.Length != 11 || !phone.All(char.IsDigit)) return Reply("statusMsg", "手机号码格式不正确", "verifyCode", null);
                    string code = random.Next(100000, 1000000).ToString(CultureInfo.InvariantCulture);
                    codes[phone] = code;
                    return Reply("statusMsg", "成功", "verifyCode", code);
                }
                case "/clientuser/register":
                {
                    string phone = Get("phoneNumber");
                    if (phone.Length == 0 || !codes.TryGetValue(phone, out var code) || code != Get("verifyCode"))
                        return "{\"success\":false,\"isReg\":false,\"message\":\"验证码错误\",\"data\":{\"id\":0,\"activateData\":0}}";
                    codes.Remove(phone);
                    var u = users.FirstOrDefault(x => x.Phone == phone);
                    bool existed = u != null;
                    if (u == null)
                    {
                        u = new User { Id = nextId++, Phone = phone, UserName = Get("userName"), Birthday = Get("birthday"),
                            Gender = Int(Get("gender")), Age = Int(Get("age")) };
                        users.Add(u);
                    }
                    if (Get("iMEI").Length > 0) u.Imei = Get("iMEI");
                    return "{\"success\":true,\"isReg\":" + B(existed) + ",\"message\":" + S(existed ? "登录成功!" : "注册成功!") +
                        ",\"data\":" + UserJson(u) + "}";
                }
                case "/clientuser/userinfo":
                {
                    var u = users.FirstOrDefault(x => x.Id.ToString(CultureInfo.InvariantCulture) == Get("uid"));
                    return u == null ? "{\"success\":false,\"message\":\"用户不存在\",\"data\":null}" : "{\"success\":true,\"message\":\"成功\",\"data\":" + UserJson(u) + "}";
                }
                case "/clientuser/activate":
                    // Activation days are never granted by the stand-in.
                    return "{\"success\":false,\"message\":\"激活失败\",\"data\":{\"uid\":" + Int(Get("Uid")) + ",\"activateData\":0}}";
                case "/orderinfo/addorder":
                {
                    if (!users.Any(x => x.Id.ToString(CultureInfo.InvariantCulture) == Get("userId")))
                        return "{\"success\":false,\"message\":\"用户不存在\",\"data\":null}";
                    var o = new Dictionary<string, string>();
                    foreach (var k in new[] { "userId", "name", "phoneNumber", "province", "city", "address", "productName", "price", "isPay", "isSend" }) o[k] = Get(k);
                    o["id"] = (nextId++).ToString(CultureInfo.InvariantCulture);
                    o["state"] = "UNPAID"; // no payment ever reaches this backend
                    orders.Add(o);
                    return "{\"success\":true,\"message\":\"成功\",\"data\":" + OrderJson(o) + "}";
                }
                case "/orderinfo/orders":
                    return "{\"success\":true,\"message\":\"成功\",\"data\":[" +
                        string.Join(",", orders.Where(o => o["userId"] == Get("userId")).Select(OrderJson)) + "]}";
                case "/customer/customer/imeidetails":
                {
                    var u = Get("imei").Length == 0 ? null : users.LastOrDefault(x => x.Imei == Get("imei"));
                    return u == null ? "{\"success\":false,\"message\":\"未找到\",\"data\":null}" : "{\"success\":true,\"message\":\"成功\",\"data\":" + UserJson(u) + "}";
                }
                case "/customer/opus/all":
                {
                    int page = Math.Max(1, Int(Get("page"))), rows = Int(Get("rows"));
                    var mine = works.Where(w => w.Uid.ToString(CultureInfo.InvariantCulture) == Get("uid")).ToList();
                    var shown = rows > 0 ? mine.Skip((page - 1) * rows).Take(rows) : mine;
                    return "{\"success\":true,\"message\":\"成功\",\"data\":{\"total\":" + mine.Count + ",\"rows\":[" + string.Join(",", shown.Select(WorkJson)) + "]}}";
                }
                case "/activty/opus/detaile":
                {
                    var w = works.FirstOrDefault(x => x.Id.ToString(CultureInfo.InvariantCulture) == Get("id"));
                    return w == null ? "{\"success\":false,\"message\":\"未找到\",\"data\":null}" : "{\"success\":true,\"message\":\"成功\",\"data\":" + WorkJson(w) + "}";
                }
            }
            return null;
        }

        static string UserJson(User u) =>
            "{\"id\":" + u.Id + ",\"userName\":" + S(u.UserName) + ",\"phoneNumber\":" + S(u.Phone) + ",\"gender\":" + u.Gender + ",\"age\":" + u.Age +
            ",\"birthday\":" + S(u.Birthday) + ",\"iMEI\":" + S(u.Imei) + ",\"receiverMobile\":" + S(u.ReceiverMobile) + ",\"address\":" + S(u.Address) +
            ",\"activateData\":0}";
        static string OrderJson(Dictionary<string, string> o) =>
            "{\"id\":" + o["id"] + "," + string.Join(",", o.Where(p => p.Key != "id").Select(p => S(p.Key) + ":" + S(p.Value))) + "}";
        static string WorkJson(Work w) =>
            "{\"id\":" + w.Id + ",\"uid\":" + w.Uid + ",\"typeName\":" + S(w.TypeName) + ",\"votes\":" + w.Votes + ",\"isPrize\":" + w.IsPrize + "}";
        static string Reply(params string[] kv)
        {
            var sb = new StringBuilder("{");
            for (int i = 0; i + 1 < kv.Length; i += 2) sb.Append(i > 0 ? "," : "").Append(S(kv[i])).Append(':').Append(S(kv[i + 1]));
            return sb.Append('}').ToString();
        }
        static string B(bool b) => b ? "true" : "false";
        static int Int(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        static string S(string v)
        {
            if (v == null) return "null";
            var sb = new StringBuilder("\"");
            foreach (char c in v)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        /// <summary>Query-string fields, then body fields (a flat JSON object as the scripts build it, or url-encoded).</summary>
        static Dictionary<string, string> Fields(BackendRequest r)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string body = r.Body.Trim();
            foreach (var src in new[] { r.Query, body.StartsWith("{") ? "" : body })
                foreach (var p in src.Split('&'))
                {
                    int e = p.IndexOf('=');
                    if (e > 0) d[Unescape(p.Substring(0, e))] = Unescape(p.Substring(e + 1));
                }
            if (body.StartsWith("{")) ParseFlatJson(body, d);
            return d;
        }
        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        static void ParseFlatJson(string s, Dictionary<string, string> d)
        {
            int i = 1;
            while (i < s.Length)
            {
                int k = s.IndexOf('"', i);
                if (k < 0) return;
                string key = ReadString(s, ref k);
                int colon = s.IndexOf(':', k);
                if (colon < 0) return;
                i = colon + 1;
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                if (i < s.Length && s[i] == '"') d[key] = ReadString(s, ref i);
                else
                {
                    int end = i;
                    while (end < s.Length && s[end] != ',' && s[end] != '}') end++;
                    string raw = s.Substring(i, end - i).Trim();
                    d[key] = raw == "null" ? null : raw;
                    i = end;
                }
                int comma = s.IndexOf(',', i);
                if (comma < 0) return;
                i = comma + 1;
            }
        }

        // Reads a JSON string starting at the quote at s[i]; leaves i after the closing quote.
        static string ReadString(string s, ref int i)
        {
            var sb = new StringBuilder();
            for (i++; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '"') { i++; break; }
                if (c == '\\' && i + 1 < s.Length)
                {
                    char e = s[++i];
                    if (e == 'u' && i + 4 < s.Length) { sb.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16)); i += 4; }
                    else sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'b' ? '\b' : e == 'f' ? '\f' : e);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}

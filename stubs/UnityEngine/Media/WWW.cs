// Stand-in for Unity's WWW and WWWForm: file:// reads files, http(s):// makes a real request with System.Net
// on a background thread, through the proxy the http_proxy variable names at the time of the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        /// <summary>A new dictionary on each call, holding the form's content type, as in Unity.</summary>
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    public class WWW : CustomYieldInstruction
    {
        readonly string urlValue;
        volatile bool done;
        byte[] result;
        string errorText;
        AssetBundle bundle;

        public WWW(string url) : this(url, null, null) { }
        /// <summary>With a body the request is a POST, without one a GET.</summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            urlValue = url;
            if (IsFile(url)) ReadFile(LocalPath(url));
            else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                var copy = headers == null ? null : new Dictionary<string, string>(headers);
                new Thread(() => Request(postData, copy)) { IsBackground = true }.Start();
            }
            else Finish(null, "<url> malformed");
        }
        WWW(string url, string bundleError) { urlValue = url; Finish(new byte[0], bundleError); }

        /// <summary>Bundles are local folders, so nothing is downloaded: file:// URLs name the folder; for http(s) the
        /// URL's last path segment (with or without its extension) is looked up under
        /// Application.dataPath/ABs/AndroidBundle/, where the project keeps its bundles.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, BundleFolder(url) == null ? "Cannot load AssetBundle: no bundle folder for " + url : null);
        }

        public string url { get { return urlValue; } }
        public bool isDone { get { return done; } }
        /// <summary>
        /// This is only ever 0 or 1, since no download progress is tracked; in Unity, progress
        /// rises from 0 to 1 as the data arrives.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public override bool keepWaiting { get { return !done; } }
        public string error { get { return done ? errorText : null; } }
        public byte[] bytes { get { return done && result != null ? result : new byte[0]; } }
        public string text { get { return Assets.Decode(bytes); } }

        /// <summary>A new texture from the downloaded image on each call.</summary>
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (bytes.Length > 0) t.LoadImage(bytes);
                return t;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!done || bundle != null) return bundle;
                string folder = BundleFolder(urlValue);
                bundle = folder == null ? null : AssetBundle.FromFolder(folder);
                return bundle;
            }
        }


        static bool IsFile(string url) { return url.StartsWith("file://", StringComparison.OrdinalIgnoreCase); }
        static string LocalPath(string url) { return Uri.UnescapeDataString(url.Substring("file://".Length)); }

        static string BundleFolder(string url)
        {
            if (IsFile(url)) { string p = LocalPath(url); return Directory.Exists(p) ? p : null; }
            string seg = url.Split('?', '#')[0].TrimEnd('/');
            seg = seg.Substring(seg.LastIndexOf('/') + 1);
            string root = Path.Combine(Application.dataPath, "ABs/AndroidBundle");
            foreach (var name in new[] { seg, Path.GetFileNameWithoutExtension(seg) })
                if (name.Length > 0 && Directory.Exists(Path.Combine(root, name))) return Path.Combine(root, name);
            return null;
        }

        void ReadFile(string path)
        {
            if (Directory.Exists(path)) Finish(new byte[0], null);
            else if (File.Exists(path)) Finish(File.ReadAllBytes(path), null);
            else Finish(null, "Couldn't open file " + path);
        }

        void Request(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(urlValue);
                req.Method = postData != null ? "POST" : "GET";
                // Read on each request: System.Net reads http_proxy only once a process.
                string proxy = Environment.GetEnvironmentVariable("http_proxy");
                if (!string.IsNullOrEmpty(proxy)) req.Proxy = new WebProxy(proxy);
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = h.Value;
                        else if (string.Equals(h.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)) req.UserAgent = h.Value;
                        else if (string.Equals(h.Key, "Accept", StringComparison.OrdinalIgnoreCase)) req.Accept = h.Value;
                        else req.Headers[h.Key] = h.Value;
                    }
                if (postData != null)
                {
                    req.ContentLength = postData.Length;
                    using (var s = req.GetRequestStream()) s.Write(postData, 0, postData.Length);
                }
                using (var resp = (HttpWebResponse)req.GetResponse()) Finish(ReadAll(resp), null);
            }
            catch (WebException e) when (e.Response is HttpWebResponse r)
            {
                using (r) Finish(ReadAll(r), (int)r.StatusCode + " " + r.StatusDescription);
            }
            catch (Exception e) { Finish(null, e.Message); }
        }

        static byte[] ReadAll(WebResponse resp)
        {
            using (var s = resp.GetResponseStream())
            using (var m = new MemoryStream()) { s.CopyTo(m); return m.ToArray(); }
        }

        void Finish(byte[] data, string err)
        {
            result = data;
            errorText = err;
            done = true;
        }
    }
}

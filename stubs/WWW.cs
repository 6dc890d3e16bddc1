// Stand-in for Unity's WWW (UnityEngine): real HTTP through the standard proxy setting (http_proxy),
// and file:// or jar:file://archive!/entry read from disk.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly string url;
        byte[] data = new byte[0];
        string failure;
        volatile bool done;

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("jar:file://") || url.StartsWith("file://"))
            {
                try { data = ReadLocal(url); }
                catch (Exception e) { failure = e.Message; }
                done = true;
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { failure = e.Message; }
                done = true;
            });
        }

        static byte[] ReadLocal(string url)
        {
            if (url.StartsWith("file://")) return File.ReadAllBytes(url.Substring(7));
            int bang = url.IndexOf("!/");
            using (ZipArchive zip = ZipFile.OpenRead(url.Substring(11, bang - 11)))
            {
                ZipArchiveEntry entry = zip.GetEntry(url.Substring(bang + 2));
                if (entry == null) throw new FileNotFoundException("no " + url.Substring(bang + 2) + " in the archive");
                using (MemoryStream copy = new MemoryStream())
                {
                    entry.Open().CopyTo(copy);
                    return copy.ToArray();
                }
            }
        }

        public bool isDone { get { return done; } }
        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return data; } }
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(data);
                t.name = Path.GetFileName(url);
                return t;
            }
        }
        /// <summary>
        /// Does nothing in this stub: a pending request still runs to its end, where Unity's
        /// Dispose aborts it and frees its data.
        /// </summary>
        public void Dispose() { }
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }
}

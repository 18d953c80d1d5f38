// Stand-in for the Unity engine (a host program, not rebuilt): web requests, done for real with .NET's HttpClient
// (file paths and file:// addresses are read from disk). A coroutine can yield a WWW: it waits until the request is
// done. Downloaded images and bundles are not decoded: texture and assetBundle are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

        public void AddBinaryData(string fieldName, byte[] contents) { files.Add(new KeyValuePair<string, byte[]>(fieldName, contents)); }

        // Plain fields are sent url-encoded; with binary data the form is sent as multipart data.
        internal HttpContent Content()
        {
            if (files.Count == 0) return new FormUrlEncodedContent(fields);
            MultipartFormDataContent multipart = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> f in fields) multipart.Add(new StringContent(f.Value), f.Key);
            foreach (KeyValuePair<string, byte[]> f in files)
            {
                ByteArrayContent part = new ByteArrayContent(f.Value);
                part.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                multipart.Add(part, f.Key, f.Key + ".dat");
            }
            return multipart;
        }
    }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        readonly Task task;
        byte[] result;
        string failure;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        long received, expected = -1;
        Texture2D image;
        AssetBundle bundle;

        public WWW(string url) { task = Run(url, null); }

        public WWW(string url, WWWForm form) { task = Run(url, form.Content()); }

        // Raw data is posted as a url-encoded form body, as the engine labels it.
        public WWW(string url, byte[] postData)
        {
            ByteArrayContent content = new ByteArrayContent(postData);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            task = Run(url, content);
        }

        // Nothing is cached on this host (see Caching): the bundle is downloaded.
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(url); }

        async Task Run(string address, HttpContent content)
        {
            try
            {
                Uri uri = new Uri(address, UriKind.RelativeOrAbsolute);
                if (!uri.IsAbsoluteUri || uri.IsFile)
                {
                    result = await File.ReadAllBytesAsync(uri.IsAbsoluteUri ? uri.LocalPath : address).ConfigureAwait(false);
                    return;
                }
                HttpRequestMessage request = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, uri) { Content = content };
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    lock (headers)
                    {
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                    expected = response.Content.Headers.ContentLength ?? -1;
                    MemoryStream body = new MemoryStream();
                    using (Stream s = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        byte[] buffer = new byte[81920];
                        int n;
                        while ((n = await s.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        {
                            body.Write(buffer, 0, n);
                            received += n;
                        }
                    }
                    result = body.ToArray();
                    if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                failure = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }

        public bool isDone { get { return task.IsCompleted; } }

        public override bool keepWaiting { get { return !isDone; } }

        public float progress
        {
            get
            {
                if (isDone) return 1f;
                return expected > 0 ? Math.Min(0.99f, (float)received / expected) : 0f;
            }
        }

        public string error { get { return isDone ? failure : null; } }

        public byte[] bytes { get { return isDone && result != null ? result : new byte[0]; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        // Header names are upper-cased.
        public Dictionary<string, string> responseHeaders
        {
            get { lock (headers) return new Dictionary<string, string>(headers); }
        }

        public Texture2D texture
        {
            // Each read gives the same Texture2D here; in Unity each read of texture makes a new
            // one.
            get { return image ?? (image = Texture2D.FromImage(bytes)); }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && isDone && failure == null) bundle = new AssetBundle();
                return bundle;
            }
        }

        /// <summary>
        /// Empty here, so a request still running carries on. Unity's Dispose aborts a download
        /// that is still in progress.
        /// </summary>
        public void Dispose() { }

        // Spaces become '+', other reserved characters %XX (of their bytes in the encoding).
        public static string EscapeURL(string s, Encoding e)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                // Hex digits come out upper-case here, as in "%2C"; Unity's EscapeURL writes them
                // lower-case, as in "%2c".
                if ((b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9') || b == '-' || b == '_' || b == '.' || b == '~') sb.Append((char)b);
                else if (b == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

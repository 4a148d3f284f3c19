// Stand-in for the Unity engine: WWW fetches an http(s) address, a file:// address or a plain path on a background task; WWWForm builds its POST body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.Zero });
        private volatile bool done;
        private long received, length = -1;
        private byte[] data = new byte[0];
        private string failure;
        private AssetBundle bundle;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            byte[] body = form?.data;
            string contentType = form?.headers["Content-Type"];
            Task.Run(() => Fetch(body, contentType));
        }

        public string url { get; }
        public bool isDone => done;
        public override bool keepWaiting => !done;
        public string error => done ? failure : null;
        public byte[] bytes => done ? data : new byte[0];
        /// <summary>
        /// Always decodes as UTF-8, while Unity uses the charset given in the response's
        /// Content-Type.
        /// </summary>
        public string text => Encoding.UTF8.GetString(bytes);

        public float progress
        {
            get
            {
                if (done) return 1f;
                long got = Interlocked.Read(ref received), total = Interlocked.Read(ref length);
                float p = total > 0 ? (float)got / total : 1f - 1f / (1f + got / 65536f);
                return Math.Min(p, 0.99f);
            }
        }

        // Nothing native is held here; the fetched data goes with the object.
        public void Dispose() { }

        public AssetBundle assetBundle
        {
            get
            {
                if (!done || failure != null) return null;
                return bundle ??= AssetBundle.FromBytes(data);
            }
        }

        private async Task Fetch(byte[] body, string contentType)
        {
            try
            {
                if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    await Download(body, contentType).ConfigureAwait(false);
                else
                    ReadFile();
            }
            catch (HttpRequestException e)
            {
                failure = "Cannot connect to destination host: " + e.Message;
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            // Set from a background task, so it can turn true between two frames, while Unity
            // updates WWW on the main thread.
            done = true;
        }

        private async Task Download(byte[] body, string contentType)
        {
            using var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            }
            using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            Interlocked.Exchange(ref length, response.Content.Headers.ContentLength ?? -1);
            using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            var answer = new MemoryStream();
            var chunk = new byte[16384];
            int n;
            while ((n = await stream.ReadAsync(chunk).ConfigureAwait(false)) > 0)
            {
                answer.Write(chunk, 0, n);
                Interlocked.Add(ref received, n);
            }
            data = answer.ToArray();
            if ((int)response.StatusCode >= 400)
                failure = (int)response.StatusCode + " " + response.ReasonPhrase;
        }

        private void ReadFile()
        {
            string path = url;
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(7);
                if (!File.Exists(path)) path = Uri.UnescapeDataString(path);
            }
            if (!File.Exists(path))
            {
                failure = "Couldn't open file " + path;
                return;
            }
            data = File.ReadAllBytes(path);
        }
    }

    public class WWWForm
    {
        private readonly List<(string name, string value)> fields = new List<(string, string)>();
        private readonly List<(string name, byte[] contents, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();
        private readonly string boundary = "unity" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) => fields.Add((fieldName, value ?? ""));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
            => files.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=" + boundary
        };

        public byte[] data
        {
            get
            {
                if (files.Count == 0)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(f.value))));
                var body = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
                foreach (var f in fields)
                    Write($"--{boundary}\r\nContent-Type: text/plain; charset=\"utf-8\"\r\nContent-Disposition: form-data; name=\"{f.name}\"\r\n\r\n{f.value}\r\n");
                foreach (var f in files)
                {
                    Write($"--{boundary}\r\nContent-Type: {f.mimeType}\r\nContent-Disposition: form-data; name=\"{f.name}\"; filename=\"{f.fileName}\"\r\n\r\n");
                    body.Write(f.contents, 0, f.contents.Length);
                    Write("\r\n");
                }
                Write($"--{boundary}--\r\n");
                return body.ToArray();
            }
        }
    }
}

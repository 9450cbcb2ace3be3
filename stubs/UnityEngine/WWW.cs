// Stand-in for the Unity engine: WWW (real HTTP through a shared HttpClient, finished in the background) and WWWForm.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        // One connection to each server: it takes the requests, and they come back, in the order that they were made.
        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { MaxConnectionsPerServer = 1 });
        static readonly SemaphoreSlim s_Finished = new SemaphoreSlim(0);
        static int s_Pending;
        volatile bool m_Done;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Interlocked.Increment(ref s_Pending);
            _ = Send(postData, headers);
        }

        public string url { get; }
        public bool isDone => m_Done;
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        // The downloaded image; nothing draws, so it is a blank texture.
        public Texture2D texture => new Texture2D(0, 0);
        public string error { get; private set; }

        async Task Send(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                foreach (var h in headers ?? new Dictionary<string, string>())
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                    else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using HttpResponseMessage response = await s_Client.SendAsync(request).ConfigureAwait(false);
                bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { error = e.Message; }
            finally
            {
                m_Done = true;
                Interlocked.Decrement(ref s_Pending);
                s_Finished.Release();
            }
        }

        // While requests are under way a frame lasts up to its real time (1/30 s), so that replies arrive as frames pass.
        internal static void Pace()
        {
            while (s_Finished.Wait(0)) { }
            if (Volatile.Read(ref s_Pending) > 0) s_Finished.Wait(TimeSpan.FromSeconds(EngineLoop.Step));
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
    }
}

// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking), not Unity itself: a real HTTP GET in the
// background, polled through isDone, error and downloadProgress. Only the members that src/ calls.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// On an HTTP error status this stub leaves downloadHandler.data empty, because the body of the
    /// error response is never read; Unity keeps that body in the download handler.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> done;
        public bool isDone => done();
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        HttpWebRequest request;
        volatile bool done;
        volatile string failure;
        long received, total = -1;

        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone => done;

        // Null on success; set on a connection failure or an HTTP status of 400 and up.
        public string error => failure;
        public float downloadProgress => done ? 1f : total > 0 ? (float)Interlocked.Read(ref received) / total : 0f;

        public static UnityWebRequest Get(string uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(uri));
            request.Proxy = null;
            return new UnityWebRequest { url = uri, request = request };
        }

        public void SetRequestHeader(string name, string value)
        {
            if (name.Equals("User-Agent", StringComparison.OrdinalIgnoreCase)) request.UserAgent = value;
            else request.Headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            new Thread(Fetch) { IsBackground = true }.Start();
            return new UnityWebRequestAsyncOperation { done = () => done };
        }

        // Aborts a fetch still running and lets go of the downloaded data.
        public void Dispose()
        {
            request.Abort();
            downloadHandler.data = new byte[0];
        }

        void Fetch()
        {
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream body = response.GetResponseStream())
                {
                    total = response.ContentLength;
                    MemoryStream data = new MemoryStream();
                    byte[] buffer = new byte[65536];
                    for (int n; (n = body.Read(buffer, 0, buffer.Length)) > 0;)
                    {
                        data.Write(buffer, 0, n);
                        Interlocked.Add(ref received, n);
                    }
                    downloadHandler.data = data.ToArray();
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                failure = "HTTP/1.1 " + (int)response.StatusCode + " " + response.StatusDescription;
            }
            catch (Exception e)
            {
                failure = "Cannot connect to destination host (" + e.Message + ")";
            }
            done = true;
        }
    }
}

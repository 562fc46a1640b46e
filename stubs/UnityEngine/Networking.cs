// Stand-in for the Unity engine's UnityWebRequest (UnityEngine.Networking): a real HTTP GET,
// run in the background while the player loop goes on.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly string url;
        private long received;
        private long length = -1;
        private volatile bool done;
        private volatile bool networkError;
        private volatile bool httpError;

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone { get { return this.done; } }
        public bool isNetworkError { get { return this.networkError; } }
        public bool isHttpError { get { return this.httpError; } }
        public float uploadProgress { get { return this.done ? 1f : 0f; } }
        public float downloadProgress
        {
            get
            {
                long total = Interlocked.Read(ref this.length);
                return this.done ? 1f : total > 0 ? (float)Interlocked.Read(ref this.received) / total : 0f;
            }
        }

        private UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url);
        }

        /// <summary>
        /// Calling this a second time starts another download in this stub, while Unity throws
        /// InvalidOperationException for a request already sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task.Run(this.Send);
            return new UnityWebRequestAsyncOperation(this);
        }

        // What the request found is set before the flags, and isDone last, so the main thread
        // reads it whole once it sees a flag.
        private async Task Send()
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(this.url, HttpCompletionOption.ResponseHeadersRead))
                {
                    this.responseCode = (long)response.StatusCode;
                    if (this.responseCode >= 400)
                    {
                        this.error = "HTTP/1.1 " + this.responseCode + " " + response.ReasonPhrase;
                        this.httpError = true;
                    }
                    else
                    {
                        Interlocked.Exchange(ref this.length, response.Content.Headers.ContentLength ?? -1);
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        using (MemoryStream memory = new MemoryStream())
                        {
                            byte[] buffer = new byte[81920];
                            int read;
                            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                memory.Write(buffer, 0, read);
                                Interlocked.Add(ref this.received, read);
                            }
                            this.downloadHandler.data = memory.ToArray();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this.error = exception.Message;
                this.networkError = true;
            }
            this.done = true;
        }

        /// <summary>
        /// This body is empty in this stub, so it neither aborts a download still running nor frees
        /// anything, unlike Unity, whose Dispose releases the request's resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

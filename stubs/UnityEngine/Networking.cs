// Stand-in for UnityEngine.Networking (Unity engine): UnityWebRequest, UnityWebRequestAsyncOperation, DownloadHandler,
// handing on to .NET's HttpClient
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal void Finish() { isDone = true; }
    }

    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        public const string kHttpVerbGET = "GET";

        /// <summary>
        /// All requests also stop after 30 seconds and report "Request timeout", even with timeout
        /// 0, which in Unity means no limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string url;
        public string method = kHttpVerbGET;
        public int timeout;
        public DownloadHandler downloadHandler = new DownloadHandler();

        UnityWebRequestAsyncOperation operation;
        CancellationTokenSource cancel;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET); }

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        // starts the request; the operation becomes done when the HttpClient task completes
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            operation = new UnityWebRequestAsyncOperation();
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            // Run sets result, error and isDone from a thread-pool thread, whereas Unity updates
            // them on the main thread.
            Task.Run(() => Run(cancel.Token));
            return operation;
        }

        async Task Run(CancellationToken token)
        {
            try {
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                using (HttpResponseMessage response = await client.SendAsync(request, token).ConfigureAwait(false)) {
                    byte[] bytes = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    responseCode = (long)response.StatusCode;
                    downloadHandler.text = System.Text.Encoding.UTF8.GetString(bytes);
                    if (response.IsSuccessStatusCode) {
                        result = Result.Success;
                    } else {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
            } catch (OperationCanceledException) {
                result = Result.ConnectionError;
                error = "Request timeout";
            } catch (Exception e) {
                result = Result.ConnectionError;
                error = e is HttpRequestException h && h.InnerException != null ? h.InnerException.Message : e.Message;
            }
            Thread.MemoryBarrier();
            operation.Finish();
        }
    }
}

// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient on a worker thread, results
// applied on the loop thread; GAME_SERVER_URL (e.g. http://127.0.0.1:5123) replaces every URL's scheme and host.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// No member here fills this, so no custom header is ever sent; Unity's SetRequestHeader
        /// adds them.
        /// </summary>
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        internal WWWForm form;
        UnityWebRequestAsyncOperation operation;
        CancellationTokenSource cancel;
        bool aborted;
        long bytesReceived, bytesExpected;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public float downloadProgress
        {
            get
            {
                if (isDone) return 1f;
                long expected = Interlocked.Read(ref bytesExpected);
                return expected > 0 ? (float)Interlocked.Read(ref bytesReceived) / expected : 0f;
            }
        }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), form = formData };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent and its request cannot be sent again");
            operation = new UnityWebRequestAsyncOperation(this);
            cancel = new CancellationTokenSource();
            // Unity's 0 means no limit; here the loop's own wait limit stands in so a silent host can't stall it.
            cancel.CancelAfter(TimeSpan.FromSeconds(timeout > 0 ? timeout : Engine.RequestTimeoutSeconds));
            Engine.BeginRequest();
            Task.Run(() => RunAsync(cancel.Token));
            return operation;
        }

        // The address the request really goes to: GAME_SERVER_URL's scheme and host with the original path and query.
        internal static string Redirect(string original)
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(original, UriKind.Absolute, out Uri uri)) return original;
            return new Uri(server).GetLeftPart(UriPartial.Authority) + uri.PathAndQuery;
        }

        async Task RunAsync(CancellationToken token)
        {
            Result outcome = Result.Success;
            string message = null;
            long code = 0;
            byte[] body = Array.Empty<byte>();
            try
            {
                if (!Uri.TryCreate(Redirect(url), UriKind.Absolute, out Uri target))
                    throw new UriFormatException();
                using var request = new HttpRequestMessage(new HttpMethod(method), target);
                // The body is always URL-encoded; Unity sends a WWWForm with binary fields as
                // multipart form data.
                if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
                foreach (var header in headers)
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                code = (long)response.StatusCode;
                Interlocked.Exchange(ref bytesExpected, response.Content.Headers.ContentLength ?? 0);
                using (var stream = await response.Content.ReadAsStreamAsync(token))
                using (var buffer = new System.IO.MemoryStream())
                {
                    byte[] chunk = new byte[16384];
                    int read;
                    while ((read = await stream.ReadAsync(chunk, token)) > 0)
                    {
                        buffer.Write(chunk, 0, read);
                        Interlocked.Add(ref bytesReceived, read);
                    }
                    body = buffer.ToArray();
                }
                if (code >= 400)
                {
                    outcome = Result.ProtocolError;
                    message = "HTTP/1.1 " + code + " " + (response.ReasonPhrase ?? ReasonOf(response.StatusCode));
                }
            }
            catch (OperationCanceledException)
            {
                outcome = Result.ConnectionError;
                message = aborted ? "Request aborted" : "Request timeout";
            }
            catch (UriFormatException)
            {
                outcome = Result.ConnectionError;
                message = "Malformed URL";
            }
            catch (HttpRequestException e)
            {
                outcome = Result.ConnectionError;
                message = e.InnerException is SocketException s && (s.SocketErrorCode == SocketError.HostNotFound || s.SocketErrorCode == SocketError.NoData || s.SocketErrorCode == SocketError.TryAgain)
                    ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                outcome = Result.ConnectionError;
                message = e.Message;
            }
            Engine.Post(() => Finish(outcome, message, code, body));
            Engine.EndRequest();
        }

        static string ReasonOf(HttpStatusCode status)
        {
            string name = status.ToString();
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i])) text.Append(' ');
                text.Append(name[i]);
            }
            return text.ToString();
        }

        void Finish(Result outcome, string message, long code, byte[] body)
        {
            result = outcome;
            error = message;
            responseCode = code;
            downloadHandler?.Receive(body);
            isDone = true;
            operation.Complete();
        }

        public void Abort()
        {
            if (cancel == null || isDone) return;
            aborted = true;
            cancel.Cancel();
        }

        public void Dispose() => Abort();
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone => webRequest.isDone;
        internal void Complete() => InvokeCompleted();
    }
}

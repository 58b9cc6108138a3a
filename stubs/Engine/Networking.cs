// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through one HttpClient, done inside
// SendWebRequest. When GAME_SERVER_URL is set, the request goes to that address with the path and
// query of the original URL kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] payload;

        public byte[] data { get { return payload; } }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            payload = data;
        }
    }

    public class DownloadHandler
    {
        internal byte[] received = new byte[0];

        public byte[] data { get { return received; } }
        public string text { get { return Encoding.UTF8.GetString(received); } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false })
        {
            // Every request gets the same fixed 30-second limit, whereas Unity's UnityWebRequest
            // has a per-request timeout property whose default of 0 means no limit.
            Timeout = TimeSpan.FromSeconds(30),
        };

        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            var request = new UnityWebRequest(uri, "GET");
            request.downloadHandler = new DownloadHandlerBuffer();
            return request;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        public Result result
        {
            get
            {
                if (!isDone)
                {
                    return Result.InProgress;
                }
                // DataProcessingError is never produced in this stub, though Unity reports it when
                // a download handler fails to process the data.
                return isNetworkError ? Result.ConnectionError : (isHttpError ? Result.ProtocolError : Result.Success);
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        /// <summary>
        /// Sends the request and waits for the answer; the returned operation is already done. A failed
        /// connection sets isNetworkError (empty body); a status outside 2xx sets isHttpError and keeps
        /// the body.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(method), Target(url)))
                {
                    if (uploadHandler != null && uploadHandler.data != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                    }
                    foreach (var header in headers)
                    {
                        if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (message.Content != null)
                            {
                                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
                            }
                        }
                        else
                        {
                            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }

                    // The caller is blocked until the whole body is read, whereas Unity's
                    // SendWebRequest returns at once and the request finishes over later frames,
                    // so isDone there starts out false.
                    using (var response = client.Send(message))
                    {
                        responseCode = (long)response.StatusCode;
                        var body = new MemoryStream();
                        using (var stream = response.Content.ReadAsStream())
                        {
                            stream.CopyTo(body);
                        }
                        if (downloadHandler != null)
                        {
                            downloadHandler.received = body.ToArray();
                        }
                        if (!response.IsSuccessStatusCode)
                        {
                            isHttpError = true;
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is IOException || e is InvalidOperationException || e is UriFormatException)
            {
                isNetworkError = true;
                error = e.Message;
                responseCode = 0;
                if (downloadHandler != null)
                {
                    downloadHandler.received = new byte[0];
                }
            }

            isDone = true;
            var operation = new UnityWebRequestAsyncOperation();
            operation.webRequest = this;
            operation.done = true;
            return operation;
        }

        private static Uri Target(string url)
        {
            var original = new Uri(url);
            string baseUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(baseUrl))
            {
                return original;
            }
            var target = new Uri(baseUrl);
            var builder = new UriBuilder(original);
            builder.Scheme = target.Scheme;
            builder.Host = target.Host;
            builder.Port = target.Port;
            return builder.Uri;
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity's Dispose releases the request and, by default,
        /// its upload and download handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

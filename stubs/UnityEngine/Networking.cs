// Stand-in for the Unity engine: UnityWebRequest (UnityEngine.Networking) and WWW, over real HTTP with one
// shared HttpClient. A request runs on its own task; coroutines yield on it until isDone.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private static readonly HttpClient Client = new HttpClient();

        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;

        private string url;
        private string method;
        private Dictionary<string, string> headers = new Dictionary<string, string>();
        private volatile bool done;
        private bool networkError;
        private bool httpError;
        private long status;
        private string errorText;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "GET");
            request.downloadHandler = new DownloadHandlerBuffer();
            return request;
        }

        public bool isDone
        {
            get { return done; }
        }

        /// <summary>True when no HTTP answer came (connection failure, bad URL, timeout).</summary>
        public bool isNetworkError
        {
            get { return networkError; }
        }

        /// <summary>True when the server answered with a status of 400 or more.</summary>
        public bool isHttpError
        {
            get { return httpError; }
        }

        public long responseCode
        {
            get { return status; }
        }

        public string error
        {
            get { return errorText; }
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public void Dispose()
        {
            // The response is read in full and nothing native is held.
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Unity throws InvalidOperationException when a request is sent a second time; this
            // stub has no such check and starts another send on every call.
            Task.Run(Send);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task Send()
        {
            try
            {
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    }
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        // Content headers (Content-Type) belong to the body, not to the request.
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        {
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (HttpResponseMessage response = await Client.SendAsync(message).ConfigureAwait(false))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        status = (long)response.StatusCode;
                        if (downloadHandler != null)
                        {
                            downloadHandler.buffer = body;
                        }
                        if (status >= 400)
                        {
                            httpError = true;
                            errorText = string.Format("HTTP/{0} {1} {2}", response.Version, status, response.ReasonPhrase);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                networkError = true;
                errorText = e.Message;
            }
            finally
            {
                done = true;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public override bool isDone
        {
            get { return webRequest.isDone; }
        }
    }

    public class UploadHandler
    {
        internal byte[] payload;

        public byte[] data
        {
            get { return payload; }
        }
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
        internal byte[] buffer;

        public byte[] data
        {
            get { return buffer; }
        }

        public string text
        {
            get { return buffer == null ? null : Encoding.UTF8.GetString(buffer); }
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    /// <summary>The old download API: a GET that a coroutine yields on.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public override bool keepWaiting
        {
            get { return !request.isDone; }
        }

        public bool isDone
        {
            get { return request.isDone; }
        }

        public string error
        {
            get { return request.error; }
        }

        public byte[] bytes
        {
            // Before the download ends this gives an empty array, while Unity's WWW throws when
            // bytes or text is read too early.
            get { return (request.isDone ? request.downloadHandler.data : null) ?? new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        /// <summary>A new texture from the downloaded image on every call, as in the engine.</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D result = new Texture2D(2, 2);
                result.LoadImage(bytes);
                return result;
            }
        }

        public void Dispose()
        {
            // The response is released as soon as it is read; nothing else is held.
        }
    }
}

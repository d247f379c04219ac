/*
 * Builds and runs HTTP requests with UnityWebRequest through a chained API. A RequestFactory joins
 * its base URL, an optional version segment and a formatted path into a Request. Callers add
 * headers, a body, retry count and outcome handlers, then call Start with a MonoBehaviour. Start
 * hands the request to a RequestHandler, whose coroutine sends it and reports back to
 * InvokeComplete. InvokeComplete either retries or runs every registered handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.Text;


namespace WebRequest {
    public class RequestFactory {
        public delegate void OutdatedCallback(bool outdated);
        public delegate void RequestCallback(Request request);
        public event RequestCallback requestCallback;

        private string url;
        private int apiVersion = -1;

        private RequestFactory(string url) {
            // Trailing slashes are trimmed here and New trims leading ones from the path, so
            // exactly one "/" joins them.
            this.url = url.TrimEnd('/');
        }

        public static RequestFactory Create(string url) {
            return new RequestFactory(url);
        }

        public RequestFactory Version(int version) {
            this.apiVersion = version;
            return this;
        }

        public RequestFactory Callback(RequestCallback callback) {
            requestCallback += callback;
            return this;
        }

        public Request New(string url, params object[] param) {
            // With base "api/", Version(2) and New("/users/{0}", "a b"), the URL becomes
            // "api/v2/users/a%20b". With no version set, the segment is left out.
            string version = apiVersion == -1 ? string.Empty : string.Format("/v{0}", apiVersion);
            Request r = Request.New(this.url + version + "/" + url.TrimStart('/'), param);
            // Subscribers run on every request the factory creates, before it is returned to the
            // caller.
            if (requestCallback != null)
                requestCallback(r);

            return r;
        }
    }


    public class Request {
        internal string url;
        internal string postData;
        internal uint retries;
        internal Dictionary<string, string> headers;
        internal MonoBehaviour target;

        private delegate void CompleteCallback(UnityWebRequest www, bool error);
        private event CompleteCallback completeCallback;

        private Request(string url) {
            this.url = url;
            Debug.Log("Server Request: " + url);
        }
        public static Request New(string url, params object[] param) {
            if (param != null) {
                for (int i = 0; i < param.Length; i++) {
                    // Each parameter is escaped in place, then fills {0}, {1} and so on: "a b/c"
                    // becomes "a%20b%2Fc". A null parameter throws on ToString.
                    param[i] = System.Uri.EscapeDataString(param[i].ToString());
                }
            }
            return new Request(string.Format(url, param));
        }

        public Request Post(string data, string contentType = "application/json") {
            // A non-null postData is what makes Handle send POST instead of GET. The content type
            // goes through Header, so it replaces any earlier value.
            this.Header("Content-Type", contentType);
            this.postData = data;            
            return this;
        }

        public Request Success(Callback callback) {
            // Every Success, Error and Complete call adds a handler to the same event. They all
            // run once, in the order they were added, after the final attempt.
            completeCallback += delegate (UnityWebRequest www, bool error) {
                if (!error)
                    callback();
            };
            return this;
        }

        public Request Success(WWWCallback callback) {
            completeCallback += delegate (UnityWebRequest www, bool error) {
                if (!error)
                    callback(www);
            };
            return this;
        }

        public Request Success(TextCallback callback) {
            completeCallback += delegate (UnityWebRequest www, bool error) {
                if (!error)
                    callback(System.Text.Encoding.UTF8.GetString(www.downloadHandler.data));
            };
            return this;
        }

        public Request Error(Callback callback) {
            completeCallback += delegate (UnityWebRequest www, bool error) {
                if (error) {
                    callback();
                }
            };
            return this;
        }

        public Request Error(WWWCallback callback) {
            completeCallback += delegate (UnityWebRequest www, bool error) {
                if (error) {
                    callback(www);
                }
            };
            return this;
        }

        public Request Error(TextCallback callback) {
            completeCallback += delegate (UnityWebRequest www, bool error) {
                if (error) {
                    // Receives the error text from UnityWebRequest, not the response body.
                    callback(www.error);
                }
            };
            return this;
        }

        public Request Complete(WWWCallback callback) {
            completeCallback += delegate (UnityWebRequest www, bool error) {
                callback(www);
            };
            return this;
        }

        public Request Retry(uint retries) {
            // Only network errors are retried, so Retry(2) allows up to three attempts. HTTP error
            // responses are reported at once.
            this.retries = retries;
            return this;
        }

        public Request Header(string header, string value) {
            if (this.headers == null)
                this.headers = new Dictionary<string, string>();

            // Setting a header again replaces its earlier value.
            if (this.headers.ContainsKey(header))
                this.headers.Remove(header);

            this.headers.Add(header, value);
            return this;
        }

        public Request Headers(Dictionary<string, string> headers) {
            foreach (KeyValuePair<string, string> kvp in headers) {
                this.Header(kvp.Key, kvp.Value);
            }

            return this;
        }

        public void Start(MonoBehaviour target) {
            this.target = target;
            // A new handler and coroutine are made for each attempt, all on the same target.
            new RequestHandler(this).Execute();
        }

        internal void InvokeComplete(UnityWebRequest request) {
            if (request.isNetworkError && retries > 0) {
                retries--;
                // The retry reuses the stored target. Handlers run only after the last attempt,
                // not after each failure.
                this.Start(target);
            } else {
                if (completeCallback != null)
                    completeCallback(request, request.isNetworkError || request.isHttpError);
            }
        }
    }

    internal class RequestHandler {
        private Request request;

        internal RequestHandler(Request request) {
            this.request = request;
        }

        internal void Execute() {
            // Without a target nothing is sent, and no handler ever runs.
            if (this.request.target != null) {
                this.request.target.StartCoroutine(Handle());
            } else {
                Debug.LogError("Please supply target using .Start(target)");
            }
        }

        private IEnumerator Handle() {
            UnityWebRequest wwwRequest;
            if (this.request.postData != null) {
                wwwRequest = new UnityWebRequest(this.request.url, "POST");
                wwwRequest.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(this.request.postData));
                // Only POST gets an explicit download buffer here. GET relies on the one
                // UnityWebRequest.Get creates.
                wwwRequest.downloadHandler = new DownloadHandlerBuffer();
            } else {
                wwwRequest = UnityWebRequest.Get(this.request.url);
            }

            if (this.request.headers != null) {
                foreach (KeyValuePair<string, string> kvp in this.request.headers) {
                    wwwRequest.SetRequestHeader(kvp.Key, kvp.Value);
                }
            }

            yield return wwwRequest.SendWebRequest();

            // Handlers run before Dispose, so they may read the response during the call but
            // should not keep it afterwards.
            this.request.InvokeComplete(wwwRequest);
            wwwRequest.Dispose();
        }
    }
}

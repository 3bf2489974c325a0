// Stand-in for the game engine's UnityEngine API: web requests. There is no network here: every request
// completes at once with a connection error.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking {
    public class UnityWebRequest : IDisposable {
        public enum Result {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
        }

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method) {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }

        public string method { get; set; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public bool isDone { get; private set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? string.Empty));

        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, "PUT") { uploadHandler = new UploadHandlerRaw(bodyData), downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) {
            _headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest() {
            var op = new UnityWebRequestAsyncOperation(this);
            result = Result.ConnectionError;
            error = "Cannot connect to destination host";
            isDone = true;
            op.Finish();
            return op;
        }

        /// <summary>
        /// Empty here, while Unity's Dispose by default also disposes the attached upload and
        /// download handlers.
        /// </summary>
        public void Dispose() {
        }
    }
}

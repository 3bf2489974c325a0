// Stand-in for the game engine's UnityEngine API: the operation returned by UnityWebRequest.SendWebRequest.
using System.Text;

namespace UnityEngine.Networking {
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        internal void Finish() => Complete();
    }
}

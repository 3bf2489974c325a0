// Stand-in for the game engine's UnityEngine API: response body holders.
using System;
using System.Text;

namespace UnityEngine.Networking {
    public abstract class DownloadHandler : IDisposable {
        public byte[] data { get; protected set; } = new byte[0];

        public string text => Encoding.UTF8.GetString(data);

        public void Dispose() {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler {
    }
}

// Stand-in for the game engine's UnityEngine API: request body holders.
using System;

namespace UnityEngine.Networking {
    public abstract class UploadHandler : IDisposable {
        public byte[] data { get; protected set; }

        public void Dispose() {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler {
        public UploadHandlerRaw(byte[] data) {
            this.data = data ?? new byte[0];
        }
    }
}

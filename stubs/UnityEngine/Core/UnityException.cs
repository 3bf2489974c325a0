// Stand-in for the game engine's UnityEngine API: engine error.
using System;

namespace UnityEngine {
    public class UnityException : Exception {
        public UnityException() {
        }

        public UnityException(string message) : base(message) {
        }
    }
}

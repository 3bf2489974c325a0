// Stand-in for the game engine's UnityEngine API: access to a destroyed object.
using System;

namespace UnityEngine {
    public class MissingReferenceException : Exception {
        public MissingReferenceException() {
        }

        public MissingReferenceException(string message) : base(message) {
        }
    }
}

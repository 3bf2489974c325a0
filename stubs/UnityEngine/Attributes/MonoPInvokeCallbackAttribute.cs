// Stand-in for the game engine's AOT API: marks a static method callable from native code.
using System;

namespace AOT {
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute {
        public MonoPInvokeCallbackAttribute(Type type) {
        }
    }
}

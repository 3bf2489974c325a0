// Stand-in for the game engine's UnityEngine API: assertions that throw AssertionException on failure.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions {
    public static class Assert {
        public static void IsTrue(bool condition) => IsTrue(condition, null);

        public static void IsTrue(bool condition, string message) {
            if (!condition) {
                Fail("Value was False", message);
            }
        }

        public static void IsFalse(bool condition) => IsFalse(condition, null);

        public static void IsFalse(bool condition, string message) {
            if (condition) {
                Fail("Value was True", message);
            }
        }

        public static void IsNull<T>(T value) where T : class => IsNull(value, null);

        public static void IsNull<T>(T value, string message) where T : class {
            if (!(value is Object o ? o == null : value == null)) {
                Fail("Value was not Null", message);
            }
        }

        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);

        public static void IsNotNull<T>(T value, string message) where T : class {
            if (value is Object o ? o == null : value == null) {
                Fail("Value was Null", message);
            }
        }

        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);

        public static void AreEqual<T>(T expected, T actual, string message) {
            if (!EqualityComparer<T>.Default.Equals(actual, expected)) {
                Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
            }
        }

        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);

        public static void AreNotEqual<T>(T expected, T actual, string message) {
            if (EqualityComparer<T>.Default.Equals(actual, expected)) {
                Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
            }
        }

        private static void Fail(string userMessage, string message) {
            throw new AssertionException(userMessage, message);
        }
    }

    public class AssertionException : Exception {
        private readonly string _userMessage;

        public AssertionException(string message, string userMessage) : base(message) {
            _userMessage = userMessage;
        }

        public override string Message => _userMessage == null ? base.Message : base.Message + "\n" + _userMessage;
    }
}

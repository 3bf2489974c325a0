using System;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// Names one input action (a map and an action in it, e.g. "UI/Confirm"). Two references to
    /// the same identifier are equal.
    /// </summary>
    public readonly struct ActionReference : IEquatable<ActionReference>
    {
        public readonly string Identifier;

        public ActionReference(string identifier)
        {
            Identifier = identifier ?? string.Empty;
        }

        public ActionReference(string map, string action)
            : this(map + "/" + action)
        {
        }

        public bool Equals(ActionReference other) => string.Equals(Identifier ?? string.Empty, other.Identifier ?? string.Empty, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is ActionReference other && Equals(other);

        public override int GetHashCode() => (Identifier ?? string.Empty).GetHashCode();

        public override string ToString() => Identifier ?? string.Empty;
    }
}

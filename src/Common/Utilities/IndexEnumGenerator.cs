using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Utilities
{
    /// <summary>
    /// Collects the members of an enum generated from a manifest: each member is a name with a
    /// constant value. Names are made valid identifiers; a repeated name keeps its first value.
    /// </summary>
    public class IndexEnumGenerator
    {
        private readonly List<KeyValuePair<string, int>> _members = new List<KeyValuePair<string, int>>();
        private readonly HashSet<string> _names = new HashSet<string>();

        public IReadOnlyList<KeyValuePair<string, int>> Members => _members;

        public void AddPublicConstantMember(string name, int value)
        {
            var identifier = ToIdentifier(name);
            if (_names.Add(identifier))
            {
                _members.Add(new KeyValuePair<string, int>(identifier, value));
            }
        }

        private static string ToIdentifier(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("An enum member needs a name", nameof(name));
            }

            var chars = new List<char>();
            foreach (var c in name.Trim())
            {
                chars.Add(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }

            if (char.IsDigit(chars[0]))
            {
                chars.Insert(0, '_');
            }

            return new string(chars.ToArray());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Fennelia.Debugging
{
    /// <summary>Keeps the current text of each labelled value, in the order the labels first appeared.</summary>
    public class DebugValueMonitor : IDebugValueMonitor
    {
        private class Entry
        {
            public string Text;
            public object Owner;
        }

        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();
        /// <summary>
        /// Records first-insertion order. Setting an existing label again keeps its position.
        /// </summary>
        private readonly List<string> _order = new List<string>();

        public void SetValue(string label, object value, object owner = null)
        {
            if (label == null)
            {
                throw new ArgumentNullException(nameof(label));
            }

            if (!_entries.TryGetValue(label, out var entry))
            {
                entry = new Entry();
                _entries.Add(label, entry);
                _order.Add(label);
            }

            // Invariant culture keeps number formatting fixed, and a null value becomes an empty
            // string. The owner is replaced on every set.
            entry.Text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            entry.Owner = owner;
        }

        public void ClearValue(string label)
        {
            if (label != null && _entries.Remove(label))
            {
                _order.Remove(label);
            }
        }

        public void ClearValues(object owner)
        {
            // ToList copies the matching labels first, because ClearValue removes from _order
            // during the loop. A null owner clears every entry set without one.
            foreach (var label in _order.Where(l => ReferenceEquals(_entries[l].Owner, owner)).ToList())
            {
                ClearValue(label);
            }
        }
    }
}

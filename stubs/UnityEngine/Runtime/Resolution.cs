// Stand-in for the game engine's UnityEngine API: a display resolution.
using System;

namespace UnityEngine {
    public struct Resolution {
        public int width { get; set; }

        public int height { get; set; }

        public RefreshRate refreshRateRatio { get; set; }

        public int refreshRate => (int)Math.Round(refreshRateRatio.value);

        public override string ToString() => width + " x " + height + " @ " + refreshRateRatio.value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "Hz";
    }

    public struct RefreshRate : IComparable<RefreshRate>, IEquatable<RefreshRate> {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0.0 : (double)numerator / denominator;

        public int CompareTo(RefreshRate other) => value.CompareTo(other.value);

        public bool Equals(RefreshRate other) => value.Equals(other.value);

        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

/*
 * Fixed-outcome criterion holding a success flag and an Invert flag that only its constructor
 * sets.
 */
using System;

namespace Fennelia.Utilities.Criteria.Test
{
    [Serializable]
    public struct Criteria : ITargetCriteria
    {
        public bool Invert { get; private set; }

        public Criteria(bool successful, bool inverted)
        {
            this.successful = successful;
            Invert = inverted;
        }

        public bool successful;
    }
}

/*
 * Records which interactors visited a map entity and in which rounds, and answers queries over
 * those records. Each entry is keyed by interactor id plus an optional identifier, where null and
 * empty count as the same identifier. RegisterInteraction creates an entry on first visit and
 * appends the round on every visit; the query helpers scan the entries that match the key.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    [System.Serializable]
    public class InteractionStats
    {
        public string OptionalIdentifier;
        public int InteractorId;
        public List<int> RoundsVisited = new List<int>();
    }

    public static class InteractionStatsExtensions
    {
        /// <summary>
        /// Interactor ids are ignored: this is true if any entry has a matching identifier. For
        /// example, with no identifier given, any entry whose identifier is null or empty matches.
        /// </summary>
        public static bool DidAnythingInteract(this List<InteractionStats> stats, string optionalIdentifier = null)
        {
            foreach (var stat in stats)
            {
                if (IsOptionalIdentifierEqual(stat.OptionalIdentifier, optionalIdentifier))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the interactor of the entry that holds the highest visited round, or -1 when no
        /// entry has any round. On a tie the entry scanned first keeps the result, since only a
        /// strictly greater round replaces it.
        /// </summary>
        public static int LatestInteractorId(this List<InteractionStats> stats)
        {
            InteractionStats stat = null;

            var latestRound = int.MinValue;
            foreach (var s in stats)
            {
                foreach (var round in s.RoundsVisited)
                {
                    if (round > latestRound)
                    {
                        latestRound = round;
                        stat = s;
                    }
                }
            }

            if (stat == null)
            {
                return -1;
            }

            return stat.InteractorId;
        }

        public static bool DidAnythingInteractWithinInterval(
            this List<InteractionStats> stats, int currentRound, int intervalRounds,
            string optionalIdentifier = null)
        {
            var filteredStats
                = stats.Where(x => IsOptionalIdentifierEqual(x.OptionalIdentifier, optionalIdentifier));

            var hasVisitedWithinInterval = false;
            // The window start is clamped at 0. With currentRound 5 and intervalRounds 3, rounds 2
            // and later count; with intervalRounds 10, every round from 0 counts.
            var minRound = Mathf.Max(0, currentRound - intervalRounds);
            foreach (var s in filteredStats)
            {
                var statHasVisitedWithinInterval = s.RoundsVisited.Any(x => x >= minRound);
                if (statHasVisitedWithinInterval)
                {
                    hasVisitedWithinInterval = statHasVisitedWithinInterval;
                    break;
                }
            }

            return hasVisitedWithinInterval;
        }

        public static bool DidInteractWithinInterval(
            this List<InteractionStats> stats, int interactorId, int currentRound, int intervalRounds,
            string optionalIdentifier = null)
        {
            var hasVisitedWithinInterval = false;
            // SingleOrDefault expects at most one entry per interactor and identifier, and
            // RegisterInteraction keeps it so by reusing an existing entry; a duplicate would
            // throw.
            var stat = stats.SingleOrDefault(x =>
                x.InteractorId == interactorId && IsOptionalIdentifierEqual(x.OptionalIdentifier, optionalIdentifier));
            if (stat != null)
            {
                var minRound = Mathf.Max(0, currentRound - intervalRounds);
                hasVisitedWithinInterval = stat.RoundsVisited.Any(x => x >= minRound);
            }

            return hasVisitedWithinInterval;
        }

        public static bool DidInteract(this List<InteractionStats> stats, int interactorId,
            string optionalIdentifier = null)
        {
            return stats.Any(x =>
                x.InteractorId == interactorId && IsOptionalIdentifierEqual(x.OptionalIdentifier, optionalIdentifier));
        }

        public static void RegisterInteraction(this List<InteractionStats> stats, int interactorId, int currentRound,
            string optionalIdentifier = null)
        {
            var stat = stats.SingleOrDefault(x =>
                x.InteractorId == interactorId && IsOptionalIdentifierEqual(x.OptionalIdentifier, optionalIdentifier));
            if (stat == null)
            {
                stat = new InteractionStats {OptionalIdentifier = optionalIdentifier, InteractorId = interactorId};
                stats.Add(stat);
            }

            // Repeat visits in the same round are each appended, so a round can appear more than
            // once.
            stat.RoundsVisited.Add(currentRound);
        }

        private static bool IsOptionalIdentifierEqual(string a, string b)
        {
            if (string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b))
            {
                return true;
            }

            return a == b;
        }
    }
}

/*
 * Collects bacteria additions and removals, modifier changes and raw command requests, and
 * converts them into a list of command requests. Redundant entries can be trimmed, or the whole
 * collection cleared.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Server.Bacterias
{
    public interface IBacteriaSystemChangeSet
    {
        List<BacteriaModifierChange> ModifierChanges { get; }
        bool IsDirty { get; }

        void AddRequest(ICommandRequest commandRequest);
        /// <summary>
        /// parent defaults to null, so a bacteria can be added without a parent reference.
        /// </summary>
        void AddBacteria(int stateId, Type stateType, BacteriaTypes bacteriaType, BacteriaDuration duration, BacteriaCasterInformation casterInformation, BacteriaReference parent = null);
        void RemoveBacteria(int stateId, Type stateType, BacteriaReference bacteriaReference);
        void AddModifierChange(BacteriaModifierChangeType changeType, IBacteriaOwner owner, IBacteriaModifier modifier);

        IList<ICommandRequest> ConvertToRequests();

        void TrimRedundantChanges();
        void Clear();
    }
}

/*
 * Casts a spell at a list of target points, taking a list of requests to process, and returns the
 * cast response.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Server.Spells
{
    public interface IServerSpellHandler : ICommonSpellHandler
    {
        SpellCastResponse Cast(
            SpellTypes spellType,
            List<Vector2Int> targetPoints,
            List<ICommandRequest> requestsToProcess);
    }
}

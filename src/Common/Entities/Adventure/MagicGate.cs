/*
 * Finds the key entities of one magic gate color, meaning entities whose gate component has that
 * color and is not a barrier.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public static class MagicGate
    {
        public static IMapEntity[] FindKeys(IMapEntityLookup lookup, MagicGateColor color)
        {
            return lookup.All
                .Where(x =>
                {
                    // Entities without a gate component are skipped.
                    if (x.TryGetComponent<IMagicGateCommonComponent>(out var component))
                    {
                        return !component.isBarrier && component.color == color;
                    }

                    return false;
                })
                .Select(x => lookup.All.Single(y => y.Id == x.Id))
                .ToArray();
        }
    }
}

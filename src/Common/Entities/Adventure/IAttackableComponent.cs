/*
 * Map entity component for attackable entities, reporting whether troops are present, its
 * commander trigger data, and a forced faction index.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IAttackableComponent : IMapEntityComponent, IDisposable
    {
        bool HasTroops { get; }

        List<CommanderTriggerData> Triggers { get; }

        int ForcedFactionIndex { get; }
    }
}

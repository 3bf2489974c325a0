/*
 * Map entity component configuring a commander spawn point: its identifier, spawn type, commander
 * reference and data, AI behaviors and commander triggers, plus the battle map, surroundings,
 * music, facing direction and wielder vault settings. It also carries a grid position offset, and
 * a maximum spawn count held alongside a settable current count.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ICommanderSpawnpointComponent : IMapEntityComponent, IDisposable
    {
        string Identifier { get; }
        CommanderSpawnPointType Type { get; }
		CommanderReference Commander { get; }
		CommanderSpawnPoint.CommanderData GetData();
        List<AiBehaviorReference> AiBehavior { get; }
        List<CommanderTriggerData> Triggers { get; }
        string BattleMapName { get; }
        BattleSurroundingReference BattleSurrounding { get; }
        WielderVaultSettings WielderVault { get; }
        ArtworkDirection Direction { get; }
        BattleMusic BattleMusic { get; }
        Vector2Int PositionOffset { get; }

        int MaxSpawnCount { get; }

        int CurrentSpawnCount { get; set; }
    }
}

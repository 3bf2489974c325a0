/*
 * Creates battle troop states in one of two ways. The first uses an adventure troop, a battle
 * commander id and an id provider. The second uses a troop reference for a commander at a grid
 * position and takes no id provider.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Server.Battle.Facade
{
    public interface IServerBattleTroopFacade : ICommonBattleTroopFacade
    {
        BattleTroopState Create(ITroopState troop, int battleCommanderId, IUniqueIdProvider idGenerator);
        BattleTroopState Create(TroopReference troopRef, ICommanderState commander, Vector2Int position);
    }
}

/*
 * Sets up a battle trigger system that registers no entries, so CanTrigger returns false and
 * TryTrigger adds nothing; it only builds BattleTriggerCommand requests.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Server
{
    public class BattleTriggerSystem : AbstractTriggerSystem
    {
        public BattleTriggerSystem(ICommonBattleFacade battleFacade)
        {
        }

        public override ICommandRequest CreateTriggerRequest(int commanderId, Vector2Int position, Vector2Int startingPosition)
        {
            return new BattleTriggerCommand.Request(commanderId, position, startingPosition);
        }
    }
}

/*
 * Plain data holder for a trigger: its source, interacting commander and team, trigger entity,
 * trigger commander with position and team, TriggerData, and an int seed.
 */
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnTriggerPayload
    {
        public TriggerExecutedCommand.TriggerSource Source;
        public int InteractingCommanderId;
        public int InteractingCommanderTeamId;
        public int TriggerEntityId;
        public int TriggerCommanderId;
        public Vector2Int TriggerCommanderPosition;
        public int TriggerCommanderTeamId;
        public TriggerData TriggerData;
        public int RandomSeed;
    }
}

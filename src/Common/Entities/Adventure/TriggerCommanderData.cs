/*
 * Serializable payload for a fired trigger. TriggerContainer bundles the trigger's identifier and
 * its TriggerData list with who set it off (an interactor, a map entity or a commander), the
 * trigger source, a random seed, a team id and the client ids. The smaller classes hold those ids,
 * plus a commander's team, position and trigger data.
 */
using SongsOfConquest.Common.Adventure;
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class TriggerContainer
    {
        public String triggerIdentifier;
        public System.Collections.Generic.List<TriggerData> triggerData;
        public InteractorData interactorData;
        public TriggerEntityData entityData;
        public TriggerCommanderData commanderData;
        public TriggerExecutedCommand.TriggerSource triggerSource;
        public Int32 randomSeed;
        public Int32 teamId;
        public Int32[] clients;

        /// <summary>
        /// Builds a debug dump of the container. It reads triggerData[0], interactorData and
        /// clients directly, so it expects a non-empty trigger list and non-null interactorData and
        /// clients. A null entityData or commanderData prints -1 instead.
        /// </summary>
        public override String ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("triggerIdentifier: " + triggerIdentifier);
            sb.AppendLine($"triggerData.Count: {triggerData.Count}");
            sb.AppendLine("triggerData.MESSAGE: " + triggerData[0].MessageData.Message);
            sb.AppendLine($"interactorData: {interactorData.InteractorId}");
            sb.AppendLine($"entityData: {entityData?.MapEntityId ?? -1}");
            sb.AppendLine($"commanderData: {commanderData?.CommanderId ?? -1}");
            sb.AppendLine($"triggerSource: {triggerSource}");
            sb.AppendLine($"randomSeed: {randomSeed}");
            sb.AppendLine($"teamId: {teamId}");
            sb.AppendLine($"clients.length: {clients.Length}");
            return sb.ToString();
        }
    }

    [Serializable]
    public class InteractorData
    {
        public Int32 InteractorId;
        public Int32 InteractorTeamId;
    }

    [Serializable]
    public class TriggerEntityData
    {
        public Int32 MapEntityId;
    }

    [Serializable]
    public class TriggerCommanderData
    {
        public Int32 CommanderId;
        public Int32 TeamId;
        public Vector2Int Position;
        public CommanderTriggerData TriggerData;
    }
}

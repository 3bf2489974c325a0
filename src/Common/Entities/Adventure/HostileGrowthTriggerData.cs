/*
 * Scales the hostile armies named by Reference. Trigger resolves a growth fraction from
 * PercentType, then queues a HostileGrowthCommand request for each commander whose map-editor
 * identifier equals the reference name.
 */
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class HostileGrowthTriggerData
    {
        public HostileReference Reference;
        public HostileGrowthTriggerPercentType PercentType = HostileGrowthTriggerPercentType.Default;


        [LevelEditorShowIf(nameof(PercentType), HostileGrowthTriggerPercentType.Custom)]
        public float Percent = 0.25f;

        public void Trigger(TriggeredCommandsContainer commandsContainer, ICommonAdventureFacade adventureFacade)
        {
            // A reference named "NoReference" means none was chosen, so nothing is queued.
            if (Reference.name == "NoReference")
            {
                return;
            }

            // MultipliedDefault scales the map's rate: a multiplier of 2 with Percent 0.25 gives
            // 0.5. Unknown types yield 0.
            var wantedPercent = PercentType switch
            {
                HostileGrowthTriggerPercentType.Default => adventureFacade.MapSettings.HostileGrowthRate.GetMultiplier(),
                HostileGrowthTriggerPercentType.Custom => Percent,
                HostileGrowthTriggerPercentType.MultipliedDefault => adventureFacade.MapSettings.HostileGrowthRate.GetMultiplier() * Percent,
                _ => 0
            };

            adventureFacade.Commanders.All.Where(x => x.MapEditorIdentifier == Reference.name)
                .Select(x => new HostileGrowthCommand.Request(x.Id, wantedPercent))
                .ForEach(commandsContainer.QueueRequest);
        }
    }
}

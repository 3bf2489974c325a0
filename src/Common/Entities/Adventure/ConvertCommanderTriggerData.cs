/*
 * Turns one trigger firing into convert-commander requests. Trigger picks the commanders to
 * convert according to Type, then queues one ConvertCommanderCommand request per commander, each
 * naming ConvertTo and SpecialEffect. Selection either uses the active commander alone or searches
 * the facade's commanders by team and reference. A null commander queues nothing, and an unhandled
 * Type throws.
 */
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class ConvertCommanderTriggerData
    {
        public ConvertCommanderType Type;
        public CommanderReference ConvertFrom;
        public CommanderReference ConvertTo;
        public AdventureSpecialEffectType SpecialEffect = AdventureSpecialEffectType.ConvertCommander;

        public void Trigger(ICommonAdventureFacade facade, TriggeredCommandsContainer commandContainer,
            ICommanderState commander)
        {
            if (commander == null)
            {
                return;
            }

            // Starts empty, so a case that matches nobody (such as ActiveCommanderSpecific with a
            // different reference) leaves the loop below with nothing to queue.
            ICommanderState[] commandersToConvert = new ICommanderState[] {};

            switch (Type)
            {
                case ConvertCommanderType.ActiveCommander:
                    commandersToConvert = new [] { commander };
                    break;
                case ConvertCommanderType.ActiveCommanderSpecific:
                    if (commander.Reference == ConvertFrom)
                    {
                        commandersToConvert = new [] { commander };
                    }
                    break;
                case ConvertCommanderType.OwnedCommanderSpecific:
                    // Takes every commander on the active commander's team whose reference equals
                    // ConvertFrom, so several matches yield several requests.
                    commandersToConvert = facade.Commanders.GetForTeam(commander.TeamId)
                        .Where(x => x.Reference == ConvertFrom).ToArray();
                    break;
                case ConvertCommanderType.NotOwnedCommanderSpecific:
                    // Uses the opposite team filter: commanders on any other team that carry the
                    // ConvertFrom reference.
                    commandersToConvert = facade.Commanders.All
                        .Where(x => x.TeamId != commander.TeamId && x.Reference == ConvertFrom).ToArray();
                    break;
                default:
                    throw new System.NotImplementedException($"Missing implementation for {Type}");
            }

            foreach (var commanderToConvert in commandersToConvert)
            {
                var request = new ConvertCommanderCommand.Request()
                {
                    CommanderId = commanderToConvert.Id,
                    ConvertTo = ConvertTo,
                    SpecialEffectType = SpecialEffect
                };

                commandContainer.QueueRequest(request);
            }
        }
    }
}

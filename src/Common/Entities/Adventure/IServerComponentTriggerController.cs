/*
 * Server-side trigger controller that builds a TriggeredCommandsContainer in one of two ways. The
 * first works from a map entity's triggers, given a trigger identifier, its TriggerData list and
 * the interactor id. The second works from an interacting commander and a triggering commander.
 * Both take a delay, a TriggerSource and a random seed.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IServerComponentTriggerController : ICommonComponentTriggerController
    {
        TriggeredCommandsContainer GetTriggerCommandsForEntity(int delay, IMapEntity mapEntity, string triggerIdentifier,
            List<TriggerData> triggerData, int interactorId, TriggerExecutedCommand.TriggerSource triggerSource, int randomSeed, string identifier = null);

        TriggeredCommandsContainer GetTriggerCommandsForCommander(int delay, ICommanderState interactingCommander, 
            ICommanderState triggerCommander, TriggerExecutedCommand.TriggerSource triggerSource, int randomSeed);
    }
}

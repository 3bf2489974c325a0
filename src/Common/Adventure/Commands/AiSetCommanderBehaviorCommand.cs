/*
 * Applies scripted AI behaviors to one commander on the server. A request carries a commander id
 * and a list of behavior references. The validator accepts it only when it is validated on the
 * server and was created there. The builder looks up the commander, turns each behavior reference
 * into a registry data object bound to the commander's team and the commander, and adds it to the
 * AI data registry. No response is added, so nothing is sent to or executed on clients, and the
 * change exists only in the server's registry.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Adventure.Commands
{
    public class AiSetCommanderBehaviorCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            /// <summary>
            /// Resolved through the server commander lookup at the start of Build.
            /// </summary>
            public int CommanderId;
            /// <summary>
            /// Processed in array order, and each entry yields at most one registry entry.
            /// </summary>
            public AiBehaviorReference[] Behaviors;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _serverAdventureFacade;
            /// <summary>
            /// Receives the generated data objects; this builder only adds entries to it and never
            /// removes any.
            /// </summary>
            [Inject] private IAiDataRegistry _dataRegistry;

            protected override void Build(Request request, int clientID)
            {
                // The commander is looked up once before any behavior is processed, so every data
                // object made from this request shares the same commander state.
                var commanderState = _serverAdventureFacade.Commanders.Get(request.CommanderId);
                SetupScriptedAiBehavior(commanderState, request.Behaviors);
            }

            private void SetupScriptedAiBehavior(ICommanderState owningCommander, IEnumerable<AiBehaviorReference> behaviors)
            {
                // Duplicate references are not merged, so two identical entries add two registry
                // entries.
                foreach (var behavior in behaviors)
                {
                    // Behavior types with no matching case are skipped silently, because the
                    // switch has no default branch.
                    switch (behavior.BehaviorType)
                    {
                        case AiBehaviorType.SeekAndDestroy:
                            _dataRegistry.Add(GenerateSeekAndDestroyData(owningCommander, behavior));
                            break;
                        case AiBehaviorType.StandGuard:
                            _dataRegistry.Add(GenerateStandGuardData(owningCommander, behavior));
                            break;
                        case AiBehaviorType.MoveToPoint:
                            _dataRegistry.Add(GenerateMoveToPointData(owningCommander, behavior));
                            break;
                        case AiBehaviorType.KeepGivenTroops:
                            _dataRegistry.Add(GenerateKeepGivenTroopsData(owningCommander, behavior));
                            break;
                        case AiBehaviorType.ModifyThreatPerception:
                            _dataRegistry.Add(GenerateModifyThreatPerceptionData(owningCommander, behavior));
                            break;
                    }
                }
            }

            /// <summary>
            /// Each Generate method resolves the owning team from the commander's TeamId at call
            /// time and passes team, commander and the raw reference to a data constructor; the
            /// methods differ only in the data type they create.
            /// </summary>
            private IAiRegistryData GenerateSeekAndDestroyData(ICommanderState owningCommander, AiBehaviorReference reference)
            {
                return new SeekAndDestroyData(_serverAdventureFacade.Teams.Get(owningCommander.TeamId), owningCommander, reference);
            }

            private IAiRegistryData GenerateStandGuardData(ICommanderState owningCommander, AiBehaviorReference behavior)
            {
                return new StandGuardData(_serverAdventureFacade.Teams.Get(owningCommander.TeamId), owningCommander, behavior);
            }

            private IAiRegistryData GenerateMoveToPointData(ICommanderState owningCommander, AiBehaviorReference reference)
            {
                return new MoveToPointData(_serverAdventureFacade.Teams.Get(owningCommander.TeamId), owningCommander, reference);
            }

            private IAiRegistryData GenerateKeepGivenTroopsData(ICommanderState owningCommander, AiBehaviorReference reference)
            {
                return new KeepGivenTroopsData(_serverAdventureFacade.Teams.Get(owningCommander.TeamId), owningCommander, reference);
            }

            private IAiRegistryData GenerateModifyThreatPerceptionData(ICommanderState owningCommander, AiBehaviorReference reference)
            {
                return new ModifyThreatPerceptionData(_serverAdventureFacade.Teams.Get(owningCommander.TeamId), owningCommander, reference);
            }
        }
    }
}

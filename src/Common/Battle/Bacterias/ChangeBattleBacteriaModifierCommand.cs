/*
 * Applies modifiers to bacteria owners in battle, or removes them. A Request carries change sets,
 * each naming one owner by id and assembly-qualified type name with an ordered list of Apply or
 * Remove changes, plus the current round and the last end-turn round. The validator requires a
 * server-created request in which every owner can be found. The response builder forwards the
 * change sets and round numbers unchanged. For each owner, the executor purges droppable
 * modifiers, applies the changes in order and then calls ApplyAllModifiers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Battle;
using Zenject;

namespace SongsOfConquest.Common.Battle.Bacterias
{
    public class ChangeBattleBacteriaModifierCommand: ICommandContainer
    {
        /// <summary>
        /// Shared by Request and Response for logging; writes one bracketed block per change set
        /// followed by a comma, listing change type, amount and modifier type for each change, so
        /// one set for id 5 with a single Apply of 3 gives "[Id: 5. Apply 3 " then the modifier
        /// type and ";],".
        /// </summary>
        private static string GetDebugInfoFromChangeSets(ModifierChangeSet[] changeSets)
        {
            StringBuilder sb = new StringBuilder();
            for (var index = 0; index < changeSets.Length; index++)
            {
                var changeSet = changeSets[index];
                sb.Append("[");

                sb.Append($"Id: {changeSet.TargetId}. ");
                for (var innerIndex = 0; innerIndex < changeSet.Changes.Length; innerIndex++)
                {
                    var change = changeSet.Changes[innerIndex];
                    sb.Append($"{change.ChangeType} {change.Modifier.AmountToAdd} {change.Modifier.Type};");
                }

                sb.Append("],");
            }

            return sb.ToString();
        }

        public class Request: IDebuggableCommandRequest
        {
            public ModifierChangeSet[] ChangeSets;
            public int CurrentRound;
            public int LastEndTurnRound;

            /// <summary>
            /// Convenience form for one owner and one change; the type is stored by
            /// AssemblyQualifiedName so Type.GetType can resolve it in the validator and executor.
            /// </summary>
            public Request(int targetId, Type targetType, BacteriaModifier modifier, BacteriaModifierChangeType changeType, int currentRound, int lastEndTurnRound)
            {
                ChangeSets = new[]
                {
                    new ModifierChangeSet
                    {
                        TargetId = targetId,
                        TargetTypeName = targetType.AssemblyQualifiedName,
                        Changes = new[]
                        {
                            new ModifierChangeSet.Change
                            {
                                Modifier = modifier,
                                ChangeType = changeType
                            }
                        }
                    }
                };
                CurrentRound = currentRound;
                LastEndTurnRound = lastEndTurnRound;
            }

            /// <summary>
            /// Batch form; the caller's array is stored as is.
            /// </summary>
            public Request(ModifierChangeSet[] changeSets, int currentRound, int lastEndTurnRound)
            {
                ChangeSets = changeSets;
                CurrentRound = currentRound;
                LastEndTurnRound = lastEndTurnRound;
            }

            public string GetDebugInfo()
            {
                return GetDebugInfoFromChangeSets(ChangeSets);
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // A null or empty ChangeSets array fails before the loop.
                if (request.ChangeSets == null || request.ChangeSets.Length == 0)
                    return Fail();

                bool somethingWentWrong = false;
                for (var index = 0; index < request.ChangeSets.Length; index++)
                {
                    var changeSet = request.ChangeSets[index];
                    var type = Type.GetType(changeSet.TargetTypeName);
                    // The server-created check does not depend on the change set, so any
                    // client-created request fails on the first pass; otherwise the loop stops at
                    // the first owner GetOwner cannot find, and that one missing owner rejects the
                    // whole request.
                    if (!info.isServerCreatedRequest || _battleFacade.Bacterias.GetOwner(changeSet.TargetId, type) == null)
                    {
                        somethingWentWrong = true;
                        break;
                    }
                }

                // Valid only if the loop finished without setting the flag.
                return new ValidationResult(!somethingWentWrong);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            protected override void BuildResponse(Request request, int clientID)
            {
                // The same ChangeSets array reference and round numbers are handed on without any
                // change.
                AddBattleResponse(new Response(request.ChangeSets, request.CurrentRound, request.LastEndTurnRound));
            }
        }

        public class Response : IDebuggableCommandResponse
        {

            public ModifierChangeSet[] ChangeSets;
            public int CurrentRound;
            public int LastEndTurnRound;

            public Response(ModifierChangeSet[] changeSets, int currentRound, int lastEndTurnRound)
            {
                ChangeSets = changeSets;
                CurrentRound = currentRound;
                LastEndTurnRound = lastEndTurnRound;
            }

            /// <summary>
            /// Mirrors the single-change Request constructor, so a Response can be built directly
            /// for one owner and one change.
            /// </summary>
            public Response(int targetId, Type targetType, BacteriaModifier modifier, BacteriaModifierChangeType changeType, int currentRound, int lastEndTurnRound)
            {
                ChangeSets = new[]
                {
                    new ModifierChangeSet
                    {
                        TargetId = targetId,
                        TargetTypeName = targetType.AssemblyQualifiedName,
                        Changes = new[]
                        {
                            new ModifierChangeSet.Change
                            {
                                Modifier = modifier,
                                ChangeType = changeType
                            }
                        }
                    }
                };
                CurrentRound = currentRound;
                LastEndTurnRound = lastEndTurnRound;
            }

            public string GetDebugInfo()
            {
                return GetDebugInfoFromChangeSets(ChangeSets);
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Change sets are processed in array order, each against the owner resolved from
                // its id and type name.
                for (int i = 0; i < response.ChangeSets.Length; i++)
                {
                    var changeSet = response.ChangeSets[i];
                    var targetType = Type.GetType(changeSet.TargetTypeName);
                    var bacteriaOwner = _battleFacade.Bacterias.GetOwner(changeSet.TargetId, targetType);
                    ModifyBacteriaOwner(bacteriaOwner, changeSet.Changes);
                }

            }

            /// <summary>
            /// Purging before the changes means modifiers applied in this call are not purged by
            /// it, and ApplyAllModifiers runs only once, after every change is in the list.
            /// </summary>
            private void ModifyBacteriaOwner(IBacteriaOwner bacteriaOwner, ModifierChangeSet.Change[] changes)
            {
                // Purge all the modifiers that can be dropped
                bacteriaOwner.PurgeBacteriaModifiers();

                // A missing list is replaced by an empty List, which the cast in the Remove branch
                // relies on.
                if (bacteriaOwner.BacteriaModifiers == null)
                {
                    bacteriaOwner.BacteriaModifiers = new List<BacteriaModifier>();
                }

                for (var index = 0; index < changes.Length; index++)
                {
                    var change = changes[index];
                    // Changes run in order: an Apply followed by a Remove of the same UniqueId
                    // leaves nothing, while a Remove followed by an Apply leaves the modifier in
                    // place.
                    switch (change.ChangeType)
                    {
                        case BacteriaModifierChangeType.Apply:
                            bacteriaOwner.BacteriaModifiers.Add(change.Modifier);
                            break;
                        // Removes every modifier that shares the UniqueId, so duplicates added by
                        // earlier Apply changes all go, and an id that is not present removes
                        // nothing; the cast requires the stored collection to be a
                        // List<BacteriaModifier>.
                        case BacteriaModifierChangeType.Remove:
                            ((List<BacteriaModifier>)bacteriaOwner.BacteriaModifiers).RemoveAll(x=>x.UniqueId == change.Modifier.UniqueId);
                            break;
                        // Any other change type throws partway through the loop, after the earlier
                        // changes in this set were already applied and before ApplyAllModifiers
                        // runs.
                        default:
                            throw new InvalidOperationException("Not supported! target type:"+change.ChangeType);
                    }
                }

                bacteriaOwner.ApplyAllModifiers();

            }
        }
    }
}

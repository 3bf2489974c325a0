/*
 * Synchronizes battle state from the server to clients in numbered parts. A client request is
 * accepted only if the server did not create it. The server builder records the client as synced,
 * and once every expected client has synced, or when a resync is forced, it serializes the battle,
 * splits the text into chunks and sends each as a Response, with all bacteria modifiers attached
 * to the last part; otherwise it replies with a WaitingForOthersCommand. On the client, the
 * executor joins the parts in a static string, deserializes the battle on the final part,
 * reapplies the modifiers and copies the adventure map's atmosphere onto the battle map.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Server.Bacterias;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class SyncBattleCommand : ISyncCommandContainer
    {
        public class Request : ICommandRequest
        {
            public bool ForceResync;

            public Request(bool forceResync)
            {
                ForceResync = forceResync;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return new ValidationResult(!info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            private IServerBattleFacade _battleFacade;
            [Inject(Id = "battle")]
            private IBacteriaSystem _bacteriaSystem;

            protected override void BuildResponse(Request request, int clientID)
            {
                // A forced resync does not add the client to SyncedClients, so reconnects do not
                // change the count used by the waiting check.
                if (!request.ForceResync)
                    _battleFacade.SyncedClients.Add(clientID);

                // For example, with two clients in the battle the first request answers with a
                // waiting message of 1 of 2, and the second triggers sending the state; a forced
                // resync sends at once regardless of the count.
                if (_battleFacade.SyncedClients.Count >= _battleFacade.TotalClients || request.ForceResync)
                {
                    SendBattleState(request.ForceResync, clientID);
                    _battleFacade.IsBattleActive = true;
                }
                else
                {
                    AddBattleResponse(new WaitingForOthersCommand.Response(_battleFacade.SyncedClients.Count, _battleFacade.TotalClients), false, false);
                }
            }

            private void SendBattleState(bool isForceSync, int clientId)
            {
                // The serialized state is split by SplitIntoChunks with a chunk size of 8192, and
                // each chunk travels as its own Response.
                var stateStrings = _battleFacade.Serialize().SplitIntoChunks(8192);

                var totalParts = stateStrings.Length;

                // Parts are numbered from 1 to totalParts; the client resets on part 1 and
                // finishes on the part equal to TotalParts.
                for (var i = 1; i <= totalParts; i++)
                {
                    ModifierChangeSet[] modifiers = null;
                    // Modifiers travel only on the final part, so the client applies them after
                    // the whole state has been deserialized.
                    if (i == totalParts)
                        modifiers = _bacteriaSystem.GetAllModifiers();

                    var response = new Response(i, totalParts, stateStrings[i - 1], modifiers);
                    //if regular init, send response with state to everyone
                    if (!isForceSync)
                    {
                        // For a normal start, each part goes out bracketed by Synchronizing and
                        // Synchronized status messages covering every synced client.
                        Add(new ChangeClientSyncStateCommand.Response(_battleFacade.SyncedClients,
                                                              ClientSyncStateType.Synchronizing));
                        AddBattleResponse(response, false, false);
                        Add(new ChangeClientSyncStateCommand.Response(_battleFacade.SyncedClients,
                                                              ClientSyncStateType.Synchronized));
                    }
                    else //just send the response to the reconnect
                    {
                        // For a forced resync the status messages name only the reconnecting
                        // client and are still sent to all clients, while the state part itself
                        // goes only to that client.
                        var statusClients = new List<int> { clientId };
                        Add(new ChangeClientSyncStateCommand.Response(statusClients,
                                                              ClientSyncStateType.Synchronizing), ResponseProcessType.ToAllClients);
                        Add(response, ResponseProcessType.ToOneClient, clientId);
                        Add(new ChangeClientSyncStateCommand.Response(statusClients,
                                                              ClientSyncStateType.Synchronized), ResponseProcessType.ToAllClients);
                    }
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int CurrentPart;
            public int TotalParts;
            public string PartialData;
            public ModifierChangeSet[] AllModifiers;

            public Response(int currentPart, int totalParts, string partialData, ModifierChangeSet[] allModifiers = null)
            {
                CurrentPart = currentPart;
                TotalParts = totalParts;
                PartialData = partialData;
                AllModifiers = allModifiers;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// Static, so partial data is shared across executor instances; parts must arrive in
            /// order, and only one sync can be assembled at a time.
            /// </summary>
            private static string _compiledData;
            
            [Inject(Optional = true)]
            private IClientAdventureFacade _clientAdventureFacade;

            [Inject(Optional = true)] 
            private IClientBattleFacade _clientBattleFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                if (!info.isServer)
                {
                    // A part number of 1 or lower discards any leftover text from an earlier,
                    // unfinished sync.
                    if (response.CurrentPart <= 1)
                        _compiledData = string.Empty;
                    _compiledData += response.PartialData;

                    if (response.CurrentPart == response.TotalParts)
                    {
                        // The battle is only deserialized once the final part has arrived; earlier
                        // parts are just appended.
                        _clientBattleFacade.Deserialize(_compiledData);
                        
                        if (response.AllModifiers != null)
                        {
                            for (int i = 0; i < response.AllModifiers.Length; i++)
                            {
                                var referenceChangeSet = response.AllModifiers[i];
                                // The modifier target is found from its type name and id in the
                                // freshly deserialized battle.
                                var type = Type.GetType(referenceChangeSet.TargetTypeName);
                                var bacteriaOwner = _clientBattleFacade.Bacterias.GetOwner(referenceChangeSet.TargetId, type);
                                ModifyBacteriaOwner(bacteriaOwner, referenceChangeSet.Changes);
                            }
                        }
                    }
                    
                    // This runs on every part received, not only the last one.
                    _clientBattleFacade.IsBattleActive = true;
                    
                    // The adventure facade is optionally injected, so the atmosphere is only
                    // copied when an adventure facade exists on this client.
                    if (_clientAdventureFacade != null)
                    {
                        //We need to send the map state we had during the adventure mode to the battle mode!
                        //The adventure mode is the owner of the only authoritative data. So we just copy that assign it to the battle mode one last time.
                        var atmosphereCondition = _clientAdventureFacade.Level.GetMap().Metadata.AtmosphereCondition;
                        var battleMap = _clientBattleFacade.Level.GetMap();
                        battleMap.Metadata.DefaultAtmosphereCondition = battleMap.Metadata.AtmosphereCondition = atmosphereCondition;
                    }
                }
            }
            
            /// <summary>
            /// Replaces the owner's modifiers entirely: existing ones are purged and cleared, each
            /// Apply change is added, any other change type throws, and then all modifiers are
            /// applied together.
            /// </summary>
            private void ModifyBacteriaOwner(IBacteriaOwner bacteriaOwner, ModifierChangeSet.Change[] changes)
            {
                //We save this state. Because, only the initial state is synchronized over the network.
                //We cannot find out here what we can remove safely from what the player has set as the "initial" state.
                bacteriaOwner.PurgeBacteriaModifiers();
                // The modifier list may be null on a freshly deserialized owner, so it is created
                // before being filled.
                if (bacteriaOwner.BacteriaModifiers == null)
                    bacteriaOwner.BacteriaModifiers = new List<BacteriaModifier>();
                bacteriaOwner.BacteriaModifiers.Clear();
                for (int i = 0; i < changes.Length; i++)
                {
                    var change = changes[i];
                    if (change.ChangeType == BacteriaModifierChangeType.Apply)
                        bacteriaOwner.BacteriaModifiers.Add(change.Modifier);
                    else
                        throw new InvalidOperationException("Bacteria Modifiers should only be applied at this stage! Something has been coded wrong.");
                }
                
                bacteriaOwner.ApplyAllModifiers();
            }
        }
    }
}

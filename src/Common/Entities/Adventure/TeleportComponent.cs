/*
 * Lets a commander jump from one map entity to another place. Per-placement data lists either
 * named teleport targets or tile locations; an older single-field format is moved into these lists
 * on load. TryGetTargets in the shared component first checks the owner's use restriction, then
 * gathers positions from an optional provider and from the configured targets or locations. The
 * client either sends the only result or lets the player pick one from a menu, the AI turns each
 * result into a pooled action, and the server turns the chosen result into teleport commands and
 * raises OnTeleporterUsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// The serialized source goes into the static data, while the type and restriction seed the
    /// overridable data that each placement can change in the editor.
    /// </summary>
    public class TeleportComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField] private TeleportSource _source;
        [SerializeField] private TeleportComponentType _type;
        [SerializeField] private TeleportUseRestriction _restriction;

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new TeleportComponentStaticData()
            {
                Source = _source,
            };
        }

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new TeleportComponentOverridableData()
            {
                Type = _type,
                Restriction = _restriction
            };
        }

        public override Type AIComponentType => typeof(AiTeleportComponent);
        public override Type ServerComponentType => typeof(ServerTeleportComponent);
        public override Type ClientComponentType => typeof(ClientTeleportComponent);
    }

    [Serializable]
    public class TeleportComponentStaticData : EmptyMapEntityComponentStaticData
    {
        public TeleportSource Source;
    }
    
    [Serializable]
    public class TeleportComponentOverridableData : AbstractMapEntityComponentOverridableData, ISerializationCallbackReceiver
    {
        [LevelEditor("LevelEditor/Teleport/Identifier")]
        public string Identifier = "Unnamed";
        
        public TeleportComponentType Type;

        [LevelEditor("LevelEditor/Teleport/Target")]
        [LevelEditorShowIf(nameof(Type), TeleportComponentType.Target)]
        public List<TeleportReference> Targets = new List<TeleportReference>();
        
        [LevelEditor("LevelEditor/Teleport/Location")]
        [LevelEditorShowIf(nameof(Type), TeleportComponentType.Location)]
        public List<Vector2Int> Locations = new List<Vector2Int>();
        
        public TeleportUseRestriction Restriction;
        
        /// <summary>
        /// Legacy single target and location, read only by TryCopyOldData.
        /// </summary>
        [Obsolete]
        public TeleportReference Target;
        
        [Obsolete]
        public Vector2Int Location;
        
        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize() => TryCopyOldData(log: false);

        /// <summary>
        /// Runs the same migration as deserialization, but with logging, so that converted
        /// teleports are reported when the data is populated.
        /// </summary>
        public override void OnPopulated(out MapEntityFormatComponentFieldChangeSet[] changeSet)
        {
            TryCopyOldData(log: true);
            changeSet = new[]
            {
                new MapEntityFormatComponentFieldChangeSet(
                    nameof(Target),
                    default(TeleportReference),
                    isOverridden: false),
                new MapEntityFormatComponentFieldChangeSet(
                    nameof(Location),
                    Vector2Int.zero,
                    isOverridden: false),
            };
            changeSet = Array.Empty<MapEntityFormatComponentFieldChangeSet>();
        }

        /// <summary>
        /// Copies a legacy value into its list only when the list exists and is empty and the
        /// legacy value is set, so data already in the new format is never overwritten. A null list
        /// compares unequal to 0 and is left alone. Example: a Location teleport with an empty
        /// Locations list and Location (4,7) ends with Locations holding only (4,7), while a
        /// Location of (0,0) counts as unset and nothing is copied.
        /// </summary>
        private void TryCopyOldData(bool log)
        {
            switch (Type)
            {
                case TeleportComponentType.Target:
                    if (Targets?.Count == 0 && !string.IsNullOrEmpty(Target.name))
                    {
                        if(log) Debug.Log("A target teleport was converted into the new format. Please save your level to get rid of this message in the future");
                        Targets = new List<TeleportReference>(){Target};
                    }
                    break;
                case TeleportComponentType.Location:
                    if (Locations?.Count == 0 && Location != Vector2Int.zero)
                    {
                        if(log) Debug.Log("A location teleport was converted into the new format. Please save your level to get rid of this message in the future");
                        Locations = new List<Vector2Int>(){Location};
                    }
                    break;
            }
        }
    }

    [Serializable]
    public class TeleportInteractionResult : IMapEntityResult
    {
        public TeleportSource source;
        public Vector2Int location;
        public string identifier;

        public TeleportInteractionResult(TeleportSource source, Vector2Int location, string identifier)
        {
            this.source = source;
            this.location = location;
            this.identifier = identifier;
        }
    }

    public abstract class CommonTeleportComponent : AbstractAdventureMapEntityComponent<TeleportComponentOverridableData, TeleportComponentStaticData, ITeleportComponent>, ITeleportComponent
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;

        /// <summary>
        /// Extra source of destinations, set through SetProvider (a town portal building on the
        /// same entity does this) and cleared in Dispose.
        /// </summary>
        private ITeleportComponentProvider _provider;
        
        /// <summary>
        /// Buffer reused by TryGetTargets. Each call clears it and returns a copy, so returned
        /// arrays stay valid after the next call.
        /// </summary>
        private List<TeleportInteractionResult> _resultCache = new List<TeleportInteractionResult>();

        public string Identifier => OverridableData?.Identifier ?? "Unnamed";
        public TeleportComponentType TeleportType => OverridableData?.Type ?? TeleportComponentType.Invalid;
        
        /// <summary>
        /// Returns false with null results when there is no data, and false with an empty array
        /// when the restriction refuses the asking team. Otherwise it returns true only if at least
        /// one destination was found.
        /// </summary>
        public bool TryGetTargets(out TeleportInteractionResult[] results, int askingTeamId)
        {
            if(OverridableData is null)
            {
                results = default;
                return false;
            }

            _resultCache.Clear();

            var ownerTeamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
            // Restrictions apply only to an owned entity: a negative owner id lets every team use
            // it. Restrictions other than the two listed never refuse a team.
            if (ownerTeamId >= 0)
            {
                switch (OverridableData.Restriction)
                {
                    case TeleportUseRestriction.PartnersAndOwner:
                        if (!_adventureFacade.Teams.IsInPartnership(askingTeamId, ownerTeamId))
                        {
                            results = Array.Empty<TeleportInteractionResult>();
                            return false;
                        }
                        break;
                    case TeleportUseRestriction.OwnerOnly:
                        if (ownerTeamId != askingTeamId)
                        {
                            results = Array.Empty<TeleportInteractionResult>();
                            return false;
                        }
                        break;
                }
            }

            // The Unknown fallback covers a missing StaticData.
            var source = StaticData?.Source ?? TeleportSource.Everyone;

            // Provider positions come first and carry an empty identifier; (0,0) is skipped
            // because it means no position.
            if (_provider != null)
            {
                foreach (var position in _provider.GetTargetPositions(askingTeamId))
                {
                    if (position.Equals(Vector2Int.zero))
                        continue;
                    _resultCache.Add(new TeleportInteractionResult(source, position, string.Empty));
                }
            }
            switch (TeleportType)
            {
                case TeleportComponentType.Target:
                    // A target name that can't be resolved for the asking team is dropped, so each
                    // result here is a target that could be resolved.
                    for (int i = 0; i < OverridableData.Targets.Count; i++)
                    {
                        var name = OverridableData.Targets[i].name;
                        if(!TeleportTriggerData.TryGetTeleportPosition(askingTeamId, _adventureFacade, name, out var deliveryPosition, out _))
                            continue;
                        _resultCache.Add(new TeleportInteractionResult(source, deliveryPosition, name));
                    }
                    break;
                case TeleportComponentType.Location:
                    // A location is used only if it is non-zero and the level returns a spawn
                    // point for it for the asking team; a returned (0,0) counts as no spawn point.
                    for (int i = 0; i < OverridableData.Locations.Count; i++)
                    {
                        var location = OverridableData.Locations[i];
                        if(location == Vector2Int.zero)
                            continue;
                        var deliveryPosition = _adventureFacade.Level.TryGetSpawnPoint(location, askingTeamId);
                        if(deliveryPosition == Vector2Int.zero)
                            continue;
                        _resultCache.Add(new TeleportInteractionResult(source, deliveryPosition, string.Empty));
                    }
                    break;
                case TeleportComponentType.Invalid:
                    break;
                // Invalid adds no configured destinations but keeps the provider positions; any
                // other unhandled type throws.
                default:
                    throw new NotImplementedException($"Missing implementation for {TeleportType}");
            }

            results = _resultCache.ToArray();
            return results.Length > 0;
        }

        public void SetProvider(ITeleportComponentProvider provider) => _provider = provider;

        /// <summary>
        /// Returns the first destination that can be resolved without a team: the first target name
        /// found in the map's identifier lookup, or the first non-zero location. The use
        /// restriction is not checked here. On failure, position is (0,0).
        /// </summary>
        public bool TryGetTargetPosition(out Vector2Int position)
        {
            position = Vector2Int.zero;
            if (OverridableData is null)
            {
                return false;
            }

            switch (TeleportType)
            {
                case TeleportComponentType.Target:
                    var teleportLookup = _adventureFacade.MapEntities.GetAllTeleportIdentifiersAndLocations();
                    for (int i = 0; OverridableData.Targets != null && i < OverridableData.Targets.Count; i++)
                    {
                        if (OverridableData.Targets[i].name != null &&
                            teleportLookup.TryGetValue(OverridableData.Targets[i].name, out position))
                        {
                            return true;
                        }
                    }
                    break;
                case TeleportComponentType.Location:
                    for (int i = 0; OverridableData.Locations != null && i < OverridableData.Locations.Count; i++)
                    {
                        // (0,0) means "no position", as in TryGetTargets.
                        if (OverridableData.Locations[i] != Vector2Int.zero)
                        {
                            position = OverridableData.Locations[i];
                            return true;
                        }
                    }
                    break;
            }

            // Reset because the TryGetValue call in the loop writes to position even when it
            // fails.
            position = Vector2Int.zero;
            return false;
        }

        public Action<Vector2Int> OnTeleporterUsed { get; set; }

        /// <summary>
        /// Always proceeds; whether any destination exists is decided later by TryGetTargets.
        /// </summary>
        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            return new MapEntityValidationResult()
            {
                Result = MapEntityValidationResult.ResultType.InteractAndProceed,
            };
        }

        /// <summary>
        /// The same fixed cost applies to every interactor.
        /// </summary>
        public override float GetInteractionCost(int interactorId)
        {

            return 0.5f;
        }

        public override void Dispose()
        {
            base.Dispose();
            _provider = null;
        }
    }
    
    public class ClientTeleportComponent : CommonTeleportComponent
    {
        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private SongsOfConquest.Client.Menu.IMenuSystemManager _menuSystemManager;
        [Inject] private Fennelia.Sound.ISoundManager _soundManager;

        /// <summary>
        /// Uses the interacting commander's team, so that the restriction and the spawn lookups are
        /// checked for that team. A single destination is sent straight away. With more than one,
        /// the menu shows their locations in result order, and Item2 of the menu result indexes
        /// back into positions, so the two arrays must keep the same order. A false Item1 sends
        /// nothing.
        /// </summary>
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            var commanderTeamId = _adventureFacade.Commanders.Get(interactorId).TeamId;
            if(!TryGetTargets(out var positions, commanderTeamId))
                return;

            switch (positions.Length)
            {
                case 0:
                    return;
                case 1:
                    SendInteractionResult(interactorId, interactionPoint, positions[0]);
                    _soundManager.PostEvent("Adventure_TeleportMenu_MoveCamera");
                    break;
                default:
                    _menuSystemManager.AdventureMenusystem.ShowTeleportMenu(positions.Select(x => x.location).ToArray(), Entity.Id).Wait(result =>
                    {
                        if (result.Item1 == false)
                        {
                            return;
                        }
                        _soundManager.PostEvent("Adventure_TeleportMenu_MoveCamera");
                        SendInteractionResult(interactorId, interactionPoint, positions[result.Item2]);
                    });
                    break;
            }
        }
    }

    public class ServerTeleportComponent : CommonTeleportComponent, IServerMapEntityComponent
    {
        [Inject] private IServerAdventureFacade _adventureFacade;
        [Inject] private IServerCommandProcessor _commandProcessor;

        
        /// <summary>
        /// Casts without a check, so r must be a TeleportInteractionResult. Target teleports go by
        /// identifier: TryTeleport fills a command container that runs only on success, and
        /// otherwise the reason is logged. Location teleports go by position: the request is
        /// validated and, if accepted, an equal request is sent and OnTeleporterUsed gets the
        /// location at once.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult r)
        {
            var result = (TeleportInteractionResult)r;
            
            var commander = _adventureFacade.Commanders.Get(interactorId);
            switch (TeleportType)
            {
                case TeleportComponentType.Target:
                {
                    var container = new TriggeredCommandsContainer();
                    if(TeleportTriggerData.TryTeleport(_adventureFacade, container, commander, result.source, result.identifier, false, out var reason, out var target))
                    {
                        container.Execute(_commandProcessor);
                        SignalSuccessfulTeleportation(target);
                    }
                    else
                    {
                        Debug.LogWarning(reason);
                    }

                    break;
                }
                case TeleportComponentType.Location:
                {
                    var command = new TeleportCommanderCommand.Request()
                    {
                        CommanderId = commander.Id,
                        Source = result.source,
                        Location = result.location,
                    };

                    if (!_commandProcessor.ValidateRequest(command).success)
                    {
                        break;
                    }

                    _commandProcessor.SendRequest(new TeleportCommanderCommand.Request()
                    {
                        CommanderId = commander.Id,
                        Source = result.source,
                        Location = result.location,
                    });
                    
                    SignalSuccessfulTeleportation(result.location);
                    break;
                }
                case TeleportComponentType.Invalid:
                    break;
                default:
                    throw new NotImplementedException($"Missing implementation for {TeleportType}");
            }
        }
        
        private void SignalSuccessfulTeleportation(Vector2Int location)
        {
            OnTeleporterUsed?.Invoke(location);
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }

    public class AiTeleportComponent : CommonTeleportComponent, IAIMapEntityComponent
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private IAiPool _aiPool;
        
        /// <summary>
        /// Builds one pooled teleport action for each destination the commander's team may use. A
        /// destination is skipped when the pool returns null, and no destinations give an empty
        /// sequence.
        /// </summary>
        public IEnumerable<Fennelia.UtilityAI.IAiAction> GetInteractionActions(int interactorId)
        {
            var askingTeamId = _adventureFacade.Commanders.Get(interactorId).TeamId;
            if(!TryGetTargets(out var results, askingTeamId))
                return Enumerable.Empty<Fennelia.UtilityAI.IAiAction>();

            var retVal = new List<Fennelia.UtilityAI.IAiAction>();

            foreach (var result in results)
            {
                var action = _aiPool.Action.Take<CommanderTeleportAction>();
                if(action == null)
                    continue;
                var commander = _adventureFacade.Commanders.Get(interactorId);
                action.Reinitialize(commander, Entity, result, CommonComponentType, result.location);
                retVal.Add(action);
            }

            return retVal;
        }
    }
}

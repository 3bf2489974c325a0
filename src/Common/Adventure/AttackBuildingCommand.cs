/*
 * Starts a fight on the server when a commander attacks a map building. The builder first fires
 * the building's enabled pre-battle triggers, then picks a battle map from the entity's category.
 * It then branches on whether the building holds any battling troops. With none, it adds the claim
 * and walkover results and fires the post-battle and post-death triggers at once. With troops, it
 * makes sure a defending commander exists, spawning a hidden one if needed, and adds an
 * AttackCommanderCommand request carrying the chosen map. Both branches end by turning off the
 * non-aggression pact between the two teams in each direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class AttackBuildingCommand : ICommandContainer
    {
        /// <summary>
        /// Hashes a tile coordinate into a seed. Both coordinates are scaled by fixed multipliers
        /// and summed with a fixed offset, then mixed by xor with a right-shifted copy, multiplied,
        /// and xor-shifted again before the final cast to uint.
        /// </summary>
        private static uint GetRandomSeed(int x, int y)
        {
            int value = 289374 + (x * 374761393) + (y * 668265263);
            int value2 = (value ^ (value >> 13)) * 1274126177;
            return (uint)(value2 ^ (value2 >> 16));
        }
        
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public int MapEntityId;

            public Request(int commanderId, int mapEntityId)
            {
                CommanderId = commanderId;
                MapEntityId = mapEntityId;
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Accepted only for requests created on the server, so a client cannot start this
                // attack directly.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            /// <summary>
            /// Identifier handed to every trigger command set this builder runs. The triggers
            /// themselves are read from the entity's IAttackableComponent.
            /// </summary>
            protected const string TriggerControllerIdentifier = "AttackableComponent";
            
            [Inject]
            private IInternalLevelSerializer _levelSerializer;
            [Inject]
            private IServerAdventureFacade _facade;
            [Inject]
            private IWielderLookup _wielderLookup;
            [Inject]
            private IClientSettings _clientSettings;
            [Inject]
            private IServerComponentTriggerController _triggerController;
            [Inject]
            private IServerCommandProcessor _commandProcessor;
            protected override void Build(Request request, int clientID)
            {
                IMapEntity entity = _facade.MapEntities.Get(request.MapEntityId);
                MapFormat map;
                ICommanderState attackingCommander = _facade.Commanders.Get(request.CommanderId);

                // Pre-battle triggers run first, before the map is chosen or any result is added.
                // Their commands are executed straight away through the command processor instead
                // of being added to this builder's output.
                CheckAndTrigger(entity, attackingCommander, CommanderTriggerType.PreBattle, TriggerExecutedCommand.TriggerSource.EntityPreBattleTrigger);

                switch (entity.Category)
                {
                    case MapEntityCategory.Town:
                    {
                        // A town counts as walled only when its walls component has Level above 1.
                        // With no walls component, or at level 1, the plain small-town layout is
                        // used.
                        bool hasWall = false;
                        if (entity.TryGetComponent(out IWallsComponent wallsComponent))
                        {
                            hasWall = wallsComponent.Level > 1;       
                        }

                        map = _levelSerializer.LoadRandomTypeAt(_clientSettings.Debug.ContentProfile, hasWall
                                ? LevelType.SmallTownWalled
                                : LevelType.SmallTown, entity.Position,
                            _facade.InstanceRandomSeed);
                        break;
                    }
                    case MapEntityCategory.Settlement:
                    {
                        // The choice rests on the blueprint's enum name. A name containing "large"
                        // in any letter case picks the medium fort layout; any other name picks
                        // the small tower.
                        bool isLarge = ((AdventureMapEntities)entity.BlueprintId).ToString().Contains("large", StringComparison.InvariantCultureIgnoreCase);
                        map = _levelSerializer.LoadRandomTypeAt(_clientSettings.Debug.ContentProfile, isLarge
                            ? LevelType.MediumFortPillars
                            : LevelType.SmallTower, entity.Position,
                            _facade.InstanceRandomSeed);
                        break;
                    }
                    default:
                        // Every other category gets a random battle map for the current level at
                        // the entity's position, seeded by the instance seed.
                        map = _levelSerializer.LoadRandomBattleMapAt(_clientSettings.Debug.ContentProfile, _facade.Level, entity.Position,
                            _facade.InstanceRandomSeed);
                        break;
                }
                
                
                ICommanderState defendingCommander = _facade.MapEntities.GetDefendingCommander(request.MapEntityId);
                ITroopState[] defendingTroops = _facade.GetAllBattlingTroopsInEntity(request.MapEntityId);

                // A null or empty troop list resolves the attack as a walkover, with no battle
                // request.
                if (defendingTroops == null || defendingTroops.Length == 0)
                {
                    // Claim requests are added as normal requests and claim responses with
                    // ResponseProcessType.Immediate, all before the walkover result.
                    FinalizeBattleUtility.GetPostBattleClaimRequests(_facade, entity.Id, _facade.Commanders.Get(request.CommanderId), out List<ICommandRequest> requests, out List<ICommandResponse> responses);
                    foreach (ICommandRequest command in requests)
                    {
                        Add(command);
                    }
                    foreach (ICommandResponse command in responses)
                    {
                        Add(command, ResponseProcessType.Immediate);
                    }
                    
                    // The walkover result is told whether the chosen map is a siege map, so the
                    // map loaded above is still used even though no battle is fought here.
                    Add(FinalizeBattleUtility.GetMapEntityWalkoverResult(_facade, request.MapEntityId, request.CommanderId, _facade.MapEntities.GetOwningTeamId(entity.Id), entity.Position, map.Metadata.Type.IsSiege(), false));
                    // Post-battle triggers fire before post-death triggers, and both run directly
                    // through the command processor.
                    CheckAndTrigger(entity, attackingCommander, CommanderTriggerType.PostBattle, TriggerExecutedCommand.TriggerSource.EntityPostBattleTrigger);
                    CheckAndTrigger(entity,attackingCommander, CommanderTriggerType.PostDeath, TriggerExecutedCommand.TriggerSource.EntityPostDeathTrigger);
                }
                else
                {
                    // When there are troops but no commander, a hidden commander is created to
                    // stand as the defender.
                    if (defendingCommander == null)
                    {
                        if (!entity.TryGetCustomNameKey(out string nameKey))
                        {
                            nameKey = entity.NameKey;
                        }
                        int teamId = _facade.MapEntities.GetOwningTeamId(request.MapEntityId);
                        // A negative owning team id falls back to the neutral team for the new
                        // commander.
                        if (teamId < 0)
                        {
                            teamId = _facade.Teams.GetNeutralTeamId;
                        }

                        ICommanderDefinition wielder = _wielderLookup.Get(new CommanderReference(NeutralCommanderTypes.Hidden));
                        defendingCommander = _facade.Commanders.Create(teamId, new CommanderReference(wielder));
                        defendingCommander.Position = entity.Position;
                        defendingCommander.InternalState = CommanderInternalState.Hidden;
                        defendingCommander.StoredBuildingId = request.MapEntityId;
                        defendingCommander.EncounterName = nameKey;
                        defendingCommander.ParentMapEntityId = entity.Id;
                        // The new commander keeps its own triggers and gains the building's
                        // enabled post-battle and post-death triggers. In this branch those
                        // triggers are not fired by CheckAndTrigger but travel with the defender
                        // into the attack.
                        List<CommanderTriggerData> triggers = new List<CommanderTriggerData>();
                        triggers.AddRange(defendingCommander.Triggers);
                        triggers.AddRange(GetBattleTriggersOfType(entity, CommanderTriggerType.PostBattle));
                        triggers.AddRange(GetBattleTriggersOfType(entity, CommanderTriggerType.PostDeath));
                        defendingCommander.Triggers = triggers.ToArray();
                        // The spawn response carries the new commander with an empty troop array.
                        Add(new SpawnCommanderCommand.Response
                        {
                            commander = (CommanderState)defendingCommander,
                            troops = new TroopState[0]
                        });
                    }
                    // The attack always uses Fight handling and carries the map chosen above. By
                    // this point defendingCommander is never null, since the branch above fills
                    // it.
                    Add(new AttackCommanderCommand.Request(request.CommanderId, defendingCommander.Id, AttackCommanderCommand.FightOrFlightHandling.Fight, true, true, map));
                }
                // Only in the walkover branch can the defending commander still be null. The pact
                // target then falls back to the building's owning team id as returned, without the
                // neutral-team substitution used above.
                int defendingTeamId = defendingCommander!=null ? defendingCommander.TeamId : _facade.MapEntities.GetOwningTeamId(entity.Id);
                // Both directions are cleared: the attacker's side is marked DidAttack and the
                // defender's side WasAttacked.
                Add(new SetNonAggressionPactStatusCommand.Request(attackingCommander.TeamId, defendingTeamId, false, SetNonAggressionPactStatusCommand.Reason.DidAttack));
                Add(new SetNonAggressionPactStatusCommand.Request(defendingTeamId, attackingCommander.TeamId, false, SetNonAggressionPactStatusCommand.Reason.WasAttacked));
            }
            
            /// <summary>
            /// Returns the building's enabled triggers of one type, or an empty array when there is
            /// no attackable component or no triggers. The Where result is lazy and is only
            /// materialised when the caller's AddRange reads it.
            /// </summary>
            private static IEnumerable<CommanderTriggerData> GetBattleTriggersOfType(IMapEntity mapEntity, CommanderTriggerType type)
            {
                if (!mapEntity.TryGetComponent(out IAttackableComponent? attackableComponent))
                {
                    return Array.Empty<CommanderTriggerData>();
                }

                if (attackableComponent.Triggers == null || attackableComponent.Triggers.Count == 0)
                {
                    return Array.Empty<CommanderTriggerData>();
                }

                return attackableComponent.Triggers.Where(x=>x.State == CommanderTriggerState.Enabled && x.Type == type );
            }

            private void CheckAndTrigger(IMapEntity mapEntity, ICommanderState attackingCommander, CommanderTriggerType type, TriggerExecutedCommand.TriggerSource source)
            {
                if (!mapEntity.TryGetComponent(out IAttackableComponent? attackableComponent))
                {
                    return;
                }

                if (attackableComponent.Triggers == null || attackableComponent.Triggers.Count == 0)
                {
                    return;
                }

                foreach (CommanderTriggerData commanderTrigger in attackableComponent.Triggers
                             .Where(x=>x.State == CommanderTriggerState.Enabled && x.Type == type ))
                {
                    // Triggers whose condition check fails for the attacking commander are skipped
                    // without any result being added.
                    CanTriggerCommanderResult result = _triggerController.CanTriggerCommander(attackingCommander, commanderTrigger);

                    if (!result.Success)
                    {
                        continue;
                    }

                    // The seed is the instance seed plus the entity id plus the commander id, so
                    // the same commander attacking the same building in one instance always gets
                    // the same seed. For example, instance seed 1000, entity 12 and commander 7
                    // give 1019.
                    _triggerController.GetTriggerCommandsForEntity(commanderTrigger.Delay, mapEntity,
                            commanderTrigger.TriggerIdentifier, commanderTrigger.TriggerData, attackingCommander.Id,
                            source,
                            _facade.InstanceRandomSeed + mapEntity.Id + attackingCommander.Id,
                            TriggerControllerIdentifier)
                        .Execute(_commandProcessor);
                }
            }
        }
    }
}

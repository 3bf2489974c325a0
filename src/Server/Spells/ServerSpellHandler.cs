/*
 * Carries out battle spell casts on the server by turning them into command requests appended to
 * requestsToProcess, rather than by changing state directly. Cast checks the spell with CanCast
 * and resolves the current commander's highest available tier and the targets. It then hands them
 * to one executor chosen by the tier's effect type. Summoning adds one entity-creation request per
 * target, bacteria spells add a single request holding every bacteria for every eligible target,
 * and teleporting adds one move request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Server.Spells
{
    public class ServerSpellHandler : CommonSpellHandler, IServerSpellHandler
    {
        public ServerSpellHandler(Battle.IServerBattleFacade battleFacade, ISpellManifest manifest, ICartographyConverter converter)
            : base(battleFacade, manifest, converter) { }

        public SpellCastResponse Cast(SpellTypes spellType, List<UnityEngine.Vector2Int> targetPoints, List<ICommandRequest> requestsToProcess)
        {
            var response = new SpellCastResponse
            {
                Success = false,
                TargetPoints = targetPoints,
                Identifier = spellType
            };

            var definition = _manifest.GetDefinition((ushort)spellType);

            var currentTier = definition.GetHighestAvailableTier(_battleFacade.Commanders.Current);

            if (!CanCast(spellType, targetPoints, false))
            {
                // A rejected cast returns with Success false and no tier or affected targets
                // filled in, and it queues no requests.
                return response;
            }

            response.Success = true;
            response.Tier = currentTier.Tier;
            response.TargetsAffected = GetTargetsForSpell(spellType, currentTier, targetPoints);
            // ExecuteCast gets the same list that is stored on the response, so when the teleport
            // executor replaces the destination target, TargetsAffected shows the new one.
            ExecuteCast(response.TargetsAffected, currentTier, requestsToProcess);

            // True when the caster is the defending commander.
            response.IsFlipped = _battleFacade.Commanders.Current.Id == _battleFacade.Commanders.Defender.Id;

            return response;
        }


        private void ExecuteCast(List<SpellTargetDefinition> targets, SpellTier currentTier,
            List<ICommandRequest> requestsToProcess)
        {
            // Each tier has one effect type, and an effect type without an executor here throws
            // instead of casting nothing.
            switch (currentTier.EffectType)
            {
                case SpellEffectType.Summon:
                    ExecuteAddMapEntitySpell(targets, currentTier, requestsToProcess);
                    break;
                case SpellEffectType.AddBacteria:
                    ExecuteCastBacteriaSpell(targets, currentTier, requestsToProcess);
                    break;
                case SpellEffectType.Teleport:
                    ExecuteCastTeleportSpell(targets, requestsToProcess, currentTier);
                    break;
                default:
                    throw new InvalidOperationException($"Cannot cast a spell with effect type {currentTier.EffectType}. Programming is needed!");
            }
        }

        private void ExecuteAddMapEntitySpell(List<SpellTargetDefinition> targets, SpellTier currentTier, List<ICommandRequest> requestsToProcess)
        {
            targets.ForEach(target =>
            {
                // Adds one creation request per target, owned by the current team and scaled to
                // the current commander's level.
                requestsToProcess.Add(new CreateBattleMapEntityCommand.Request((ushort)currentTier.MapEntityToSummon,
                    target.Position,
                    _battleFacade.Commanders.Current.Level,
                    _battleFacade.Teams.Current.Id));
            });
        }

        private void ExecuteCastTeleportSpell(List<SpellTargetDefinition> targets,
            List<ICommandRequest> requestsToProcess, SpellTier spellTier)
        {
            // Teleport expects at least two targets: the first is the troop that moves and the
            // second is the chosen destination.
            int id = targets[0].Id;
            var destination = UnityEngine.Vector2Int.zero;

            if (spellTier.TeleportDestination == SpellTeleportDestination.RandomNeighbour)
            {
                // With RandomNeighbour, the destination is one of the neighbour positions computed
                // from the troop and chosen positions. It is picked uniformly because Random.Range
                // with ints excludes the upper bound, so for 4 positions the index is 0 to 3. The
                // chosen tile then replaces the second target, so the response reports where the
                // troop actually goes.
                var positions = GetRandomNeighbourPositions(targets[0].Position, targets[1].Position);
                
                destination = positions[UnityEngine.Random.Range(0,positions.Count)].ToVector2Int();

                targets[1] = ConvertPositionToTarget(destination);
            }
            else
            {
                destination = targets[1].Position;
            }
            

            requestsToProcess.Add(new TeleportBattleTroopCommand.Request(id, destination));
        }



        private void ExecuteCastBacteriaSpell(List<SpellTargetDefinition> targets, SpellTier currentTier, List<ICommandRequest> requestsToProcess)
        {
            var bacteriaList = new List<AddBacteriaCommandEntry>();

            // Each non-tile target gets one entry per bacteria in the tier. For example, 2 troops
            // and a tier with 3 bacterias give 6 entries, all sent in one request.
            for (int i = 0; i < targets.Count; i++)
            {
                SpellTargetDefinition target = targets[i];

                if (target.TargetType == SpellTargetDefinition.Type.Tile)
                {
                    continue; //cannot target a tile with a bacteria.
                }

                for (int j = 0; j < currentTier.Bacterias.Count; j++)
                {
                    SpellBacteria bacteria = currentTier.Bacterias[j];
                    // Caster level and spell damage percent are taken from the current commander
                    // at the moment each entry is built.
                    bacteriaList.Add
                    (
                        new AddBacteriaCommandEntry
                        {
                            StateId = target.Id,
                            StateTypeName = GetTargetType(target).AssemblyQualifiedName, // for some damn reason you have to mention the full type name for this cast to work.
                            BacteriaType = bacteria.BacteriaType,
                            Duration = bacteria.Duration.ToBacteriaDuration(),
                            CasterInformation = new BacteriaCasterInformation
                            {
                                ScalingLevel = _battleFacade.Commanders.Current.Level,
                                SpellDamagePowerPercent = _battleFacade.Commanders.Current.Stats.SpellDamagePowerPercent.GetValue()
                            },
                            TargetType = currentTier.Target
                        }
                    );
                }
            }

            // The request is added even when every target was a tile, in which case it carries an
            // empty array.
            requestsToProcess.Add(new AddBattleBacteriaCommand.Request(bacteriaList.ToArray()));
        }


        /// <summary>
        /// Looks up the target's state object by id and returns its runtime type, whose name is
        /// stored on each bacteria entry; the tile case reads from the map entities.
        /// </summary>
        private Type GetTargetType(SpellTargetDefinition definition)
        {
            switch (definition.TargetType)
            {
                case SpellTargetDefinition.Type.Troop: return _battleFacade.Troops.Get(definition.Id).GetType();
                case SpellTargetDefinition.Type.MapEntity: return _battleFacade.MapEntities.Get(definition.Id).GetType();
                case SpellTargetDefinition.Type.Commander: return _battleFacade.Commanders.Get(definition.Id).GetType();
                case SpellTargetDefinition.Type.Tile: return _battleFacade.MapEntities.Get(definition.Id).GetType();
                default: throw new InvalidOperationException("Can't get type for :" + definition.TargetType);
            }
        }
    }
}

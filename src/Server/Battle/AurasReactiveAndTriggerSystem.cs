/*
 * Keeps aura status effects on the server in step with where troops stand in battle. Responses to
 * executed commands drive all of it. New aura bacterias on living troops and map entities are
 * registered. Troops that have left an aura's range lose its effect bacteria, and troops within
 * range receive one through AddBattleBacteria requests. Each aura id is recorded with its owner
 * and with the set of troops it currently affects, and the add and remove helpers keep those maps
 * in step. Removals are recorded for the turn so a troop can be affected again before the removed
 * bacteria leaves its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Bacterias.Utilities;
using SongsOfConquest.Server.ServerSystem;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Battle {
    public class AurasReactiveAndTriggerSystem : AbstractReactiveSystem, ITriggerSystemEntry, IInitializable, IDisposable {
        private readonly IServerCommandProcessor _commandProcessor;
        private readonly IServerBattleFacade _battleFacade;
        private readonly IBacteriaLookup _bacteriaLookup;
        private readonly ITriggerSystem _triggerSystem;

        /// <summary>
        /// Every registered aura id mapped to its bacteria reference. An id here also has an entry
        /// in _troopsAffectedByAuraBacteria and in exactly one of the two owner maps, because all
        /// of them are filled and emptied together.
        /// </summary>
        private readonly IDictionary<int, BacteriaReference> _auraBacterias;
        /// <summary>
        /// Troops this system has queued an effect bacteria for, per aura id. StopAffectingTroop
        /// removes entries, so any loop that calls it copies the set first.
        /// </summary>
        private readonly IDictionary<int, ISet<IBattleTroopState>> _troopsAffectedByAuraBacteria;
        private readonly IDictionary<int, IBattleTroopState> _aurasOwnedByTroops;
        private readonly IDictionary<int, IMapEntity> _aurasOwnedByMapEntities;
        /// <summary>
        /// Single-shot aura ids whose effect has been queued once. From then on the range check
        /// treats them as affecting no troop.
        /// </summary>
        private readonly HashSet<int> _triggeredSingleShotAuras;

        /// <summary>
        /// Keyed by bacteria type rather than aura id, so all auras of one type share a single
        /// lookup result.
        /// </summary>
        private readonly Dictionary<BacteriaTypes, BacteriaAuraSettings> _auraSettingsCache;
        /// <summary>
        /// Ids of effect bacteria whose removal was requested this turn. StartAffectingTroop
        /// ignores them when checking for an existing child, so a troop that leaves range and comes
        /// back in the same turn gets a fresh effect.
        /// </summary>
        private readonly ISet<int> _bacteriasOnAffectedTroopsSlatedForRemoval;

        public AurasReactiveAndTriggerSystem(IServerCommandProcessor commandProcessor, IServerBattleFacade battleFacade, IBacteriaLookup bacteriaLookup, ITriggerSystem triggerSystem) {
            _commandProcessor = commandProcessor;
            _battleFacade = battleFacade;
            _bacteriaLookup = bacteriaLookup;
            _triggerSystem = triggerSystem;

            _auraBacterias = new Dictionary<int, BacteriaReference>();
            _troopsAffectedByAuraBacteria = new Dictionary<int, ISet<IBattleTroopState>>();
            _aurasOwnedByTroops = new Dictionary<int, IBattleTroopState>();
            _aurasOwnedByMapEntities = new Dictionary<int, IMapEntity>();
            _triggeredSingleShotAuras = new HashSet<int>();

            _auraSettingsCache = new Dictionary<BacteriaTypes, BacteriaAuraSettings>();
            _bacteriasOnAffectedTroopsSlatedForRemoval = new HashSet<int>();
        }

        /// <summary>
        /// Registers with the trigger system so CanTrigger is consulted, and Dispose undoes it.
        /// </summary>
        public void Initialize() {
            _triggerSystem.Add(this);
        }

        public void Dispose() {
            _triggerSystem.Remove(this);
        }

        /// <summary>
        /// Clear runs before the active-battle check, so game over wipes all tracking even if the
        /// battle is already inactive by then.
        /// </summary>
        public override void HandleResponseExecuted(ICommandResponse response) {
            if (response is BattleGameOverCommand.Response) {
                Clear();
            }

            if (!_battleFacade.IsBattleActive) {
                return;
            }

            switch (response) {
                // These responses can introduce a new aura owner. Auras are registered first, then
                // effects that no longer apply are removed before new ones are added, so removals
                // are already slated when StartAffectingTroop checks for existing children.
                case InitiateBattleCommand.Response:
                case CreateBattleTroopCommand.Response:
                case CreateBattleMapEntityCommand.Response:
                case TroopAbilityActivationCompleteCommand.Response:
                    AddNewAuraBacterias();
                    RemoveAuraEffectBacterias();
                    AddAuraEffectBacterias();
                    break;

                // This pattern must stay above the plain damage case, which would otherwise catch
                // every damage response. A troop whose size drops to zero or below loses every
                // aura it owns, and the living troops those auras affected lose their effects.
                case DamageBattleTroopCommand.Response { Damage: { SizeAfter: <= 0 } } damageResponse: {
                    RemoveExpiredTroopAuras(damageResponse.Damage.StateId);
                    break;
                }
                
                case DamageBattleTroopCommand.Response:
                    // If the troop is not dead, they won't be affected any differently by the auras
                    break;

                // Only auras owned by the destroyed entity are dropped.
                case DestroyBattleMapEntityCommand.Response destroyMapEntityResponse: {
                    RemoveExpiredMapEntityAuras(destroyMapEntityResponse.MapEntityId);
                    break;
                }

                // Entries that are not auras, such as the effect bacteria this system adds, are
                // ignored here.
                case RemoveBattleBacteriaCommand.Response removeBacteriaResponse: {
                    foreach (var entry in removeBacteriaResponse.Entries) {
                        if (IsAura(entry.BacteriaReference)) {
                            RemoveExpiredAuraBacterias(entry.BacteriaReference.Id);
                        }
                    }

                    break;
                }

                // Movement only changes positions relative to auras already known, so no discovery
                // pass runs. Effects are then reconciled, with removal before addition.
                case MoveBattleTroopCommand.Response:
                case PushBattleTroopCommand.Response:
                case BurrowUpCommand.Response:
                case TeleportBattleTroopCommand.Response:
                case BullRushCommand.Response:
                    RemoveAuraEffectBacterias();
                    AddAuraEffectBacterias();
                    break;

                // A burrowing troop fails every range check, and a burrowing troop owner affects
                // nobody, so only the removal pass is needed.
                case BurrowDownCommand.Response:
                    RemoveAuraEffectBacterias();
                    break;

                // Resetting here limits the slated-removal exception in StartAffectingTroop to the
                // turn in which the removal was requested.
                case EndBattleTurnCommand.Response:
                    _bacteriasOnAffectedTroopsSlatedForRemoval.Clear();
                    break;
            }
        }

        /// <summary>
        /// Only living troops are scanned, plus all map entities. An id that is already known is
        /// skipped, so a re-scan never adds it twice and each aura lands in exactly one owner map.
        /// </summary>
        private void AddNewAuraBacterias() {
            //? Search for aura bacterias, add them to the lookup (if not there yet)
            foreach (var troop in _battleFacade.Troops.All.Where(t => t.GetIsAlive())) {
                foreach (var bacteria in troop.Bacterias) {
                    if (!_auraBacterias.ContainsKey(bacteria.Id) && IsAura(bacteria)) {
                        _auraBacterias.Add(bacteria.Id, bacteria);
                        _troopsAffectedByAuraBacteria.Add(bacteria.Id, new HashSet<IBattleTroopState>());
                        _aurasOwnedByTroops.Add(bacteria.Id, troop);
                    }
                }
            }

            foreach (var mapEntity in _battleFacade.MapEntities.All) {
                foreach (var bacteria in mapEntity.Bacterias) {
                    if (!_auraBacterias.ContainsKey(bacteria.Id) && IsAura(bacteria)) {
                        _auraBacterias.Add(bacteria.Id, bacteria);
                        _troopsAffectedByAuraBacteria.Add(bacteria.Id, new HashSet<IBattleTroopState>());
                        _aurasOwnedByMapEntities.Add(bacteria.Id, mapEntity);
                    }
                }
            }
        }

        /// <summary>
        /// The ids are materialised with ToArray because RemoveExpiredAuraBacterias removes from
        /// _aurasOwnedByTroops, and changing a dictionary while a query still enumerates it would
        /// throw.
        /// </summary>
        private void RemoveExpiredTroopAuras(int troopId) {
            RemoveExpiredAuraBacterias(_aurasOwnedByTroops
                .Where(kvp => kvp.Value.Id == troopId)
                .Select(kvp => kvp.Key)
                .ToArray());
        }

        private void RemoveExpiredMapEntityAuras(int mapEntityId) {
            RemoveExpiredAuraBacterias(_aurasOwnedByMapEntities
                .Where(kvp => kvp.Value.Id == mapEntityId)
                .Select(kvp => kvp.Key)
                .ToArray());
        }

        /// <summary>
        /// Unknown ids do no harm: TryGetValue skips the troop loop and the Remove calls do
        /// nothing. The affected set is copied because StopAffectingTroop removes from it.
        /// </summary>
        private void RemoveExpiredAuraBacterias(params int[] auraBacteriasToRemove) {
            foreach (var aura in auraBacteriasToRemove) {
                if (_troopsAffectedByAuraBacteria.TryGetValue(aura, out var troops)) {
                    foreach (var t in troops.ToList()) {
                        StopAffectingTroop(t, aura);
                    }
                }

                _auraBacterias.Remove(aura);
                _troopsAffectedByAuraBacteria.Remove(aura);

                _aurasOwnedByTroops.Remove(aura);
                _aurasOwnedByMapEntities.Remove(aura);
            }
        }

        /// <summary>
        /// This relies on every owned aura id having an affected-troop set, so the indexer cannot
        /// miss. Example: a troop 3 hexes from an aura with HexRadius 2 fails IsTroopAffectedByAura
        /// and has its effect removed.
        /// </summary>
        private void RemoveAuraEffectBacterias() {
            foreach (var (bacteriaId, troop) in _aurasOwnedByTroops) {
                var settings = GetCachedAuraSettings(bacteriaId);
                foreach (var t in _troopsAffectedByAuraBacteria[bacteriaId].ToList()) {
                    if (!IsTroopAffectedByAura(t, troop, bacteriaId, settings)) {
                        StopAffectingTroop(t, bacteriaId);
                    }
                }
            }

            foreach (var (bacteriaId, mapEntity) in _aurasOwnedByMapEntities) {
                var settings = GetCachedAuraSettings(bacteriaId);
                foreach (var t in _troopsAffectedByAuraBacteria[bacteriaId].ToList()) {
                    if (!IsTroopAffectedByAura(t, mapEntity, bacteriaId, settings)) {
                        StopAffectingTroop(t, bacteriaId);
                    }
                }
            }
        }

        /// <summary>
        /// Requests are collected first and sent afterwards, so nothing is sent while the owner
        /// maps and troop lists are being walked. Each troop in range goes through
        /// StartAffectingTroop, which skips troops that already carry the effect.
        /// </summary>
        private void AddAuraEffectBacterias() {
            var requests = new List<AddBattleBacteriaCommand.Request>();
            foreach (var (bacteriaId, troop) in _aurasOwnedByTroops) {
                var settings = GetCachedAuraSettings(bacteriaId);
                foreach (var t in _battleFacade.Troops.All) {
                    if (IsTroopAffectedByAura(t, troop, bacteriaId, settings)) {
                        StartAffectingTroop(t, _auraBacterias[bacteriaId], settings, requests);
                    }
                }
            }

            foreach (var (bacteriaId, mapEntity) in _aurasOwnedByMapEntities) {
                var settings = GetCachedAuraSettings(bacteriaId);
                foreach (var t in _battleFacade.Troops.All) {
                    if (IsTroopAffectedByAura(t, mapEntity, bacteriaId, settings)) {
                        StartAffectingTroop(t, _auraBacterias[bacteriaId], settings, requests);
                    }
                }
            }

            // Battle state is checked again before each request, so the remaining requests are not
            // sent if the battle stops being active partway through.
            foreach (var request in requests) {
                if (_battleFacade.IsBattleActive) {
                    _commandProcessor.ProcessServerRequest(request);
                }
            }
        }

        /// <summary>
        /// A bacteria counts as an aura when its lookup information has the Aura custom effect.
        /// </summary>
        private bool IsAura(BacteriaReference bacRef) {
            return _bacteriaLookup.GetInformation(bacRef.BacteriaType, null).CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.Aura;
        }

        /// <summary>
        /// For a troop owner, the owner never affects itself and affects nobody while burrowing.
        /// Recipients then filters by team: Enemies skips same-team troops and Allies skips other
        /// teams. The shared range check comes after that.
        /// </summary>
        private bool IsTroopAffectedByAura(IBattleTroopState troop, IBattleTroopState ownerTroop, int auraBacteriaId, BacteriaAuraSettings auraSettings) {
            if (troop == ownerTroop) return false;
            if (ownerTroop.IsBurrowing) return false;
            if (auraSettings.Recipients == AuraRecipients.Enemies && troop.TeamId == ownerTroop.TeamId) return false;
            if (auraSettings.Recipients == AuraRecipients.Allies && troop.TeamId != ownerTroop.TeamId) return false;
            if (!IsTroopAffectedByAura(troop, ownerTroop.Position, auraBacteriaId, auraSettings)) return false;
            // If the effect to add is the Bad crippled-formation or inspired bacteria and the
            // troop already has the matching Good one, the aura does not apply.
            switch (auraSettings.BacteriaToAdd.BacteriaType) {
                // No need to apply if we already have a counter-version
                case BacteriaTypes.AuraCrippledFormationBad when troop.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.AuraCrippledFormationGood):
                case BacteriaTypes.AuraInspiredBad when troop.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.AuraInspiredGood):
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Map-entity owners get only the shared checks, with no self, team, owner-burrow or
        /// counter-version filtering.
        /// </summary>
        private bool IsTroopAffectedByAura(IBattleTroopState troop, IMapEntity ownerMapEntity, int auraBacteriaId, BacteriaAuraSettings auraSettings) {
            return IsTroopAffectedByAura(troop, ownerMapEntity.Position, auraBacteriaId, auraSettings);
        }

        /// <summary>
        /// The troop must be alive and not burrowing. The aura must not be a single-shot that has
        /// already fired. The hex distance must be at most HexRadius. Example: with HexRadius 2,
        /// troops at distance 0 to 2 are included and a troop at distance 3 is not.
        /// </summary>
        private bool IsTroopAffectedByAura(IBattleTroopState troop, Vector2Int ownerPosition, int auraBacteriaId, BacteriaAuraSettings auraSettings) {
            return troop.GetIsAlive() && !troop.IsBurrowing &&
                   (!auraSettings.IsSingleShot || !_triggeredSingleShotAuras.Contains(auraBacteriaId)) &&
                   _battleFacade.Level.Distance(troop.Position, ownerPosition) <= auraSettings.HexRadius;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the troop is skipped if it has a non-slated
        /// child of this aura. For a non-stackable aura, it is also skipped if it has any bacteria
        /// of the type being added, slated or not. Otherwise the troop is recorded and a request is
        /// queued with the aura as parent, which later ParentId checks rely on.
        /// </summary>
        private void StartAffectingTroop(IBattleTroopState troop, BacteriaReference auraBacteria, BacteriaAuraSettings auraSettings, ICollection<AddBattleBacteriaCommand.Request> requests) {
            if (troop.Bacterias.Any(br => !_bacteriasOnAffectedTroopsSlatedForRemoval.Contains(br.Id) && br.ParentId == auraBacteria.Id || (!auraSettings.IsStackable && br.BacteriaType == auraSettings.BacteriaToAdd.BacteriaType))) {
                return;
            }
                
            _troopsAffectedByAuraBacteria[auraBacteria.Id].Add(troop);
            requests.Add(new AddBattleBacteriaCommand.Request(
                troop.Id,
                typeof(IBattleTroopState),
                auraSettings.BacteriaToAdd.BacteriaType,
                new BacteriaDuration(auraSettings.BacteriaToAdd.DurationType, auraSettings.BacteriaToAdd.DurationLength),
                auraBacteria.CasterInformation,
                auraBacteria,
                SpellTargetType.Empty
            ));

            // After this the aura affects no troop, so the next reconciliation stops affecting the
            // recorded troops. Children with self-expiring durations stay until they run out.
            if (auraSettings.IsSingleShot) {
                _triggeredSingleShotAuras.Add(auraBacteria.Id);
            }
        }

        /// <summary>
        /// Only children with Permanent or EntireBattle durations are removed; timed ones are left
        /// to run out. Each removal is requested at once and its id slated, so a later
        /// StartAffectingTroop this turn does not treat it as still present.
        /// </summary>
        private void StopAffectingTroop(IBattleTroopState troop, int auraBacteriaId) {
            _troopsAffectedByAuraBacteria[auraBacteriaId].Remove(troop);

            // If the unit is dead, we don't need to do anything else and can let the bacteria naturally expire on death.
            if (troop.GetIsAlive()) {
                // Careful tweaking order of operations here. If you remove bacterias from an entity as you foreach it, 
                // you'll end up with enumeration exceptions.
                foreach (var bacteria in troop.Bacterias.ToList()) {
                    if (bacteria.ParentId == auraBacteriaId && !HasSelfExpirableDuration(bacteria)) {
                        _commandProcessor.ProcessServerRequest(new RemoveBattleBacteriaCommand.Request(troop.Id, typeof(IBattleTroopState), bacteria));
                        _bacteriasOnAffectedTroopsSlatedForRemoval.Add(bacteria.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Every map and set is reset, the settings cache included, so a following battle starts
        /// from nothing.
        /// </summary>
        private void Clear() {
            _auraBacterias.Clear();
            _troopsAffectedByAuraBacteria.Clear();
            _aurasOwnedByTroops.Clear();
            _aurasOwnedByMapEntities.Clear();
            _auraSettingsCache.Clear();
            _bacteriasOnAffectedTroopsSlatedForRemoval.Clear();
            _triggeredSingleShotAuras.Clear();
        }

        private static bool HasSelfExpirableDuration(BacteriaReference bacteria) {
            return bacteria.Duration.Type != BacteriaDurationType.Permanent && bacteria.Duration.Type != BacteriaDurationType.EntireBattle;
        }

        /// <summary>
        /// Throws KeyNotFoundException if the id is not a registered aura.
        /// </summary>
        private BacteriaAuraSettings GetCachedAuraSettings(int bacteriaId) {
            return GetCachedAuraSettings(_auraBacterias[bacteriaId]);
        }

        private BacteriaAuraSettings GetCachedAuraSettings(BacteriaReference bacteriaReference) {
            if (_auraSettingsCache.TryGetValue(bacteriaReference.BacteriaType, out var settingsInCache)) {
                return settingsInCache;
            }
            else {
                var settings = _bacteriaLookup.GetInformation(bacteriaReference.BacteriaType, null).AuraSettings;
                _auraSettingsCache[bacteriaReference.BacteriaType] = settings;
                return settings;
            }
        }

        /// <summary>
        /// Reports a hit when the position lies within HexRadius of any map-entity aura that is not
        /// passable. Troop-owned auras and unitStatId play no part.
        /// </summary>
        public bool CanTrigger(int unitStatId, Vector2Int position) {
            foreach (var (bacteriaId, mapEntity) in _aurasOwnedByMapEntities) {
                var settings = GetCachedAuraSettings(_auraBacterias[bacteriaId]);
                if (!settings.IsPassable && _battleFacade.Level.Distance(mapEntity.Position, position) <= settings.HexRadius) {
                    return true;
                }
            }

            return false;
        }

        public void TryTrigger(int unitStatId, Vector2Int position, Vector2Int delta, IAbstractCommandResponseBuilder commandResponseBuilder) {
        }
    }
}

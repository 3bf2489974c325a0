/*
 * Plans a combined spell play: summon explosive fungi on tiles an enemy troop can be pushed onto,
 * then cast Repel on that troop. The consideration reads the push distance and the fungi damage
 * from spell and bacteria data. It checks that the commander's essence covers both spells and
 * picks a target, storing the target and its tiles. Execute then uses that stored state.
 * Reinitialize binds the commander and clears the previous target, so it must run before each
 * evaluation.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Fennelia.Utilities;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    [UsedImplicitly]
    public class RepelIntoExplosiveFungiSpellScenarioOption : PoolableBattleOption, IReinitializable<ICommanderState>
    {
        private const int TroopValueThreshold = 3000;
        private const int AmountOfMines = 3;

        private readonly ICommonBattleFacade _battleFacade;
        private readonly ISpellsLookup _spellsLookup;

        private ICommanderState _commander;

        private IBattleTroopState _target;
        private List<Vector2Int> _targetPoints;

        public RepelIntoExplosiveFungiSpellScenarioOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup)
        {
            _battleFacade = battleFacade;
            _spellsLookup = spellsLookup;
        }

        public override int InitialPoolCount => 1;

        public void Reinitialize(ICommanderState castingCommander)
        {
            _commander = castingCommander;
            _target = null;
            _targetPoints = null;
        }

        protected override void InitConsiderations()
        {
            Consider("Do, or do not",
                input => {
                    var repel = _spellsLookup.GetSpellDefinition(SpellTypes.Repel);
                    var repelTier = repel.GetHighestAvailableTier(_commander);
                    // The push distance is the custom effect value of the first bacteria on the
                    // highest Repel tier available to the commander.
                    int maxTilesToPush = input.BacteriaLookup.GetInformation(repelTier.Bacterias[0].BacteriaType).CustomEffectData.CustomEffectValue;

                    var explosiveFungi = _spellsLookup.GetSpellDefinition(SpellTypes.ExplosiveFungi);
                    var explosiveFungiTier = explosiveFungi.GetHighestAvailableTier(_commander);
                    var explosiveFungiBlueprint = _battleFacade.MapEntities.GetBlueprint(explosiveFungiTier.MapEntityToSummon);
                    var attackingBacteria = input.BacteriaLookup.GetInformation(explosiveFungiBlueprint.BacteriaDefinitions[0].BacteriaType);
                    // The damage is found two levels deep. The blueprint's first bacteria adds an
                    // aura bacteria, and that aura bacteria's custom effect value is the damage of
                    // one fungus.
                    int spellDamage = input.BacteriaLookup.GetInformation(attackingBacteria.AuraSettings.BacteriaToAdd.BacteriaType).CustomEffectData
                        .CustomEffectValue;
                    // Multiplied by the tier's target count, which counts every fungus as hitting.
                    // Example: 40 damage per fungus and 3 targets give 120.
                    spellDamage *= explosiveFungiTier.AmountOfTargets;

                    // A scratch copy of the five essence amounts lets the Repel cost be deducted
                    // before the fungi cost is checked, without changing the commander's own
                    // wallet.
                    var essenceWallet = new EssenceWallet(false);
                    essenceWallet.Add(EssenceType.Order, _commander.EssenceWallet.Amount(EssenceType.Order));
                    essenceWallet.Add(EssenceType.Creation, _commander.EssenceWallet.Amount(EssenceType.Creation));
                    essenceWallet.Add(EssenceType.Chaos, _commander.EssenceWallet.Amount(EssenceType.Chaos));
                    essenceWallet.Add(EssenceType.Arcana, _commander.EssenceWallet.Amount(EssenceType.Arcana));
                    essenceWallet.Add(EssenceType.Destruction, _commander.EssenceWallet.Amount(EssenceType.Destruction));

                    // Both spells must be affordable together. The Repel cost is checked and
                    // subtracted, then the fungi cost is checked against what remains.
                    if (!repel.Cost.All(sce => essenceWallet.Amount(sce.Type) >= sce.Amount)) return UtilityCalculation.ThrowAway;
                    repel.Cost.ForEach(sce => {
                        essenceWallet.Reduce(sce.Type, sce.Amount);
                    });
                    if (!explosiveFungi.Cost.All(sce => essenceWallet.Amount(sce.Type) >= sce.Amount)) return UtilityCalculation.ThrowAway;

                    FindBestTarget(input, maxTilesToPush, spellDamage);
                    // _target is still null when no enemy passed every filter in FindBestTarget.
                    if (_target == null) return UtilityCalculation.ThrowAway;

                    return AiSpellsProvider.FlairSpellScenarioCalculation;
                });
        }

        /// <summary>
        /// Picks the most valuable enemy that meets all of these conditions: value of at least
        /// 3000, killed by the combined fungi damage, and at least three tiles it can be pushed
        /// onto. Only values below the current best are skipped, so when two troops tie on value
        /// the later one replaces the earlier.
        /// </summary>
        private void FindBestTarget(BattleDecisionInput decisionInput, int maxTilesToPush, int spellDamage)
        {
            int currentBestValue = int.MinValue;
            foreach (var enemyTroop in _battleFacade.Troops.GetAllEnemiesOf(_commander.TeamId).ToList())
            {
                int troopValue = decisionInput.GetTroopValue(enemyTroop);
                if (troopValue < TroopValueThreshold || troopValue < currentBestValue) continue;

                bool willKill = decisionInput.WillKill(enemyTroop, spellDamage);
                if (!willKill) continue;

                var pointsEnemyCanBePushedTo = decisionInput.CalcTilesToPush(enemyTroop, maxTilesToPush);
                if (pointsEnemyCanBePushedTo.Count < AmountOfMines) continue;

                currentBestValue = troopValue;
                _target = enemyTroop;
                // Only the first three push tiles become fungi positions, matching AmountOfMines.
                _targetPoints = pointsEnemyCanBePushedTo.Take(AmountOfMines).ToList();
            }
        }

        public override Async Execute()
        {
            // The fungi are cast before Repel, so they are already on the push tiles when the
            // troop is moved.
            if (_target != null && _targetPoints.Count == AmountOfMines)
            {
                _battleFacade.Commands.CastSpell(_commander.TeamId, SpellTypes.ExplosiveFungi, _targetPoints);
                _battleFacade.Commands.CastSpell(_commander.TeamId, SpellTypes.Repel, new List<Vector2Int>{_target.Position});
            }

            return Async.MakePrecompleted();
        }

        public override string Name => "Flair: We can kill a troop by repelling it through explosive fungi.";

        public override int Sorting => 100;

        public override int TeamId => _commander.TeamId;

        /// <summary>
        /// Null until a target has been chosen.
        /// </summary>
        public override Vector2Int? Position => _target?.Position;
    }
}

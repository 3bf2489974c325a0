/*
 * Shows and hides the on-hover attack previews in battle, drawing each preview from a pool that is
 * built in Start. Show first rejects a melee-only attacker whose target lies outside melee reach.
 * It then gathers the hovered target and any splash targets, which GetExtraAttackTroops finds from
 * the place the attacker would strike from, as given by GetAttackPosition. Each preview gets the
 * troop's screen-space direction from the hovered target. The other Show methods each take one
 * preview, and Hide returns every taken preview to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Utilities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.View
{
    public class BattleAttackPreviewHandler : MonoBehaviour, IBattleAttackPreviewHandler
    {
        [SerializeField] private BattleAttackPreview _battleAttackPreviewPrefab;

        [Inject] private IBattleViewManager _viewManager;
        [Inject] private ICameraLookup _cameraLookup;
        [Inject] private DiContainer _container;
        [Inject] private IClientBattleFacade _battleFacade;

        /// <summary>
        /// Only built in Start, so every method that takes a preview needs Start to have run first.
        /// </summary>
        private SimplePool<BattleAttackPreview> _attackPreviewPool;

        private void Start()
        {
            // The factory creates each preview through the Zenject container so its injected
            // fields are filled, parents it under this handler and resets its scale to one;
            // Activate and Deactivate are handed to the pool as its callbacks.
            _attackPreviewPool = new SimplePool<BattleAttackPreview>(
                () =>
                {
                    GameObject go = _container.InstantiatePrefab(_battleAttackPreviewPrefab);
                    go.transform.SetParent(transform);
                    go.transform.localScale = Vector3.one;

                    return go.GetComponent<BattleAttackPreview>();
                },
                0,
                true,
                Activate,
                Deactivate);
        }

        private void Activate(BattleAttackPreview preview)
        {
            preview.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hiding is the pool's deactivation step, so a recycled preview carries no visible state
        /// into its next use.
        /// </summary>
        private void Deactivate(BattleAttackPreview preview)
        {
            preview.Hide();
        }


        public void Show(IBattleTroopState targetTroop)
        {
            // A melee-only troop, meaning melee and not ranged, gets no preview at all for an
            // enemy outside its melee reach.
            IBattleTroopState currentTroop = _battleFacade.Troops.Current;
            
            if (currentTroop.GetIsMelee() && !currentTroop.GetIsRanged() && !_battleFacade.Level.AllEnemiesWithinMeleeReach(currentTroop, false).Contains(targetTroop))
            {
                return;
            }

            // Splash targets come first and the hovered target is appended last, so the list is
            // never empty.
            List<IBattleTroopState> targetTroops = GetExtraAttackTroops(_battleFacade.Troops.Current, targetTroop);
            
            targetTroops.Add(targetTroop);
            
            // Melee numbers are shown for a melee-only troop, or for a ranged troop whose target
            // is within ranged attack range.
            bool showMeleePreview = (currentTroop.GetIsMelee() && !currentTroop.GetIsRanged()) ||
                                    (currentTroop.GetIsRanged() && _battleFacade.Troops.GetIsWithinAttackRange(currentTroop, targetTroop.Position, DamageType.Ranged));
            
            bool showDeadlyShotPreview = currentTroop.GetIsRanged() && _battleFacade.Troops.GetIsWithinDeadlyRange(currentTroop, targetTroop.Position, DamageType.Ranged);

            // Offsets are measured from the hovered target, so the target's own direction comes
            // out as a zero vector.
            Vector3 targetTroopPosition = _viewManager.GetTroopView(targetTroop.Id).WorldTransform.Position;
            Vector3 targetScreenPosition = _cameraLookup.GetBrainCamera().WorldToScreenPoint(targetTroopPosition);

            foreach (IBattleTroopState troop in targetTroops)
            {
                Vector3 troopPosition = _viewManager.GetTroopView(troop.Id).WorldTransform.Position;
                // Each troop's screen position minus the target's screen position gives its
                // offset; for example a splash troop 40 pixels right and 30 up of the target gives
                // (40, 30), normalized to (0.8, 0.6).
                Vector3 targetPosition = _cameraLookup.GetBrainCamera().WorldToScreenPoint(troopPosition) - targetScreenPosition;
                
                BattleAttackPreview preview = _attackPreviewPool.Take();

                preview.Show(troop, targetPosition.normalized, showMeleePreview, showDeadlyShotPreview);
            }
        }

        /// <summary>
        /// Shows one preview with zero direction, melee numbers on, the deadly-shot flag off, and
        /// the given multiplier passed through.
        /// </summary>
        public void ShowSimple(IBattleTroopState targetTroop, float damageMultiplier = 1f)
        {
            BattleAttackPreview preview = _attackPreviewPool.Take();
            
            preview.Show(targetTroop, Vector3.zero, true, false, damageMultiplier, true);
        }

        /// <summary>
        /// Returns only the splash targets, without the hovered troop; at most one of the melee
        /// branches and the ranged branch can add troops, since the melee branches need a troop
        /// that is not ranged.
        /// </summary>
        public List<IBattleTroopState> GetExtraAttackTroops(IBattleTroopState currentTroop, IBattleTroopState targetTroop)
        {
            List<IBattleTroopState> targetTroops = new List<IBattleTroopState>();
            
            // Being next to any enemy blocks the ranged attack position here, and blocks the
            // ranged branch below.
            bool hasEnemiesWithinMeleeAttackRange = _battleFacade.Level.AllEnemiesWithinMeleeAttackRange(currentTroop, false).Any();
            
            Vector2Int ptosition = GetAttackPosition(currentTroop, targetTroop, hasEnemiesWithinMeleeAttackRange);
            
            // A zero result from GetAttackPosition is read as no attack position, so no splash
            // targets are returned.
            if (ptosition == Vector2Int.zero)
            {
                return targetTroops;
            }

            if (currentTroop.GetIsMelee() && !currentTroop.GetIsRanged())
            {
                // Spinus is checked before Ignis, so a troop with both only gets the sweep splash.
                if (currentTroop.Bacterias.Any(reference => reference.BacteriaType == BacteriaTypes.Spinus))
                {
                    foreach (Vector2Int splashPosition in BattleAttackUtilities.GetSweepSplashPositions(ptosition, targetTroop.Position))
                    {
                        IBattleTroopState splashTarget = _battleFacade.Troops.GetAtPoint(currentTroop.TeamId, splashPosition);

                        // A sweep splash cell counts only when it holds an enemy and elevation
                        // allows a melee hit from the attack position into that cell.
                        if (splashTarget != null && splashTarget.TeamId != currentTroop.TeamId && BattleCalculator.ElevationAllowsMeleeAttacks(ptosition, splashPosition, _battleFacade.Level))
                        {
                            targetTroops.Add(splashTarget);
                        }
                    }
                }
                else if (currentTroop.Bacterias.Any(reference => reference.BacteriaType == BacteriaTypes.Ignis) && _battleFacade.Level.Distance(ptosition, targetTroop.Position) <= 2)
                {
                    // Reached only when the attack position is within two cells of the target; the
                    // flame cells are worked out from the attack position, the target and the
                    // level.
                    foreach (Vector2Int splashPosition in BattleAttackUtilities.GetFlameSplashPositions(ptosition, targetTroop.Position, _battleFacade.Level))
                    {
                        IBattleTroopState splashTarget = _battleFacade.Troops.GetAtPoint(currentTroop.TeamId, splashPosition);

                        if (splashTarget != null && splashTarget.GetCanBeAttacked())
                        {
                            targetTroops.Add(splashTarget);
                        }
                    }
                }
            }

            // Ranged splash is previewed only when the troop is not next to any enemy and the
            // target is within ranged attack range.
            if (currentTroop.GetIsRanged() && !hasEnemiesWithinMeleeAttackRange && _battleFacade.Troops.GetIsWithinAttackRange(currentTroop, targetTroop.Position, DamageType.Ranged))
            {
                if (currentTroop.Bacterias.Any(reference => reference.BacteriaType == BacteriaTypes.XBallista))
                {
                    foreach (Vector2Int splashPosition in BattleAttackUtilities.GetBarrageSplashPositions(targetTroop.Position))
                    {
                        IBattleTroopState splashTarget = _battleFacade.Troops.GetAtPoint(currentTroop.TeamId, splashPosition);

                        if (splashTarget != null && splashTarget.GetCanBeAttacked())
                        {
                            targetTroops.Add(splashTarget);
                        }
                    }
                }
            }
            
            return targetTroops;
        }

        /// <summary>
        /// Starts at zero, meaning none, takes the troop's own cell when it can fire, then lets
        /// melee reach override that with the melee attack cell.
        /// </summary>
        private Vector2Int GetAttackPosition(IBattleTroopState currentTroop, IBattleTroopState targetTroop, bool hasEnemiesWithinMeleeAttackRange)
        {
            Vector2Int position = Vector2Int.zero;

            if (currentTroop.GetCanAttackRanged() && !hasEnemiesWithinMeleeAttackRange)
            {
                position = currentTroop.Position;
            }

            if (_battleFacade.Level.AllEnemiesWithinMeleeReach(currentTroop, false).Contains(targetTroop))
            {
                var path = _battleFacade.Level.GetPathToFirstMeleeAttackPosition(currentTroop, targetTroop.Position).ToArray();

                if (path.Length > 0)
                {
                    // The last point of the path to the first melee attack position is the cell
                    // the troop would strike from.
                    position = path.Last().point.ToVector2Int();
                }
                else
                {
                    // An empty path is read as the troop attacking from where it stands.
                    position = currentTroop.Position;
                }
            }
            return position;
        }

        public void Hide()
        {
            // Each active preview is hidden before RecycleAll returns them all to the pool.
            foreach (BattleAttackPreview preview in _attackPreviewPool.GetActive())
            {
                preview.Hide();
            }

            _attackPreviewPool.RecycleAll();
        }

        public void ShowReloading(IBattleTroopState targetTroop)
        {
            // The reloading, adjacency and invulnerable notices each take one preview that stays
            // shown until Hide.
            var preview = _attackPreviewPool.Take();
            
            preview.ShowReloading(targetTroop);
        }

        public void ShowCannotUseRangedWhenNextToEnemy(IBattleTroopState troopAtPosition)
        {
            var preview = _attackPreviewPool.Take();
            
            preview.ShowCannotUseRangedWhenNextToEnemy(troopAtPosition);
        }

        public void ShowInvulnerable(IBattleTroopState troopAtPosition)
        {
            var preview = _attackPreviewPool.Take();
            
            preview.ShowInvulnerable(troopAtPosition);
        }
    }
}

/*
 * A rally point's recruitment pool that holds no troops of its own and forwards every query and
 * change to the recruitment pools of towns owned by the rally point's team. When a town has been
 * picked with SetTownSelection, every call goes to that town alone. With no selection, reads
 * combine all owned town pools, and removals take from the parent town first and then from the
 * other pools with the largest counts. Initialize must run before removals so that the parent town
 * pool is known.
 */
using Fennelia.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonRallyPointRecruitmentPoolComponent
    : CommonBaseRecruitmentPoolComponent<RallyPointRecruitmentPoolComponentOverridableData, BaseRecruitmentPoolComponentStaticData, IRallyPointRecruitmentPoolComponent>,
    IRallyPointRecruitmentPoolComponent
    {
        /// <summary>
        /// Null means no town is selected, and every member then works across all owned town pools.
        /// </summary>
        private ITownRecruitmentPoolComponent _currentlySelectedTown;
        /// <summary>
        /// Set in Initialize from the parent map entity's town pool. It stays null when there is no
        /// parent, and removal then starts directly with the owned pools.
        /// </summary>
        private ITownRecruitmentPoolComponent _parentTownRecruitmentPoolComponent;

        public override void Initialize()
        {
            base.Initialize();

            var parentEntity = AdventureFacade.MapEntities.GetParentEntity(Entity);
            if (parentEntity != null)
            {
                _parentTownRecruitmentPoolComponent = parentEntity.GetComponent<ITownRecruitmentPoolComponent>();
            }
        }
        /// <summary>
        /// The event fires only when the selection actually changes, so selecting the same town
        /// twice raises it once.
        /// </summary>
        public void SetTownSelection(ITownRecruitmentPoolComponent town)
        {
            if (_currentlySelectedTown != town)
            {
                _currentlySelectedTown = town;

                OnSelectedTownUpdated.SafeInvoke(_currentlySelectedTown);
            }
        }

        /// <summary>
        /// Unlike SetTownSelection, this does not raise OnSelectedTownUpdated.
        /// </summary>
        public void ClearTownSelection()
        {
            _currentlySelectedTown = null;
        }

        public Action<ITownRecruitmentPoolComponent> OnSelectedTownUpdated { get; set; }
        public TroopReference[] AllEntries
        {
            get
            {
                if (_currentlySelectedTown == null)
                {
                    // Entries that compare equal as dictionary keys are merged and their sizes are
                    // summed, so two towns each holding 5 of the same key give one entry of 10.
                    Dictionary<TroopReference, int> sizes = new Dictionary<TroopReference, int>();
                    AllTownPools().SelectMany(trpc => trpc.AllEntries).ForEach(tr => sizes[tr] = tr.Size + sizes.GetValueOrDefault(tr));
                    return sizes.Keys.Select(tr => new TroopReference(tr, sizes[tr])).ToArray();
                }
                else
                {
                    return _currentlySelectedTown.AllEntries;
                }
            }
        }

        public int GetAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
        {
            if (_currentlySelectedTown == null)
            {
                // Sums the available counts of all owned towns, which gives 0 when the team owns
                // no town.
                return AllTownPools().Select(trpc => trpc.GetAvailableTroops(factionIndex, unitIndex, upgradeType)).Sum();
            }
            else
            {
                return _currentlySelectedTown.GetAvailableTroops(factionIndex, unitIndex, upgradeType);
            }
        }

        public TroopUpgradeType GetTroopUpgradeType(int factionIndex, int unitIndex)
        {
            if (_currentlySelectedTown == null)
            {
                // The highest upgrade level reported by any town wins. With no towns the array is
                // empty and the result is Vanilla.
                var foundUpgradeTypes = AllTownPools().Select(trpc => trpc.GetTroopUpgradeType(factionIndex, unitIndex)).Distinct().ToArray();

                if (foundUpgradeTypes.Contains(TroopUpgradeType.SuperUpgraded))
                {
                    return TroopUpgradeType.SuperUpgraded;
                }
                else if (foundUpgradeTypes.Contains(TroopUpgradeType.Upgraded))
                {
                    return TroopUpgradeType.Upgraded;
                }

                return TroopUpgradeType.Vanilla;
            }
            else
            {
                return _currentlySelectedTown.GetTroopUpgradeType(factionIndex, unitIndex);
            }
        }

        public bool GetIsProducing(TroopReference reference)
        {
            if(_currentlySelectedTown == null)
            {
                // Returns false when the team owns no town pool.
                return AllTownPools().Any(trpc => trpc.GetIsProducing(reference));
            }
            else
            {
                return _currentlySelectedTown.GetIsProducing(reference);
            }
        }

        public void AddAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount)
        {
            if (_currentlySelectedTown == null)
            {
                // Adding needs one concrete pool to hold the troops, so this mode is rejected.
                throw new Exception("Not applicable when no selected town/settlement");
            }
            _currentlySelectedTown.AddAvailableTroops(factionIndex, unitIndex, upgradeType, amount);
        }

        public void RemoveAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amount)
        {
            if (_currentlySelectedTown == null)
            {
                RemoveTroopsFromAllTowns(factionIndex, unitIndex, upgradeType, amount);
            }
            else
            {
                _currentlySelectedTown.RemoveAvailableTroops(factionIndex, unitIndex, upgradeType, amount);
            }
        }

        /// <summary>
        /// Takes as much as it can from the parent town first. It then lists owned pools that still
        /// have more than zero of the troop. If there is only one, it removes everything left from
        /// that pool. Otherwise it repeatedly takes from the pool with the largest count.
        /// </summary>
        private void RemoveTroopsFromAllTowns(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, int amountLeftToTake)
        {
            if (_parentTownRecruitmentPoolComponent != null)
            {
                var amount = _parentTownRecruitmentPoolComponent.GetAvailableTroops(factionIndex, unitIndex, upgradeType);
                if (amount > 0)
                {
                    var takeAmount = Math.Min(amountLeftToTake, amount);
                    _parentTownRecruitmentPoolComponent.RemoveAvailableTroops(factionIndex, unitIndex, upgradeType, takeAmount);
                    amountLeftToTake -= takeAmount;
                    if (amountLeftToTake <= 0)
                    {
                        return;
                    }
                }
            }

            // Each pool's count is read once here and then kept in the tuple. The tuple is updated
            // locally and is not read again from the pool.
            var poolList = AllTownPools()
                .Select(trpc => (trpc, trpc.GetAvailableTroops(factionIndex, unitIndex, upgradeType)))
                .Where(t => t.Item2 > 0)
                .ToList();

            if (poolList.Count == 1)
            {
                poolList[0].trpc.RemoveAvailableTroops(factionIndex, unitIndex, upgradeType, amountLeftToTake);
                return;
            }

            // Each pass removes from the top pool either the first gap between neighbouring sorted
            // counts, capped by what is still needed, or 1 when all counts are equal. For example,
            // counts 7,4,4 with 5 needed: the first gap is 3, so 3 is taken from the 7, giving
            // 4,4,4 with 2 still needed.
            while (amountLeftToTake > 0)
            {
                // The sort is ascending by count with ties broken by entity id, and Reverse turns
                // it into descending order. Tied pools are therefore drawn in the same order on
                // every machine.
                poolList.Sort(SortPoolsOnTroopAmounts);
                poolList.Reverse();

                int elementsToReduce = 1;
                for (int i = 0; i < poolList.Count - 1; i++)
                {
                    if (poolList[i].Item2 > poolList[i + 1].Item2)
                    {
                        elementsToReduce = Math.Min(poolList[i].Item2 - poolList[i + 1].Item2, amountLeftToTake);
                        break;
                    }
                }

                poolList[0].trpc.RemoveAvailableTroops(factionIndex, unitIndex, upgradeType, elementsToReduce);
                // Keeps the cached count in step with the removal so that the next sort ranks this
                // pool correctly.
                poolList[0] = (poolList[0].Item1, poolList[0].Item2 - elementsToReduce);
                amountLeftToTake -= elementsToReduce;
            }
        }

        private int SortPoolsOnTroopAmounts((ITownRecruitmentPoolComponent, int) a, (ITownRecruitmentPoolComponent, int) b)
        {
            var result = a.Item2.CompareTo(b.Item2);
            if (result == 0)
            {
                //This has to be done to be able to get deterministic sorting
                return a.Item1.MapEntity.Id.CompareTo(b.Item1.MapEntity.Id);
            }
            return result;
        }

        /// <summary>
        /// The owning team is looked up on each call rather than stored, so ownership changes are
        /// picked up immediately.
        /// </summary>
        private IEnumerable<ITownRecruitmentPoolComponent> AllTownPools()
        {
            var teamId = AdventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
            return AdventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<ITownRecruitmentPoolComponent>(teamId).Select(t => t.GetComponent<ITownRecruitmentPoolComponent>());
        }

        /// <summary>
        /// A rally point does not change unit costs.
        /// </summary>
        public float UnitCostMultiplier => 1;

        public IMapEntity MapEntity => Entity;

        public bool IsNeutral => false;
    }
}

/*
 * Upgrades an AI team's troops by one tier at a map entity's recruitment pool, as far as the
 * priority budget allows. Reinitialize must set the team, troops and pool before CanExecute or
 * Execute is read, since both use them. Reset clears all three so the pooled action holds no old
 * state. CanExecute is true when at least one troop's next-tier cost passes the budget check.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

public class AiUpgradeTroopsAction : AbstractPoolableAdventureAction,
    IReinitializable<ITeamState, IMapEntity, IEnumerable<ITroopState>>
{
    [Inject] ICommonAdventureFacade _adventureFacade;
    [Inject] PriorityBudget _budget;

    IEnumerable<ITroopState> _troopsToUpgrade;
    IRecruitmentPoolComponent _recruitmentPool;
    ITeamState _team;

    /// <summary>
    /// The fixed 100 is passed the same way here and in Execute, so both use the same budget test.
    /// </summary>
    public override bool CanExecute => _troopsToUpgrade.Any(t => _budget.CanSpend(_team, GetUpgradeCost(t), 100));

    public void Reinitialize(ITeamState team, IMapEntity mapEntity, IEnumerable<ITroopState> troops)
    {
        _team = team;
        _troopsToUpgrade = troops;
        _recruitmentPool = mapEntity.GetComponent<IRecruitmentPoolComponent>();
    }

    public override Async Execute()
    {
        foreach (var troop in _troopsToUpgrade)
        {
            var cost = GetUpgradeCost(troop);
            // Each troop is tested again because CanExecute only shows that one of them is
            // affordable.
            if (_budget.CanSpend(_team, cost, 100))
            {
                // The target tier is the current UpgradeType plus one, and the whole troop Size is
                // upgraded at once.
                _adventureFacade.Commands.UpgradeTroops(troop.Id, troop.Reference.UpgradeType + 1, _recruitmentPool, troop.Reference.Size);
            }
        }

        return Async.MakePrecompleted();
    }

    Cost GetUpgradeCost(ITroopState troop)
    {
        return _adventureFacade.Troops.GetTotalUpgradeCost(troop.Reference.UpgradeType + 1, troop, _recruitmentPool, _team);
    }

    public override void Reset()
    {
        _troopsToUpgrade = null;
        _recruitmentPool = null;
        _team = null;
    }
}

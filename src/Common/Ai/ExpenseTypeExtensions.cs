/*
 * Maps each expense type to the AI budget area it draws from. Army spending goes to Army, research
 * and building purchases or upgrades go to Building, artifacts go to Misc, and the other listed
 * kinds go to All.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using Unity.Collections;
using UnityEngine;
using static SongsOfConquest.Common.Adventure.WithdrawResourceCommand;

namespace SongsOfConquest.Common.Ai
{
    public static class ExpenseTypeExtensions
    {
        public static AiBudget.BudgetArea MapToBudgetArea(this ExpenseType expense)
        {
            // An expense type with no case here throws ArgumentOutOfRangeException, so every
            // ExpenseType value that reaches this method must be listed.
            return expense switch
            {
                ExpenseType.Army => AiBudget.BudgetArea.Army,
                ExpenseType.Research or ExpenseType.BuyBuilding or ExpenseType.UpgradeBuilding => AiBudget.BudgetArea.Building,
                ExpenseType.Artifact => AiBudget.BudgetArea.Misc,
                ExpenseType.Trading or ExpenseType.Penalty or ExpenseType.Commander or ExpenseType.InteractionReward or ExpenseType.Coop => AiBudget.BudgetArea.All,
                ExpenseType.Debug => AiBudget.BudgetArea.All,
                _ => throw new ArgumentOutOfRangeException(nameof(expense), expense, "No AI budget area assigned to the given expense"),
            };
        }
    }
}

/*
 * Settles a battle without playing it. Each side gets a loss fraction drawn from the curve for its
 * AI difficulty, and that fraction is turned into unit losses across its troop stacks. The
 * constructor builds one curve per difficulty, mapping normalized threat value to a min/max loss
 * range. The commander overload measures each side's threat against the other and looks up both
 * teams' difficulties. It then hands over to the payload overload, which samples, pushes the two
 * fractions toward a single winner, and calls GenerateTroopLosses for the attacker and then the
 * defender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using Fennelia.Utilities.Extensions;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
    public class InstantBattleResolver : IInstantBattleResolver
    {
        [Serializable]
        public class Settings
        {
            public bool VerboseLogging;
        }
        
        /// <summary>
        /// Field-injected, so it is not yet set while the constructor runs; only Resolve uses it.
        /// </summary>
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        private readonly IThreatLevelUtility _threatLevelUtility;
        private readonly Settings _settings;

        /// <summary>
        /// Working copy of one troop stack while losses are spread: size counts living units, and
        /// currentHealth is the health left in the unit currently taking damage.
        /// </summary>
        private class TroopLossObject
        {
            public int id;
            public int size;
            public int originalSize;
            public int maxHealth;
            public int currentHealth;
            public int teamId;
        }

        /// <summary>
        /// Keyed by every AiDifficulty value, which BuildCurves adds.
        /// </summary>
        private Dictionary<AiDifficulty, MinMaxCurve> _deathPercentCurves = new Dictionary<AiDifficulty, MinMaxCurve>();

        public InstantBattleResolver(IThreatLevelUtility threatLevelUtility, Settings settings)
        {
            _threatLevelUtility = threatLevelUtility;
            _settings = settings;
            BuildCurves();
        }

        /// <summary>
        /// Clearing first keeps a repeated call from failing on duplicate keys in Add.
        /// </summary>
        private void BuildCurves()
        {
            _deathPercentCurves.Clear();
            var aiDifficulties = (AiDifficulty[]) Enum.GetValues(typeof(AiDifficulty));
            var threatLevels = (ThreatLevel[]) Enum.GetValues(typeof(ThreatLevel));
            foreach (var aiDifficulty in aiDifficulties)
            {
                MinMaxCurve curve = new MinMaxCurve();

                // Anchor at threat value 0 with a min of -0.2 and a max of 0. Negative samples are
                // clamped to 0 in Resolve, which gives no losses.
                curve.AddValue(new MinMaxFloat(-0.2f, 0), 0);
                
                _deathPercentCurves.Add(aiDifficulty, curve);
                
                foreach (var threatLevel in threatLevels)
                {
                    // Each threat level adds its death-percent range for this difficulty at its
                    // normalized threat value.
                    var threatValueRemap = _threatLevelUtility.GetNormalizedThreatValue(threatLevel);
                    curve.AddValue(threatLevel.GetThreatLevelDeathPercent(aiDifficulty), threatValueRemap);
                }
            }
        }

        public InstantBattleResult Resolve(ICommanderState attackingCommander, IEnumerable<ITroopState> attackingTroops,
            ICommanderState defendingCommander, IEnumerable<ITroopState> defendingTroops)
        {
            var attackerPerceivedThreatLevelPayload = _threatLevelUtility.GetThreatLevel(
                defendingCommander, defendingTroops, 
                attackingCommander, attackingTroops, null, null);

            var defenderPerceivedThreatLevelPayload = _threatLevelUtility.GetThreatLevel(
                attackingCommander, attackingTroops, 
                defendingCommander, defendingTroops, null, null);
            
            var msg = string.Format("<color=red>About to resolve battle</color>\nAttacker Id: {0})" +
                                    "\nDefender Id: {1}.", 
                attackingCommander.Id, defendingCommander.Id);

            if (_settings.VerboseLogging)
            {
                Debug.Log(msg);
            }
            
            AiDebugLogger.Log(msg);
            
            // The team lookups supply each side's AiDifficulty, which selects its loss curve.
            var attackerTeam = _adventureFacade.Teams.Get(attackingCommander.TeamId);
            
            var defenderTeam = _adventureFacade.Teams.Get(defendingCommander.TeamId);
            
            return Resolve(attackerPerceivedThreatLevelPayload, attackingTroops, attackerTeam.AiDifficulty,
                defenderPerceivedThreatLevelPayload, defendingTroops, defenderTeam.AiDifficulty);
        }

        public InstantBattleResult Resolve(ThreatLevelPayload attackerPerceivedThreatLevel, 
            IEnumerable<ITroopState> attackingTroops, AiDifficulty attackerDifficulty, 
            ThreatLevelPayload defenderPerceivedThreatLevel,
            IEnumerable<ITroopState> defendingTroops, AiDifficulty defenderDifficulty)
        {
            var attackingTroopsL = attackingTroops.ToArray();
            var defendingTroopsL = defendingTroops.ToArray();

            // Each side's range comes from its own difficulty's curve but is evaluated at the
            // other payload's threatValue. The debug text below labels
            // defenderPerceivedThreatLevel as the attacker's view of the defender.
            var attackerPerceivedLosses = _deathPercentCurves[attackerDifficulty].Evaluate(defenderPerceivedThreatLevel.threatValue);
            var defenderPerceivedLosses = _deathPercentCurves[defenderDifficulty].Evaluate(attackerPerceivedThreatLevel.threatValue);

            // One random sample per side, clamped to 0..1, where 1 later sets every stack of that
            // side to size 0.
            var attackerPerceivedLossScalar = math.clamp(attackerPerceivedLosses.GetRandomValue(), 0f, 1f);
            var defenderPerceivedLossScalar = math.clamp(defenderPerceivedLosses.GetRandomValue(), 0f, 1f);

            // Both sides at full loss would leave no survivor, so a coin flip drops one side to
            // 0.99. Both sides at zero would leave no loser, so a coin flip raises one side to 1.
            if (attackerPerceivedLossScalar >= 1 && defenderPerceivedLossScalar >= 1)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    attackerPerceivedLossScalar = 0.99f;
                }
                else
                {
                    defenderPerceivedLossScalar = 0.99f;
                }
            }
            else if (attackerPerceivedLossScalar <= 0 && defenderPerceivedLossScalar <= 0)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    attackerPerceivedLossScalar = 1f;
                }
                else
                {
                    defenderPerceivedLossScalar = 1f;
                }
            }

            _threatLevelUtility.ProbabilityToWin(attackerPerceivedThreatLevel.threatLevel,
                defenderDifficulty, defenderPerceivedThreatLevel.threatLevel, attackerDifficulty,
                out var defenderWillWin);
            
            _threatLevelUtility.ProbabilityToWin(defenderPerceivedThreatLevel.threatLevel,
                attackerDifficulty, attackerPerceivedThreatLevel.threatLevel, defenderDifficulty,
                out var attackerWillWin);

         // When the first ProbabilityToWin flag is true, the defender's fraction becomes 1 and the
         // attacker's is capped at 0.99. Only when it is false can the second flag do the reverse.
         if (defenderWillWin)
         {
             defenderPerceivedLossScalar = 1f;
             attackerPerceivedLossScalar = math.min(0.99f, attackerPerceivedLossScalar);
         }
         else if (attackerWillWin)
         {
             attackerPerceivedLossScalar = 1f;
             defenderPerceivedLossScalar = math.min(0.99f, defenderPerceivedLossScalar);
         }


         var troopResults = new List<BattleFinalizerTroopResult>();
            
         // Attacker losses come first because the defender's fraction depends on them. Any
         // surviving attacker sets the defender to 1, and otherwise the defender loses at least
         // 1%.
         GenerateTroopLosses(troopResults, attackingTroopsL, attackerPerceivedLossScalar, out var attackerWon);
         
         defenderPerceivedLossScalar = attackerWon ? 1f :  math.max(0.01f, defenderPerceivedLossScalar);

         GenerateTroopLosses(troopResults, defendingTroopsL, defenderPerceivedLossScalar, out var defenderWon);

         // Both sides wiped out is thrown as an exception instead of being returned.
         if (!attackerWon && !defenderWon)
         {
             throw new Exception("One team must have alive troops left, otherwise it would be a draw!");
         }
         
         var attackerOutcome = attackerWon ? "won" : "lost";
         var defenderOutcome = attackerWon ? "lost" : "won";
         var debugMessage = string.Format("<color=red>Resolved battle</color>" +
                                          "\nAttacker: thinks of defender as {0} ({1}), got {2:P2} losses and {3}." +
                                          "\nDefender: thinks of attacker as {4} ({5}), got {6:P2} losses and {7}.",
             defenderPerceivedThreatLevel.threatLevel, defenderPerceivedThreatLevel.threatValue, 
             attackerPerceivedLossScalar, attackerOutcome,
             attackerPerceivedThreatLevel.threatLevel, attackerPerceivedThreatLevel.threatValue, 
             defenderPerceivedLossScalar, defenderOutcome);
         
         if (_settings.VerboseLogging)
         {
             Debug.Log(debugMessage);
         }
         
         AiDebugLogger.Log(debugMessage);
         
         
         return new InstantBattleResult()
         {
             wasAttackerVictorious = attackerWon,
             troopResults = troopResults.ToArray()
         };
        }

        /// <summary>
        /// Turns a loss fraction into new stack sizes, appends one result per troop to list, and
        /// reports whether any unit is left. Every unit is counted at full MaxHealth. An empty
        /// troop list adds nothing and reports no survivors.
        /// </summary>
        private static void GenerateTroopLosses(List<BattleFinalizerTroopResult> list, IEnumerable<ITroopState> troopStates, 
            float losses, out bool stillHasAliveTroops)
        {
            // A fraction of 1 or more skips the health math and sets every stack to size 0.
            if (losses >= 1)
            {
                list.AddRange(troopStates.Select(x => new BattleFinalizerTroopResult()
                {
                    id = x.Id,
                    newSize = 0,
                    originalSize = x.Stats.Size,
                    teamId = x.TeamId
                }));
                stillHasAliveTroops = false;
                return;
            }
            var lossList = troopStates.Select(x => 
                new TroopLossObject
                {
                    id = x.Id,
                    size = x.Stats.Size,
                    originalSize = x.Stats.Size,
                    maxHealth = x.Stats.MaxHealth.GetValue(),
                    currentHealth = x.Stats.MaxHealth.GetValue(),
                    teamId = x.TeamId
                }).ToArray();
            // The health pool is MaxHealth times size, summed over all stacks.
            var maxSourceHealth = lossList.Sum(x => x.maxHealth * x.size);
            // Fractions from 0.5 up round down and smaller ones round up. With 100 total health,
            // 0.99 removes 99 and 0.001 removes 1, so a fraction just under 1 leaves health behind
            // and a tiny positive fraction still costs something.
            var healthToRemove = losses < 0.5f
                ? (int) math.ceil(maxSourceHealth * losses)
                : (int) math.floor(maxSourceHealth * losses);
            // Removes one health point at a time, round-robin over stacks that still have units,
            // so losses spread across stacks. For example, two stacks of 2 units with 3 health
            // each (12 total) at 0.5 lose 6 points, 3 from each, leaving one unit per stack.
            while (healthToRemove > 0)
            {
                var didWork = false;
                for (var i = 0; i < lossList.Length && healthToRemove > 0; i++)
                {
                    var lossObject = lossList[i];
                    if (lossObject.size > 0)
                    {
                        // When the current unit runs out, the stack loses a unit and the next one
                        // starts at full health.
                        lossObject.currentHealth--;
                        if (lossObject.currentHealth <= 0)
                        {
                            lossObject.size--;
                            lossObject.currentHealth = lossObject.maxHealth;
                        }
                        healthToRemove--;
                        didWork = true;
                    }
                }
                // Ends the loop if a full pass finds no stack with units left, so it cannot spin
                // forever.
                if (!didWork)
                {
                    break;
                }
            }
            // Any stack with a size above 0 marks the side as surviving.
            stillHasAliveTroops = false;
            for (var i = 0; i < lossList.Length; i++)
            {
                var lossObject = lossList[i];
                list.Add(new BattleFinalizerTroopResult
                {
                    id = lossObject.id,
                    newSize = lossObject.size,
                    originalSize = lossObject.originalSize,
                    teamId = lossObject.teamId
                });
                if (lossObject.size > 0)
                {
                    stillHasAliveTroops = true;
                }
            }
        }
    }
}

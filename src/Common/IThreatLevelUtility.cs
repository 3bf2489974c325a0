/*
 * Rates armies and battle matchups. Threat values are floats built from commanders and troops, and
 * they convert to a ThreatLevel payload or between a ThreatLevel and a normalized float. Those
 * levels, with AI difficulties, feed a win probability estimate.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
	public interface IThreatLevelUtility
	{
		/// <summary>
		/// extraTroops defaults to null and troopModifier to 1, so the basic call needs only a
		/// commander and troops.
		/// </summary>
		float GetThreatValue(ICommanderState commander, IEnumerable<ICommonTroopState> troops, IEnumerable<TroopReference> extraTroops = null, float troopModifier = 1);
		ThreatLevelPayload GetThreatLevel(ICommanderState attackingCommander, IEnumerable<ICommonTroopState> attackingTroops, ICommanderState defendingCommander, IEnumerable<ICommonTroopState> defendingTroops, IEnumerable<TroopReference> attackingExtraTroops = null, IEnumerable<TroopReference> defendingExtraTroops = null);
		/// <summary>
		/// Lets callers skip recomputing values they already hold by passing two precomputed threat
		/// values.
		/// </summary>
		ThreatLevelPayload GetThreatLevel(float attackingThreatValue, float defendingThreatValue);
		float GetArmyValue(IEnumerable<ICommonTroopState> troops, float troopModifier = 1);

		float GetNormalizedThreatValue(ThreatLevel threatLevel);

		ThreatLevel GetThreatLevelFromNormalizedValue(float value);

		/// <summary>
		/// Parameters alternate sides: attacker level, defender difficulty, defender level,
		/// attacker difficulty. Also reports through consideredAutomaticWin.
		/// </summary>
		float ProbabilityToWin(ThreatLevel attackerPerceivedThreatLevel, AiDifficulty defenderDifficulty, ThreatLevel defenderPerceivedThreatLevel, AiDifficulty attackerDifficulty,
			out bool consideredAutomaticWin);
	}
}

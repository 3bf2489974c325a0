/*
 * Answers a game-wide criterion by reading one number chosen by the criterion's question: the
 * round number, the count of living non-neutral teams, the seconds passed in the session, or a
 * fresh random value. That number and the criterion's value string go to the criterion's
 * comparison, which returns the result and fills the formula text. An unsupported question logs a
 * warning and fails instead of throwing.
 */
using System;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Lobby;
using UnityEngine;
using UnityEngine.Scripting;

namespace Fennelia.Utilities.Criteria.Global
{
	[Preserve]
	public class Checker : IChecker
	{
		private readonly IRoundProvider _roundProvider;
		private readonly ITeamProvider _teamProvider;
		private readonly IGameSessionTimeRetriever _gameSessionTimeRetriever;

		public Checker(
			IRoundProvider roundProvider,
			ITeamProvider teamProvider,
			IGameSessionTimeRetriever gameSessionTimeRetriever)
		{
			_roundProvider = roundProvider;
			_teamProvider = teamProvider;
			_gameSessionTimeRetriever = gameSessionTimeRetriever;
		}

		public bool Check(Criteria criteria, out string formula)
		{
			return CheckCached(criteria, out formula);
		}

		private bool CheckCached(Criteria criteria, out string formula)
		{
			switch (criteria.question)
			{
				case Questions.Round:
					return criteria.comparison.Compare(_roundProvider.RoundData.RoundNumber, criteria.value, out formula);
				case Questions.AliveTeamCount:
					// Neutral teams are left out even when alive, so two living players plus a
					// living neutral team give 2.
					return criteria.comparison.Compare(_teamProvider.Teams.Count(x => x.IsAlive && !x.GetIsNeutral()), criteria.value, out formula);
				case Questions.SecondsPassed:
					return criteria.comparison.Compare(_gameSessionTimeRetriever.GetSecondsPassed(), criteria.value, out formula);
				case Questions.RandomValue:
					// UnityEngine.Random.value draws a new float between 0 and 1 on every call, so
					// repeated checks of the same criterion can disagree.
					return criteria.comparison.Compare(UnityEngine.Random.value, criteria.value, out formula);
				default:
					return NotImplemented(criteria.question, out formula);
			}
		}

		/// <summary>
		/// Returns false rather than throwing, so an unsupported question only makes this criterion
		/// fail.
		/// </summary>
		private static bool NotImplemented(Questions question, out string formula)
		{
			Debug.LogWarning($"Missing implementation for global question: {question}");
			formula = "Not implemented";
			return false;
		}
	}
}

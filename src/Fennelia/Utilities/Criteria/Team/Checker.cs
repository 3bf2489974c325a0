/*
 * Evaluates a criterion over a set of teams. Check first picks teams by scope into _teamCache: a
 * named team, the caller's team, all living non-neutral teams, the caller plus partners, partners
 * only, or non-partners. It then gathers the living commanders of those teams into _wielderCache.
 * CheckCached aggregates the question over both lists and usually hands the result to the
 * criterion's comparison. Resource, commander, artifact and beacon questions add up over the whole
 * set, while GameCriteriaVariable and Faction need every team to pass. Both lists are reused
 * instance state, so calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace Fennelia.Utilities.Criteria.Team
{
	[UnityEngine.Scripting.Preserve]
	public class Checker : IChecker
	{
		private readonly ITeamProvider _teamProvider;
		private readonly IPartnershipProvider _partnershipProvider;
		private readonly ICommanderProvider _wielderProvider;
		private readonly IArtifactProvider _artifactProvider;
		private readonly IGameCriteriaVariableManager _gameCriteriaVariableManager;
		private readonly IMapEntityProvider _mapEntityProvider;
		private readonly List<ITeamState> _teamCache = new List<ITeamState>();
		private readonly List<ICommanderState> _wielderCache = new List<ICommanderState>();

		public Checker(
			ITeamProvider teamProvider,
			IPartnershipProvider partnershipProvider,
			ICommanderProvider wielderProvider,
			IArtifactProvider artifactProvider,
			IGameCriteriaVariableManager gameCriteriaVariableManager,
			IMapEntityProvider mapEntityProvider)
		{
			_teamProvider = teamProvider;
			_partnershipProvider = partnershipProvider;
			_wielderProvider = wielderProvider;
			_artifactProvider = artifactProvider;
			_gameCriteriaVariableManager = gameCriteriaVariableManager;
			_mapEntityProvider = mapEntityProvider;
		}

		public bool Check(Criteria criteria, int currentTeamId, out string formula)
		{
			_teamCache.Clear();
			switch (criteria.scope)
			{
				case Scopes.Specific:
					// !All(Id != scopeValue) holds exactly when some team has that id. A missing
					// id therefore leaves the list empty instead of letting Single throw, and
					// IsAlive reports this as "no such team".
					if (!_teamProvider.Teams.All(x => x.Id != criteria.scopeValue))
					{
						_teamCache.Add(_teamProvider.Teams.Single(team => team.Id == criteria.scopeValue));
					}
					break;
				case Scopes.Current:
					// Single throws if currentTeamId matches no team or more than one team.
					_teamCache.Add(_teamProvider.Teams.Single(team => team.Id == currentTeamId));
					break;
				case Scopes.Any:
					// The Any scope includes the caller's own team.
					_teamCache.AddRange(GetAllActivePlayerTeams());
					break;
				case Scopes.CurrentAndPartners:
					// Example: caller 1 is partnered with 3, and teams 2 and 4 are also alive; the
					// result is teams 1 and 3.
					_teamCache.AddRange(GetAllActivePlayerTeams().Where(x =>
						x.Id == currentTeamId || _partnershipProvider.IsInPartnership(x.Id, currentTeamId)));
					break;
				case Scopes.AnyPartner:
					_teamCache.AddRange(GetAllActivePlayerTeamsWithoutSelf().Where(x => _partnershipProvider.IsInPartnership(x.Id, currentTeamId)));
					break;
				case Scopes.AnyEnemy:
					// Every living non-neutral team other than the caller that is not its partner;
					// neutral teams never count as enemies.
					_teamCache.AddRange(GetAllActivePlayerTeamsWithoutSelf()
						.Where(x => !_partnershipProvider.IsInPartnership(x.Id, currentTeamId)));
					break;
				default:
					throw new NotImplementedException(
						$"Missing implementation for scope: {criteria.scope}");
			}

			_wielderCache.Clear();
			// Only living commanders of the chosen teams are kept, so commander and artifact
			// questions see exactly the scoped teams.
			_wielderCache.AddRange(_wielderProvider.Commanders.Where(commander => commander != null && commander.IsAlive && _teamCache.Any(team => commander.TeamId == team.Id)));
			var success = CheckCached(criteria, out formula);
			_teamCache.Clear();
			return success;

			// These local functions capture currentTeamId and return lazy queries, which are run
			// when AddRange consumes them.
			IEnumerable<ITeamState> GetAllActivePlayerTeams()
			{
				return _teamProvider.Teams.Where(x => x.IsAlive && !x.GetIsNeutral());
			}

			IEnumerable<ITeamState> GetAllActivePlayerTeamsWithoutSelf()
			{
				return GetAllActivePlayerTeams().Where(x => x.Id != currentTeamId);
			}
		}

		private bool CheckCached(Criteria criteria, out string formula)
		{
			switch (criteria.question)
			{
				case Questions.CurrentGoldCount:
					// Resources are summed over the scoped teams: with the Any scope, teams
					// holding 100 and 250 gold compare as 350.
					return criteria.comparison.Compare(_teamCache.Sum(x => x.Resources.Gold.Amount), criteria.value,
						out formula);
				case Questions.CurrentWoodCount:
					return criteria.comparison.Compare(_teamCache.Sum(x => x.Resources.Wood.Amount), criteria.value,
						out formula);
				case Questions.CurrentStoneCount:
					return criteria.comparison.Compare(_teamCache.Sum(x => x.Resources.Stone.Amount), criteria.value,
						out formula);
				case Questions.CurrentGlimmerweaveCount:
					return criteria.comparison.Compare(_teamCache.Sum(x => x.Resources.Glimmerweave.Amount),
						criteria.value, out formula);
				case Questions.CurrentCelestialOreCount:
					return criteria.comparison.Compare(_teamCache.Sum(x => x.Resources.CelestialOre.Amount),
						criteria.value, out formula);
				case Questions.CurrentAncientAmberCount:
					return criteria.comparison.Compare(_teamCache.Sum(x => x.Resources.AncientAmber.Amount),
						criteria.value, out formula);
				case Questions.CurrentWielderCount:
					var currentWielderCount =
						_wielderCache.Count(commander => commander.Reference.Equals(criteria.wielderReference));

					return criteria.comparison.Compare(currentWielderCount, criteria.value, out formula);
				case Questions.IsAlive:
					// A Specific scope naming an unknown team ends with an empty list. It is
					// reported here as a failure with its own formula, not passed through the
					// comparison.
					if (criteria.scope == Scopes.Specific && _teamCache.Count == 0)
					{
						formula = "no such team";
						return false;
					}

					// True when at least one scoped team is alive. Most scopes already keep living
					// teams only, while Specific and Current can hold a dead team.
					return criteria.comparison.Compare(_teamCache.Any(x => x.IsAlive), criteria.value, out formula);
				case Questions.SkillCount:
					var skillCount =
						_wielderCache.Count(commander =>
							commander.Skills.Contains(criteria.skillReference));
					return criteria.comparison.Compare(skillCount, criteria.value, out formula);
				case Questions.EquippedArtifactCount:
					// Only enabled, equipped artifacts of the configured type owned by a scoped
					// living commander are counted.
					var equippedArtifactCount = _artifactProvider.Artifacts
						.Where(artifact => artifact.IsEnabled && artifact.IsEquipped)
						.Where(artifact => artifact.Type == criteria.artifactReference)
						.Where(artifact => _wielderCache.Any(commander => commander.Id == artifact.OwnerId))
						.Count(artifact => artifact.Type == criteria.artifactReference);
					return criteria.comparison.Compare(equippedArtifactCount, criteria.value, out formula);
				case Questions.ArtifactCount:
					// Same as the equipped count, but unequipped artifacts also count if they are
					// enabled and owned by a scoped commander.
					var artifactCount = _artifactProvider.Artifacts
						.Where(artifact => artifact.IsEnabled)
						.Where(artifact => artifact.Type == criteria.artifactReference)
						.Where(artifact => _wielderCache.Any(commander => commander.Id == artifact.OwnerId))
						.Count(artifact => artifact.Type == criteria.artifactReference);
					return criteria.comparison.Compare(artifactCount, criteria.value, out formula);
				case Questions.GameCriteriaVariable:
					var criteriaFormulas = new StringBuilder();
					// All stops at the first team that fails, so the formula lists only the teams
					// checked up to that point. An empty team list gives true and an empty
					// formula.
					var completed = _teamCache.All(team =>
					{
						var teamId = team.Id;
						var gameVariable = _gameCriteriaVariableManager.Get(criteria.identifier, teamId);
						// A team with no stored variable passes null to the comparison.
						var result = criteria.comparison.Compare(gameVariable?.value, criteria.value, out var critFormula);
						
						criteriaFormulas.AppendLine(critFormula);
						return result;
					});
					formula = criteriaFormulas.ToString();
					return completed;
				case Questions.BeaconCount:
					// Counts enabled beacon entities that are claimed by any of the scoped teams.
					var playerTeamBeacons = _mapEntityProvider.GetAll()
						.Where(x => x.IsEnabled)
						.Where(x => x.HasComponent<IBeaconComponent>())
						.Where(x =>
						{
							var claimComponent = x.GetComponent<IClaimableComponent>();
							return claimComponent.IsClaimed && _teamCache.Any(team => team.Id == claimComponent.ClaimedTeamId);
						})
						.Count();
					
					return criteria.comparison.Compare(playerTeamBeacons, criteria.value, out formula);
				case Questions.Faction:
					// Every scoped team must share the faction's index, and the resulting bool is
					// compared with value. An empty team list yields true.
					var teamOfFaction = _teamCache.All(x => x.FactionIndex == criteria.factionReference.FactionIndex);
					return criteria.comparison.Compare(teamOfFaction,criteria.value, out formula);
				case Questions.Partnership:
					// Partnership skips the comparison. The value is parsed as the other team's
					// id, and the result is true if any scoped team is partnered with it. A
					// non-numeric value fails.
					if (int.TryParse(criteria.value, out int otherTeamId))
					{
						var isInPartnership = _teamCache.Any(x => _partnershipProvider.IsInPartnership(x.Id, otherTeamId));
						formula = $"Teams {string.Join(", ", _teamCache.Select(x => x.Id))} is in partnership with: {otherTeamId}";
						return isInPartnership;
					}
					
					formula = $"(TeamCriteria.Partnership) Could not parse {criteria.value} to int";
					return false;
				default:
					return NotImplemented(criteria.question, out formula);
			}
		}

		/// <summary>
		/// An unknown question fails with a warning, whereas an unknown scope in Check throws.
		/// </summary>
		private static bool NotImplemented(Questions question, out string formula)
		{
			Debug.LogWarning($"Missing implementation for team question: {question}");
			formula = "Not implemented";
			return false;
		}
	}
}

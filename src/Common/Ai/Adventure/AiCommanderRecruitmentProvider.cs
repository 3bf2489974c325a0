using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
	/// <summary>
	/// Provides commander recruitment options.
	/// </summary>
	public class AiCommanderRecruitmentProvider : IAiOptionProvider<ITeamState>
	{
		/// <summary>
		/// Reused across calls and handed out directly, so a later call clears the list a previous
		/// caller may still hold.
		/// </summary>
		private List<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();

		[Inject]
		private readonly IAiPool _aiPool;

		[Inject]
		private readonly ICommonAdventureFacade _adventureFacade;

		[Inject]
		private readonly IWielderLookup _wielderLookup;

		public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState team)
		{
			_options.Clear();

			// Add buy/revive
			CreateBuyAndReviveCommanderOptions(team, _options);

			return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
		}

		/// <summary>
		/// Buy a commander from a faction (settlement or town) requires to be revived by a city/settlement.
		/// </summary>
		private void CreateBuyAndReviveCommanderOptions(ITeamState team, List<IAiOption<IDecisionInput>> options)
		{
			// Commanders and wielders are fetched once and checked at every revive location, so
			// each location adds its own copies of the same options.
			var enumerable = _adventureFacade.MapEntities.GetAllOwnedEntities(team.Id);
			var commanders = _adventureFacade.Commanders.GetForTeam(team.Id, true, false);
			var wielders = _wielderLookup.GetByFaction(team.FactionIndex);
			foreach (var entity in enumerable)
			{
				if (IsReviveLocation(entity))
				{
					// Find any commanders we own that are dead, and are able to be revived here
					foreach (var commander in commanders)
					{
						// Dead, non-banned commanders get one revive option per claimed town or
						// settlement, letting the scorer pick the location.
						if (!commander.IsAlive && !_adventureFacade.Teams.IsBanned(team.Id, commander.Reference))
						{
							var reviveOption = _aiPool.Option.Take<ReviveCommanderOption>();
							reviveOption.Reinitialize(team, commander, entity);
							options.Add(reviveOption);
						}
					}

					// Find new wielders of this faction that we could purchase here
					foreach (var wielder in wielders)
					{
						// Every faction wielder is offered unless banned; this does not check
						// whether a living commander already uses that wielder.
						var commanderReference = new CommanderReference(wielder);
						if (!_adventureFacade.Teams.IsBanned(team.Id, commanderReference))
						{
							var recruitOption = _aiPool.Option.Take<RecruitCommanderOption>();
							recruitOption.Reinitialize(team, commanderReference, entity);
							options.Add(recruitOption);
						}
					}
				}
			}
		}

		/// <summary>
		/// Whether the entity is a claimed town or settlement where commanders can be revived or recruited.
		/// </summary>
		private bool IsReviveLocation(IMapEntity entity)
		{
			// Check type
			var category = entity.Category;
			switch (category)
			{
				case MapEntityCategory.Town:
				case MapEntityCategory.Settlement:
				{
					// Validate claim status
					if (entity.TryGetComponent(out IClaimableComponent claimable))
					{
						return claimable.Status == MapEntityClaimState.Claimed;
					}

					break;
				}
			}

			return false;
		}
	}
}

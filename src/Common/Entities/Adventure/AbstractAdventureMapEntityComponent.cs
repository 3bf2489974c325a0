/*
 * Gives map-entity components adventure-map helpers built on the injected adventure facade and
 * faction lookup, which subclasses read through protected properties. The helpers derive a seed,
 * check whether an interacting commander's team partners the owner, send interaction results
 * tagged with this component's type, and read the entity's level.
 */
using System;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public abstract class AbstractAdventureMapEntityComponent<T, T2, T3> : AbstractMapEntityComponent<T, T2, T3>
		where T : class, IMapEntityComponentOverridableData
		where T2 : class, IMapEntityComponentStaticData
		where T3 : IMapEntityComponent
	{
		[Inject] private ICommonAdventureFacade _adventureFacade;
		[Inject] private IFactionLookup _factionLookup;
		protected ICommonAdventureFacade AdventureFacade => _adventureFacade;
		protected IFactionLookup FactionLookup => _factionLookup;

		/// <summary>
		/// The seed is the instance seed plus the entity id, and the two per-scope cases add their
		/// id and then jump to the shared return. With instance seed 100, entity 7, commander 3 and
		/// team 2, PerCommander gives 110, PerTeam gives 109 and PerGameInstance gives 107. Any
		/// other type throws.
		/// </summary>
		protected int RandomSeed(int commanderId, int teamId, RandomSeedType randomSeedType)
		{
			var seed = _adventureFacade.InstanceRandomSeed + Entity.Id;
			switch (randomSeedType) {
				case RandomSeedType.PerCommander:
					seed += commanderId;
					goto case RandomSeedType.PerGameInstance;
				case RandomSeedType.PerTeam:
					seed += teamId;
					goto case RandomSeedType.PerGameInstance;
				case RandomSeedType.PerGameInstance:
					return seed;
				
				default:
					throw new ArgumentOutOfRangeException(nameof(randomSeedType), randomSeedType,
						"Random seed type is not supported. Needs code!");
			}
		}

		/// <summary>
		/// Compares the commander's team with the team that owns this entity, using the facade's
		/// partnership test rather than plain equality.
		/// </summary>
		protected bool IsInteractorOnOwningTeam(int commanderId)
		{
			return AdventureFacade.Teams.IsInPartnership(AdventureFacade.Commanders.Get(commanderId).TeamId,
				AdventureFacade.MapEntities.GetOwningTeamId(Entity.Id));
		}

		protected void SendInteractionResult(int commanderId, UnityEngine.Vector2Int interactionPoint)
		{
			// Callers with nothing to report still send a result, carrying an
			// EmptyMapEntityResult.
			SendInteractionResult(commanderId, interactionPoint, new EmptyMapEntityResult());
		}

		protected void SendInteractionResult(int commanderId, UnityEngine.Vector2Int interactionPoint, IMapEntityResult result)
		{
			_adventureFacade.Commands.SendInteractionResult(commanderId, interactionPoint, CommonComponentType, result);
		}

		/// <summary>
		/// Entities without a level component count as level 1.
		/// </summary>
		protected int GetCurrentLevel()
		{
			int level = 1;
			if (Entity.TryGetComponent(out ILevelComponent levelComponent)) {
				level = levelComponent.Level;
			}

			return level;
		}
	}
}

/*
 * Places a troop dwelling for a configured team's faction in place of a placeholder. The level
 * editor sets the team and a weight for each of six tiers in the overridable data. Create builds a
 * position-and-seed hash, draws a weighted tier with it, and takes the first
 * TroopDwelling-category blueprint that has a FactionComponent matching the team's faction and a
 * TroopDwellingComponent. It then creates and adds that entity's state at the same tile. If no
 * blueprint matches, Create logs a warning and creates nothing.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure {
	/// <summary>
	/// Replaces the base static data with its own empty subclass, so any sound key set on this
	/// blueprint is not passed on.
	/// </summary>
	public class IsRandomTroopDwellingComponent : BaseRecruitmentPoolComponent {
		public override IMapEntityComponentStaticData CreateStaticData() {
			return new IsRandomTroopDwellingComponentStaticData();
		}

		public override IMapEntityComponentOverridableData CreateOverridableData() {
			return new IsRandomTroopDwellingComponentOverridableData();
		}

		public override Type ServerComponentType => typeof(ServerIsRandomTroopDwellingComponent);
		public override Type ClientComponentType => typeof(ClientIsRandomTroopDwellingComponent);
	}

	public class IsRandomTroopDwellingComponentStaticData : BaseRecruitmentPoolComponentStaticData {
	}

	[System.Serializable]
	public class IsRandomTroopDwellingComponentOverridableData : IGhostComponentOverridableData {
		/// <summary>
		/// Team whose faction decides which dwellings qualify.
		/// </summary>
		[LevelEditor("LevelEditor/IsRandomTroopDwellingComponentOverridableData/Team")]
		public StartingTeamInfo Team = new StartingTeamInfo();

		/// <summary>
		/// Each tier weight is limited to 0–1 in the editor; all six default to 1.
		/// </summary>
		[LevelEditor("LevelEditor/IsRandomTroopDwellingComponentOverridableData/Tier0")]
		[MinMaxSliderFloat(0f, 1f)]
		public float Tier0Chance = 1f;

		[LevelEditor("LevelEditor/IsRandomTroopDwellingComponentOverridableData/Tier1")]
		[MinMaxSliderFloat(0f, 1f)]
		public float Tier1Chance = 1f;

		[LevelEditor("LevelEditor/IsRandomTroopDwellingComponentOverridableData/Tier2")]
		[MinMaxSliderFloat(0f, 1f)]
		public float Tier2Chance = 1f;

		[LevelEditor("LevelEditor/IsRandomTroopDwellingComponentOverridableData/Tier3")]
		[MinMaxSliderFloat(0f, 1f)]
		public float Tier3Chance = 1f;

		[LevelEditor("LevelEditor/IsRandomTroopDwellingComponentOverridableData/Tier4")]
		[MinMaxSliderFloat(0f, 1f)]
		public float Tier4Chance = 1f;

		[LevelEditor("LevelEditor/IsRandomTroopDwellingComponentOverridableData/Tier5")]
		[MinMaxSliderFloat(0f, 1f)]
		public float Tier5Chance = 1f;

		public bool DestroyInstantly => true;

		/// <summary>
		/// Server entry point: it uses the facade's InstanceRandomSeed and ignores the passed
		/// mapEntityFormat.
		/// </summary>
		public void Create(IContext serverContext, Vector2Int position, MapEntityFormat mapEntityFormat) {
			IServerAdventureFacade facade = serverContext.GetInstance<IServerAdventureFacade>();
			Create(facade, position, facade.InstanceRandomSeed);
		}

		public void Create(IServerAdventureFacade facade, Vector2Int position, int instanceSeed) {
			var elements = new RandomElement[] {
				new RandomElement(0, Tier0Chance),
				new RandomElement(1, Tier1Chance),
				new RandomElement(2, Tier2Chance),
				new RandomElement(3, Tier3Chance),
				new RandomElement(4, Tier4Chance),
				new RandomElement(5, Tier5Chance)
			};

			// Deterministic per tile and seed: position (3, 2) with seed 10 gives 3 + 2 × 256 + 10
			// = 525, so the same map and seed always roll the same.
			int instanceHash = position.x + position.y *
				256 +
				instanceSeed;
			// Throws if the team cannot be resolved, because FactionIndex is read without a null
			// check.
			int faction = facade.Teams.Get(Team.Team).FactionIndex;

			int tier = elements.RandomElementByWeight(x => x.weight, instanceHash).tier;

			// When several blueprints pass the filter, FirstOrDefault takes whichever comes first
			// in the category listing.
			IMapEntityBlueprint blueprint = facade.MapEntities
				.GetBlueprintsOfCategory(MapEntityCategory.TroopDwelling)
				.Where(b => {
					FactionComponent factionComponent = b.GetComponentBlueprint<FactionComponent>();
					if (factionComponent == null)
						return false;

					if (factionComponent.Faction.FactionIndex != faction)
						return false;

					TroopDwellingComponent tdc = b.GetComponentBlueprint<TroopDwellingComponent>();
					if (tdc == null) return false;

					return true;
				})
				.FirstOrDefault();

			if (blueprint == null) {
				Debug.LogWarning($"Found no dwelling of tier {tier} for faction {faction}");
				return;
			}

			// Coordinates are narrowed to byte to fit the MapEntityFormat constructor.
			MapEntityFormat format = new MapEntityFormat((byte) position.x, (byte) position.y, blueprint.Id, null);
			IMapEntityState state = facade.MapEntities.CreateState(format);

			facade.MapEntities.AddState(state);
		}

		/// <summary>
		/// Pairs a tier index with its editor weight for the weighted draw.
		/// </summary>
		struct RandomElement {
			public int tier;
			public float weight;

			public RandomElement(int tier, float weight) {
				this.tier = tier;
				this.weight = weight;
			}
		}
	}

	public class ClientIsRandomTroopDwellingComponent : AbstractAdventureMapEntityComponent<
		IsRandomTroopDwellingComponentOverridableData, EmptyMapEntityComponentStaticData, IIsRandomTroopDwellingComponent>,
		IClientMapEntityComponent {
	}
}

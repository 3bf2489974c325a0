/*
 * Creates map entity states on the server from map entity formats, including the build-site child
 * entities that a parent's blueprint declares. CreateAllStates creates the parent and applies the
 * starting team. It reads the parent's level, asks GetChildEntityFormats for the sites that level
 * allows, creates each child, links it to the parent's id and applies the same team. The returned
 * list holds the parent first, then its children in site order. A bacteria scaling level is
 * threaded through unchanged to every state created.
 */
using System.Collections.Generic;
using Fennelia.GameConfig;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Bacterias;
using UnityEngine;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Adventure;
using System.Linq;

namespace SongsOfConquest.Server.Gamestate.Facade
{
	public class ServerMapEntityFacade : CommonMapEntityFacade, IServerMapEntityFacade
	{
		private IServerMapEntityManager _entityManager;
		private readonly IConvertTownTable _convertTownTable;

		public ServerMapEntityFacade(IAdventureState adventureState, ITeamProvider teamProvider, IServerMapEntityManager entityManager, 
			IResearchProvider researchProvider, IPartnershipProvider partnershipProvider, ICacheManager cacheManager, IMapEntityManifest manifest,
			IFactionLookup factionLookup, IMapEntityManifestRetriever detailsRetriever, ILocalizationHandler localizationHandler, IGameConfig config,
			IThreatLevelUtility threatLevelUtility, IConvertTownTable convertTownTable)
				: base(adventureState, teamProvider, entityManager, researchProvider, partnershipProvider, cacheManager, 
					manifest, factionLookup, detailsRetriever, localizationHandler, config, threatLevelUtility)
		{
			_entityManager = entityManager;
			_convertTownTable = convertTownTable;
		}

		public IMapEntityState CreateState(MapEntityFormat mapEntityFormat, int bacteriaScalingLevel = -1)
		{
			return _entityManager.CreateState(mapEntityFormat, _adventureState, bacteriaScalingLevel);
		}

		public List<IMapEntityState> CreateAllStates(MapEntityFormat mapEntity, StartingTeamInfo owningTeamInfo, int bacteriaScalingLevel = -1)
		{
			List<IMapEntityState> result = new List<IMapEntityState>();
			Vector2Int entityCoords = new Vector2Int(mapEntity.X, mapEntity.Y);
			IMapEntityState entityState = CreateState(mapEntity, bacteriaScalingLevel);
			InfuseStartingTeam(entityState, owningTeamInfo);
			
			// The parent is always at index 0, ahead of its children.
			result.Add(entityState);

			var levelOverrideData = entityState.GetComponentData<LevelComponentOverridableData>();
			// Entities without level data pass -1, which GetChildEntityFormats treats as no level
			// limit.
			var parentLevel = levelOverrideData != null ? levelOverrideData.Level : -1;

			var childEntityFormats = GetChildEntityFormats(mapEntity.Id, entityCoords, parentLevel);

			foreach (var childEntityFormat in childEntityFormats)
			{
				IMapEntityState childEntityState = CreateState(childEntityFormat, bacteriaScalingLevel);

				var childComponentData = childEntityState.GetComponentData<IsChildComponentOverridableData>();
				if (childComponentData != null)
				{
					// Children are linked only when they carry child data. The parent's id exists
					// at this point because its state was created first.
					childComponentData.ParentEntityId = entityState.Id;
				}
				
				InfuseStartingTeam(childEntityState, owningTeamInfo);
				result.Add(childEntityState);
			}
			return result;
		}

		/// <summary>
		/// Nothing changes when no team info is given or the entity is not claimable.
		/// </summary>
		private void InfuseStartingTeam(IMapEntityState state, StartingTeamInfo startingTeamInfo)
		{
			if (startingTeamInfo == null)
			{
				return;
			}
			
			var claimableComponentOverrideData = state.GetComponentData<ClaimableComponentOverridableData>();

			if (claimableComponentOverrideData == null)
			{
				return;
			}
			
			claimableComponentOverrideData.StartingTeam.Team = startingTeamInfo.Team;
		}

		public MapEntityFormat[] GetChildEntityFormats(ushort parentBlueprintId, Vector2Int parentPosition, int parentLevel = -1)
		{
			// A level of -1 becomes int.MaxValue, so every site passes the level check.
			parentLevel = parentLevel == -1 ? int.MaxValue : parentLevel;
			
			var childEntities = new List<MapEntityFormat>();
			// A blueprint id of 0 yields no children.
			if (parentBlueprintId > 0)
			{
				var blueprint = GetBlueprint(parentBlueprintId);
				
				if (blueprint.HasComponentBlueprint<HasBuildSitesComponent>())
				{
					var hasBuildSitesComponent = blueprint.GetComponentBlueprint<HasBuildSitesComponent>();
					
					if (hasBuildSitesComponent.SiteDefinitions != null)
					{
						for (int i = 0; i < hasBuildSitesComponent.SiteDefinitions.Length; ++i)
						{
							var siteDefinition = hasBuildSitesComponent.SiteDefinitions[i];
							
							// A site is skipped when it needs a higher level than the parent has.
							// For example, a parent at level 2 skips a site with MinRequiredLevel
							// 3.
							if (siteDefinition.MinRequiredLevel > parentLevel)
							{
								continue;
							}
							
							// The site's local offset is added to the parent's position. For
							// example, (10,20) + (1,-2) gives (11,18).
							var childEntityPosition = new Vector2Int(parentPosition.x + siteDefinition.LocalPosition.x, parentPosition.y + siteDefinition.LocalPosition.y);

							// Coordinates are narrowed to byte, so only values in 0..255 keep
							// their value. The child's blueprint id is chosen from the site size
							// and faction through the town conversion table.
							childEntities.Add(new MapEntityFormat((byte)childEntityPosition.x, (byte)childEntityPosition.y, MapEntityUtilities.GetBuildSiteIdFromSize(siteDefinition.Size, hasBuildSitesComponent.Faction, _convertTownTable)));
						}
					}
				}
			}

			return childEntities.ToArray();
		}
	}
}

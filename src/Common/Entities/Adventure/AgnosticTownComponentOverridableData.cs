/*
 * Level-editor data for a faction-agnostic town that the server turns into a concrete faction
 * town. Create works out the owning team and then a faction: the forced one, else the team's, else
 * one from the terrain theme. It asks the convert table for that faction's building template and
 * copies selected component data from the agnostic format into the new format. It then builds the
 * states, writes these editor settings into their stamp, claim, build-site, attack and
 * troop-storage data, and adds each state to the map. GetFactionIndex and GetFormatForTeam carry
 * out the middle steps.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.LevelEditor;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
   [System.Serializable]
   public class AgnosticTownComponentOverridableData : IGhostComponentOverridableData
   {
      /// <summary>
      /// Copied into the claim data of every created state.
      /// </summary>
      [LevelEditor("LevelEditor/Identifier")]
      public string Identifier;

      /// <summary>
      /// Decides the owning team; Unclaimed resolves to the neutral team in Create.
      /// </summary>
      [LevelEditor("LevelEditor/ClaimableComponentOverridableData/StartingTeam")]
      public StartingTeamInfo StartingTeam = new StartingTeamInfo();

      /// <summary>
      /// FactionTypes.None means not forced; any other value makes GetFactionIndex return this
      /// reference's faction index straight away.
      /// </summary>
      [LevelEditor("LevelEditor/AgnosticTownComponentOverridableData/ForcedFaction")]
      [FactionReference(ShowNeutral = false, ShowRandom = false, ShowNone = true)]
      public FactionReference ForcedFaction = new FactionReference(FactionTypes.None);

      /// <summary>
      /// Copied into the claim data as IsClaimedFromStart.
      /// </summary>
      [LevelEditor("LevelEditor/ClaimableComponentOverridableData/IsClaimedFromStart")]
      public bool IsCurrentlyOwned = true;

      /// <summary>
      /// Copied into the claim data's ViewRadius.
      /// </summary>
      [LevelEditor("LevelEditor/ClaimableComponentOverridableData/ViewRadius")]
      public int ViewRadius = 8;

      /// <summary>
      /// The three AllowSpreading flags are copied into the stamp data's AllowOverridingTheme,
      /// AllowOverridingType and AllowOverridingRoad.
      /// </summary>
      [LevelEditor("LevelEditor/StampComponentOverridableData/ThemeOverride")]
      public bool AllowSpreadingTheme = true;

      [LevelEditor("LevelEditor/StampComponentOverridableData/TypeOverride")]
      public bool AllowSpreadingType = true;

      [LevelEditor("LevelEditor/StampComponentOverridableData/RoadOverride")]
      public bool AllowSpreadingRoad = true;

      /// <summary>
      /// When set, the attackable data is pinned to the faction chosen in Create; otherwise it gets
      /// -1.
      /// </summary>
      [LevelEditor("LevelEditor/AgnosticTownComponentOverridableData/LockArtwork")]
      public bool LockArtwork;

      /// <summary>
      /// Only applies to claimed starting types: if the team resolves to neutral or a negative id,
      /// Create builds nothing.
      /// </summary>
      [LevelEditor("LevelEditor/AgnosticTownComponentOverridableData/RemoveIfNoPlayer")]
      public bool RemoveIfNoPlayer;

      [LevelEditor("LevelEditor/ClaimableComponentOverridableData/AllowChangesDuringGamePlay", true)]
      public bool AllowChangesDuringGamePlay = true;

      /// <summary>
      /// Hidden in the editor while AllowChangesDuringGamePlay is set, but copied into the claim
      /// data either way.
      /// </summary>
      [LevelEditor("LevelEditor/ClaimableComponentOverridableData/NoChangeClaimMode", true)]
      [LevelEditorHideIf("AllowChangesDuringGamePlay")]
      public NoChangeClaimMode NoChangeClaimMode;

      /// <summary>
      /// Each reference becomes a new troop state owned by the town's team and listed in its troop
      /// storage.
      /// </summary>
      [LevelEditor("LevelEditor/AgnosticTownComponentOverridableData/DefendingTroops")]
      public List<TroopReference> Troops = new List<TroopReference>();

      /// <summary>
      /// Copied as a fresh list into the attackable data of every created state.
      /// </summary>
      [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/Triggers")]
      [ProfanityFiltered]
      public List<CommanderTriggerData> Triggers = new List<CommanderTriggerData>();

      /// <summary>
      /// Chooses which building the convert table returns for the chosen faction.
      /// </summary>
      public ConvertTownBuildingType BuildingType;

      public bool DestroyInstantly => true;

      /// <summary>
      /// Builds the concrete town on the server from this data and the agnostic format placed at
      /// the given tile. It returns early, creating nothing, when the town is to be removed or no
      /// format comes back.
      /// </summary>
      public void Create(IContext serverContext, Vector2Int position, MapEntityFormat agnosticTownFormat)
      {
         var convertTownTable = serverContext.Container.Resolve<IConvertTownTable>();
         var adventureFacade = serverContext.GetInstance<IServerAdventureFacade>();
         var commandProcessor = serverContext.GetInstance<IServerCommandProcessor>();

         // -1 stands for no neutral team; it is also the value treated as no team further down.
         var neutralTeamStateId = adventureFacade.Teams.GetNeutralTeam()?.Id ?? -1;
         var teamId = StartingTeam.Team == StartingTeamType.Unclaimed ? neutralTeamStateId : adventureFacade.Teams.GetTeamStateId(StartingTeam);

         // Example: a claimed starting team for which GetTeamStateId returns -1 or the neutral
         // team's id, with RemoveIfNoPlayer set, leaves the town out of the map entirely.
         if (StartingTeam.Team != StartingTeamType.Unclaimed && RemoveIfNoPlayer)
         {
            if (teamId == neutralTeamStateId || teamId < 0)
            {
               return;
            }
         }

         var factionIndex = GetFactionIndex(ForcedFaction, adventureFacade, teamId, position);

         var format = GetFormatForTeam(factionIndex, position, convertTownTable, BuildingType, agnosticTownFormat.Name);
         if (format == null)
         {
            return;
         }

         // Only component data already present in the agnostic format is carried over. The local
         // function captures the new format, so these calls must come after the format is built.
         AddComponentIfPresent<ActionProviderComponentOverridableData>();
         AddComponentIfPresent<HasBuildSitesComponentOverridableData>();
         AddComponentIfPresent<InteractableComponentOverridableData>();
         AddComponentIfPresent<LevelComponentOverridableData>();
         AddComponentIfPresent<NameComponentOverridableData>();
         AddComponentIfPresent<TownRecruitmentPoolComponentOverridableData>();
         AddComponentIfPresent<WallsComponentOverridableData>();

         AddComponentIfPresent<IsBrokenComponentOverridableData>();
         AddComponentIfPresent<IncomeGeneratorComponentOverridableData>();

         AddComponentIfPresent<AITownRestrictionsComponentOverridableData>();
         AddComponentIfPresent<PlayerTownRestrictionsComponentOverridableData>();

         // Matches the agnostic format's components by T's assembly-qualified name against each
         // Identifier. The matching object itself is appended to the new format; if none matches,
         // nothing is added.
         void AddComponentIfPresent<T>() where T : IMapEntityComponentOverridableData
         {
            var fullName = typeof(T).AssemblyQualifiedName;
            var component = agnosticTownFormat.Components.FirstOrDefault(c => c.Identifier == fullName);
            if (component == null)
            {
               return;
            }

            format.Components.Add(component);
         }

         // Every state built from the format is patched with this editor data before it is added
         // to the map.
         foreach (var state in adventureFacade.MapEntities.CreateAllStates(format, StartingTeam))
         {
            if (state.TryGetComponentData(out StampComponentOverridableData stampData))
            {
               stampData.AllowOverridingTheme = AllowSpreadingTheme;
               stampData.AllowOverridingType = AllowSpreadingType;
               stampData.AllowOverridingRoad = AllowSpreadingRoad;
            }

            if (state.TryGetComponentData<ClaimableComponentOverridableData>(out var claimData)) 
            {
               claimData.Identifier = Identifier;
               claimData.StartingTeam = StartingTeam;
               claimData.IsClaimedFromStart = IsCurrentlyOwned;
               claimData.ViewRadius = ViewRadius;
               claimData.AllowChangesDuringGamePlay = AllowChangesDuringGamePlay;
               claimData.NoChangeClaimMode = NoChangeClaimMode;
            }

            // Build-site references still point at agnostic buildings; each is converted for the
            // chosen faction with the same table that picked the town's template.
            if (state.TryGetComponentData<HasBuildSitesComponentOverridableData>(out var hasBuildSitesData))
            {
               foreach (var buildSiteReference in hasBuildSitesData.InitialBuildingReferences)
               {
                  buildSiteReference.ConvertAgnostic(factionIndex, convertTownTable);
               }
            }

            if (state.TryGetComponentData<AttackableComponentOverridableData>(out var attackableData))
            {
               // ToList gives the state its own list, so later changes to this Triggers list do
               // not reach it; the trigger objects themselves are shared.
               attackableData.Triggers = Triggers.ToList();
               // -1 means no forced faction for the artwork.
               attackableData.ForcedFactionIndex = LockArtwork ? factionIndex : -1;
            }

            if (state.TryGetComponentData<TroopStorageComponentOverridableData>(out var troopStorageData))
            {
               // Any stored troops already in the format's data are replaced, not merged.
               troopStorageData.StoredTroops = new List<int>();

               foreach (var troopReference in Troops)
               {
                  // Each troop gets the town's team and is parented to this map entity. An
                  // AddTroopCommand response is then processed for it, and its id is recorded in
                  // storage.
                  var troop = (TroopState)adventureFacade.Troops.Create(troopReference);
                  troop.TeamId = teamId;
                  troop.SetParent(state.Id, TroopParentType.MapEntity);
                  commandProcessor.ProcessServerResponse(new AddTroopCommand.Response(troop));
                  troopStorageData.StoredTroops.Add(troop.Id);
               }
            }
            // The state is added only after all its component data has been patched.
            adventureFacade.MapEntities.AddState(state);
         }
      }

      /// <summary>
      /// Picks the faction in this order: the forced faction, then the owning team's faction, then
      /// a fallback from the terrain theme at the tile. Example: not forced, team faction 0 on a
      /// Snow tile gives 2; team -1 on an unlisted theme gives 1.
      /// </summary>
      private int GetFactionIndex(FactionReference forcedFaction, IServerAdventureFacade facade, int teamId, Vector2Int position)
      {
         if (forcedFaction.GetAsType() != FactionTypes.None)
         {
            return forcedFaction.FactionIndex;
         }

         int factionIndex = 0;

         // A team id of -1 skips the team lookup, leaving the index at 0 so the theme decides.
         if (teamId != -1)
         {
            factionIndex = facade.Teams.Get(teamId).FactionIndex;
         }

         // Zero counts as no faction, so it falls through to the theme mapping.
         if (factionIndex == 0)
         {
            factionIndex = facade.Level.GetTheme(position) switch
            {
               Theme.Tropical => 1,
               Theme.Snow => 2,
               Theme.Winter => 3,
               Theme.Summer => 4,
               _ => 1
            };
         }

         return factionIndex;
      }

      /// <summary>
      /// Builds a new format at the tile from the convert table's template for this faction and
      /// building type, with null passed for the constructor's fourth argument; Create adds
      /// components afterwards. The tile coordinates are cast to byte and the template to ushort,
      /// so they must fit 0–255 and 0–65535, or they wrap.
      /// </summary>
      public static MapEntityFormat GetFormatForTeam(int factionIndex, Vector2Int position, IConvertTownTable convertTownTable, ConvertTownBuildingType buildingType, string name)
      {
         var buildingTemplate = convertTownTable.GetBuilding(factionIndex, buildingType);
         
         return new MapEntityFormat((byte)position.x, (byte)position.y, (ushort)buildingTemplate, null, name);
      }
   }
}

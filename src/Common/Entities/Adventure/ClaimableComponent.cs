using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Editor blueprint for claimable buildings; supplies the default per-instance data and the
    /// shared faction reward table.
    /// </summary>
    public class ClaimableComponent : AbstractMapEntityComponentBlueprint
    {
        /// <summary>
        /// Holds information on how much resources, or what specific resources a commander and/or a team will get,
        /// when they claim or capture a town/building/etc.  
        /// </summary>
        [Serializable]
        public class RewardForFaction
        {
            /// <summary>
            /// Tier the reward applies to, so one faction can list several entries with different
            /// values per tier.
            /// </summary>
            public int BuildingTier;

            /// <summary>
            /// Indicates the percentage of resources the occupier should get each turn from the occupieé
            /// </summary>
            [Tooltip("Indicates the percentage of resources the occupier should get each turn from the occupieé")]
            [Range(0f,1f)]
            public float PercentageOfResources = 0.25f;

            /// <summary>
            /// If the percentage reward of a towns resources should include exotic resources or not.
            /// </summary>
            [Tooltip("If the percentage reward of a towns resources should include exotic resources or not.")]
            public bool IncludeExoticResources;

            /// <summary>
            /// The exact amount of resources the occupier should get each turn from the occupiee
            /// </summary>
            public IncomeDefinition Income;
            /// <summary>
            /// The bacteria the occupiee should get when the building is occupied
            /// </summary>
            public SerializableBacteriaDef Bacteria;
        }
        
        /// <summary>
        /// Links a faction index to its reward entries; several entries can exist, one per building
        /// tier.
        /// </summary>
        [Serializable]
        public class RewardForFactionMapping
        {
            public int FactionIndex; 
            public RewardForFaction[] Rewards;
        }

        [SerializeField]
        private string _soundKey;

        [SerializeField]
        private int _viewRadius = 2;
        
        [SerializeField]
        private List<RewardForFactionMapping> _factionRewardMappings;

        /// <summary>
        /// Fixed value the map editor uses to order this component's display.
        /// </summary>
        public override int MapEditorDisplayPriority => 998;

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // Both team ids start at -1, meaning no team, and the view radius is copied from the
            // blueprint field, which defaults to 2.
            return new ClaimableComponentOverridableData
            {
                Identifier = "",
                ClaimedTeamId = -1, 
                OriginalOwnerTeamId = -1,
                ViewRadius = _viewRadius, 
                AllowChangesDuringGamePlay = true,
                NoChangeClaimMode = NoChangeClaimMode.Nothing
            };
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new ClaimableComponentStaticData
            {
                SoundKey = _soundKey,
                Rewards = _factionRewardMappings
            };
        }

        
        public override Type ServerComponentType => typeof(ServerClaimableComponent);
        public override Type ClientComponentType => typeof(ClientClaimableComponent);
        public override Type AIComponentType => typeof(AIClaimableComponent);
        /// <summary>
        /// Fixed priority of 2 for this component type.
        /// </summary>
        public override int Priority => 2;
    }

    [Serializable]
    public class ClaimableComponentOverridableData : IMapEntityComponentOverridableData
    {
        /// <summary>
        /// Holds the starting team this component should have at the start of the GAME (use count to see if it's been saved, or set).
        /// In case of GlobalSetting.TeamBasedTowns == true, this is the team the player should start with. 
        /// In the case of == false, specific towns can be owned by distinct teams.
        /// </summary>
        [LevelEditor("LevelEditor/ClaimableComponentOverridableData/StartingTeam", false, ContentProfileType.Everything)]
        public StartingTeamInfo StartingTeam = new StartingTeamInfo();

        /// <summary>
        /// Is this building initially owned?
        /// </summary>
        [LevelEditor("LevelEditor/ClaimableComponentOverridableData/IsClaimedFromStart", false, ContentProfileType.Everything)]
        public bool IsClaimedFromStart = true;

        /// <summary>
        /// Can the status of the town be changed during game play?
        /// if true, the popup will have the option to change the status (disable if town is guarded).
        /// if false, this will be uninteractable and only shown as green or red at the start of a level.
        /// </summary>
        [LevelEditor("LevelEditor/ClaimableComponentOverridableData/AllowChangesDuringGamePlay", true,
            ContentProfileType.Everything)]
        public bool AllowChangesDuringGamePlay = true;

        /// <summary>
        /// Defines the ID of the team that has claimed this mapentity.
        /// </summary>
        public int ClaimedTeamId = -1;

        /// <summary>
        /// Holds the original owner of a town that has been set by a team.
        /// </summary>
        public int OriginalOwnerTeamId = -1; 
        /// <summary>
        /// The id of the team that should own the town at the end of current adventure round, it will be applied at the beginning of the next round.
        /// Note that client and server will change the status of the town, not the server, because we wouldn't get any animations/ui feedback if this is done by the server first. 
        /// </summary>
        public int IntendedOwnerTeamId = -1; 

        /// <summary>
        /// In what status is the claimable (e.g. is it unoccupied and ready for grabs?) (See MapEntityClaimState)
        /// </summary>
        public MapEntityClaimState Status = MapEntityClaimState.Claimed;

        /// <summary>
        /// In what "round" (actually contest) did the status of the claimable change?
        /// </summary>
        public int RoundWhenStatusChanged = -1;

        /// <summary>
        /// How much visual information does this map entity provide?
        /// </summary>
        [LevelEditor("LevelEditor/ClaimableComponentOverridableData/ViewRadius", false,
            ContentProfileType.Everything)]
        public int ViewRadius;

        /// <summary>
        /// Hidden in the level editor when AllowChangesDuringGamePlay is set, since the mode only
        /// matters for buildings that cannot change hands.
        /// </summary>
        [LevelEditor("LevelEditor/ClaimableComponentOverridableData/NoChangeClaimMode", true,
            ContentProfileType.Everything)]
        [LevelEditorHideIf(nameof(AllowChangesDuringGamePlay))]
        public NoChangeClaimMode NoChangeClaimMode;
        
        /// <summary>
        /// Building count recorded when the status last changed; it has no default, so it starts at
        /// 0.
        /// </summary>
        public int AmountOfBuildingsWhenStatusChanged;

        [LevelEditor("LevelEditor/Identifier", false, ContentProfileType.Everything)]
        public string Identifier;
    }
}

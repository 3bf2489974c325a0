/*
 * Shared serializable enums and structs used by map entities and their components: starting teams,
 * stamp layer data, building requirements, portrait settings, trigger and build-site types, camera
 * focus points, battle sides and small reference structs. Several enums declare aliases that share
 * the numeric value of another member, so an alias and its original compare equal and serialize as
 * the same number.
 */
using System;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Entities
{
#region TEAM
	[Serializable]
	public enum StartingTeamType
	{
		Unclaimed = 0,
		Player1,
		Player2,
		Player3,
		Player4,
		Player5,
		Player6,
		Player7,
		Player8,
		/// <summary>
		/// Alias of Unclaimed, so both are 0, while Player1 through Player8 take the values 1
		/// through 8.
		/// </summary>
		None = Unclaimed,
	}
	
#endregion

#region IMapEntityComponent

	[Serializable]
	public struct SerializedOverrideableData
	{
		public string AssemblyQualifiedName;
		public string Json;
	}

	[Serializable]
	public struct StampEntry
	{
		/// <summary>
		/// FormerlySerializedAs lets Unity load data saved under the old field name themeSprites
		/// into this field, so renaming it does not lose existing assets.
		/// </summary>
		[FormerlySerializedAs("themeSprites")] 
		public Sprite[] themeOverrideSprites;
		public StampSpecificEntry[] themes;
		public StampSpecificEntry[] types;
		public StampSpecificEntry[] water;
		public StampSpecificEntry[] decorations;
		public StampSpecificEntry[] standAloneDecorations;
		public StampSpecificEntry[] effects;
		public StampSpecificEntry[] roads;
	}

	[Serializable]
	public struct StampSpecificEntry
	{
		public string name;
		public Sprite[] sprites;
		public byte[] values;
		public bool[] blocking;
		public Fennelia.Cartography.CartographyValueUpdateMode mode;
		[LevelEditorShowIf("mode", Fennelia.Cartography.CartographyValueUpdateMode.Keep)]public byte[] modeData;
	}
#endregion

	[Serializable]
	public struct RequiredBuilding
	{
		public AdventureMapEntities entity;
		public int count;
		public int minLevel;
	}

	[Serializable]
	public struct PortraitSettings
	{
		public Sprite Portrait;
		public Vector2 PortraitPivot;
	}
}

namespace SongsOfConquest.Common.Entities.Adventure
{
#region SHARED COMPONENTS
    public interface IComponentTriggerEvents
    {
		Action<Server.ITriggerPayload> OnTrigger { get; set; }
    }
#endregion
#region ADVENTURE MAP ENTITIES

	[Serializable]
	public enum CommanderTriggerState
	{
		Disabled,
		Enabled,
	}

	[Serializable]
	public enum CommanderTriggerType
	{
		Area,
		PreBattle,
		PostBattle,
		PostDeath,
		/// <summary>
		/// AreaDistance is an alias of Area, so both are 0 and cannot be told apart once stored.
		/// </summary>
		AreaDistance = Area,
	}

	[Serializable]
	public enum BuildSiteSize
	{
		/// <summary>
		/// Values start at 1, so default(BuildSiteSize) is 0 and matches no named member.
		/// </summary>
		Small = 1,
		Medium = 2,
		Large = 3,
		SmallSettlement = 4,
		LargeSettlement = 5,
		Town = 6,
	}

	/// <summary>
	/// Normal is bit 0 (1) and Pillaged is bit 1 (2), so Preview (3) is not its own bit but equals
	/// Normal | Pillaged, and a HasFlag(Preview) check is true only when both bits are set.
	/// </summary>
	[Flags]
	public enum BuildingState
	{
		Normal = 1, 
		Pillaged = 1 << 1,
		Preview = 3,
	}

	public enum AISensorConsiderationType
	{
		BlockMovement,
	}

	public enum DestroyReason
	{
		Sell,
		Raze,
		None,
	}
	
	public enum BasedOnFactionComponentType
	{
		DependingOnGroundTheme,
		DependingOnOwningFaction,
	}
	
	public enum CameraFocusPointType
	{
		Close,
		Far,
		Near
	}

	public enum CameraFocusPointTargetType
	{
		None,
		Wielder,
		Point,
	}

	public enum BattleSide
	{
		/// <summary>
		/// Explicit values 10 and 20 leave default(BattleSide) at 0, which is neither side.
		/// </summary>
		Left_Attacker = 10,
		Right_Defender = 20,
	}

	public struct CanTriggerCommanderResult
	{
		public bool Success;
	}
	
	[Serializable]
    public struct BuildSiteDefinition
    {
        public Vector2Int LocalPosition;
        public BuildSiteSize Size;
        public int MinRequiredLevel;
    }

    public enum ConvertCommanderType
    {
        ActiveCommander,
        ActiveCommanderSpecific,
        OwnedCommanderSpecific,
        NotOwnedCommanderSpecific,
    }

    [Serializable]
    public struct HostileReference
    {
        public const string NoReference = "NoReference";

        public string name;
    }
    
    public enum HostileGrowthTriggerPercentType
    {
        Default,
        Custom,
        MultipliedDefault,
    }
    
    public struct AutoTriggerTeamData
    {
	    public int TeamId;
	    public int[] CommanderIds;
    }
    
    public enum AutoDestructType
    {
	    Rounds,
	    Turns,
	    PlayerRounds,
	    /// <summary>
	    /// NewRound aliases Rounds, so both are 0.
	    /// </summary>
	    NewRound = Rounds,
    }
    
    /// <summary>
    /// Byte-backed with Add at 0 and Set at 1, while Clear is set explicitly to 10.
    /// </summary>
    public enum AtmosphereTriggerDataType : byte
    {
	    Add,
	    Set,
	    Clear = 10,
    }

    public enum AtmosphereTriggerDataAffect : byte
    {
	    Default,
	    Overlay,
    }
    
    public enum CitySizes
	{
		SmallSettlement,
		LargeSettlement,
		Town
	}

    [Serializable]
	public struct ClaimableReference
	{
		public string identifier;
	}
#endregion
}

/*
 * Holds a whole adventure map as two serializable parts. Metadata carries settings, player counts,
 * win and lose conditions and per-team restrictions. Contents carries the entity list and one byte
 * per tile for each terrain layer. The width-and-height constructor allocates every layer at width
 * times height, while the parameterless one leaves the layer arrays null. Before writing, Contents
 * packs each layer into a compressed base64 string field; after reading, it unpacks those strings
 * back through the array properties, which also move data found in obsolete public fields into
 * their backing fields on first read.
 */
namespace SongsOfConquest.Common.Map
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Fennelia.AtmosphereNS;
    using Fennelia.Sound;
    using Fennelia.Utilities;
    using SongsOfConquest.Adventure.Map;
    using SongsOfConquest.Common.Adventure;
    using SongsOfConquest.Common.Adventure.Map;
    using SongsOfConquest.Common.Ai;
    using SongsOfConquest.Common.Entities;
    using SongsOfConquest.Common.Gamestate;
    using SongsOfConquest.Common.Lobby;
    using SongsOfConquest.Server.Adventure.Map.Provider;
    using UnityEngine;

    /// <summary>
    /// Metadata and Contents are created by field initializers, so both exist after either
    /// constructor runs.
    /// </summary>
    [Serializable]
    public class MapFormat
    {
        public AdventureMapMetadata Metadata = new AdventureMapMetadata();
        public AdventureMapContents Contents = new AdventureMapContents();

        public MapFormat()
        {
        }

        /// <summary>
        /// Every layer gets width * height zeroed bytes, so a 64 by 48 map gets 3072 bytes per
        /// layer. A negative product, such as -1 by 10, makes array creation throw
        /// OverflowException.
        /// </summary>
        public MapFormat(int width, int height)
        {
            this.Metadata.Size = new Vector2Int(width, height);
            int size = width * height;
            this.Contents.ThemesArray = new byte[size];
            this.Contents.TypesArray = new byte[size];
            this.Contents.CustomTypesArray = new byte[size];
            this.Contents.ElevationsArray = new byte[size];
            this.Contents.DecorationsArray = new byte[size];
            this.Contents.EffectsArray = new byte[size];
            this.Contents.WaterArray = new byte[size];
            this.Contents.StandaloneDecorationsArray = new byte[size];
            this.Contents.VariationsArray = new byte[size];
            this.Contents.RoadsArray = new byte[size];
            this.Contents.BridgesArray = new byte[size];
            this.Contents.MapEntities = new List<MapEntityFormat>();
        }

        /// <summary>
        /// Implements ISerializationCallbackReceiver, so the serializer calls OnBeforeSerialize
        /// before writing and OnAfterDeserialize after reading. The layers live in private backing
        /// fields without SerializeField and reach storage through the string fields.
        /// </summary>
        [Serializable]
        public class AdventureMapContents : ISerializationCallbackReceiver
        {
            /// <summary>
            /// StartingResources and MapEntities are not tile layers; they are serialized directly
            /// and take no part in the pack and unpack callbacks.
            /// </summary>
            public TeamResourcesState StartingResources = new TeamResourcesState();
            public List<MapEntityFormat> MapEntities = new List<MapEntityFormat>();

            /// <summary>
            /// Packed, compressed base64 form of each layer, written in OnBeforeSerialize and read
            /// in OnAfterDeserialize; SerializeField makes Unity serialize these private strings.
            /// </summary>
            [UnityEngine.SerializeField]
            string _serializedTheme = null;
            
            [UnityEngine.SerializeField]
            string _serializedTypes = null;
            
            [UnityEngine.SerializeField]
            string _serializedCustomTypes = null;


            [UnityEngine.SerializeField]
            string _serializedElevations = null;

            [UnityEngine.SerializeField]
            string _serializedDecorations = null;

            [UnityEngine.SerializeField]
            string _serializedEffects = null;

            [UnityEngine.SerializeField]
            string _serializedWater = null;

            [UnityEngine.SerializeField]
            string _serializedStandaloneDecorations = null;

            [UnityEngine.SerializeField]
            string _serializedVariations = null;

            [UnityEngine.SerializeField]
            string _serializedRoads = null;

            [UnityEngine.SerializeField]
            string _serializedBridges = null;

            /// <summary>
            /// The obsolete public layer fields are still public, so data stored in them is loaded.
            /// Each matching Array property moves that data into its backing field on first read
            /// and then clears the obsolete field.
            /// </summary>
            [Obsolete("Use ThemesArray instead")]
            public byte[] Themes;
            
            [Obsolete("Use TypesArray instead")]
            public byte[] Types;

            [Obsolete("Use ElevationsArray instead")]
            public byte[] Elevations;
            
            [Obsolete("Use DecorationsArray instead")]
            public byte[] Decorations;
            
            [Obsolete("Use EffectsArray instead")]
            public byte[] Effects;
            
            [Obsolete("Use WaterArray instead")]
            public byte[] Water;

            [Obsolete("Use StandaloneDecorationsArray instead")]
            public byte[] StandaloneDecorations;

            [Obsolete("Use VariationsArray instead")]
            public byte[] Variations;

            [Obsolete("Use RoadsArray instead")]
            public byte[] Roads;

            [Obsolete("Use BridgesArray instead")]
            public byte[] Bridges;

            byte[] _themes;
            byte[] _types;
            byte[] _customTypes;
            byte[] _elevations;
            byte[] _decorations;
            byte[] _effects;
            byte[] _water;
            byte[] _standaloneDecorations;
            byte[] _variations;
            byte[] _roads;
            byte[] _bridges;

            /// <summary>
            /// Reading has a side effect: a non-empty Themes array is moved into _themes and Themes
            /// is set to null, so the move happens once and later reads return _themes. An empty
            /// Themes array is ignored and leaves _themes unchanged.
            /// </summary>
            public byte[] ThemesArray
            {
                get
                {
                    if (Themes != null && Themes.Length > 0)
                    {
                        _themes = Themes;
                        Themes = null;
                    }

                    return _themes;
                }
                // Clearing Themes here stops a value assigned through the setter from being
                // replaced by an older Themes array on the next read.
                set
                {
                    _themes = value;
                    Themes = null;
                }
            }
            
            /// <summary>
            /// Follows the same move-on-read and clear-on-write rule as ThemesArray, using Types.
            /// </summary>
            public byte[] TypesArray
            {
                get
                {
                    if (Types != null && Types.Length > 0)
                    {
                        _types = Types;
                        Types = null;
                    }

                    return _types;
                }
                set 
                { 
                    _types = value;
                    Types = null;
                }
            }
            
            /// <summary>
            /// Plain property with no obsolete counterpart, so nothing is moved on read.
            /// </summary>
            public byte[] CustomTypesArray
            {
                get { return _customTypes; }
                set { _customTypes = value; }
            }

            /// <summary>
            /// This property and the other Array properties below follow the same rule as
            /// ThemesArray, each with its own obsolete field.
            /// </summary>
            public byte[] ElevationsArray
            {
                get
                {
                    if (Elevations != null && Elevations.Length > 0)
                    {
                        _elevations = Elevations;
                        Elevations = null;
                    }

                    return _elevations;
                }
                set 
                { 
                    _elevations = value;
                    Elevations = null;
                }
            }

            public byte[] DecorationsArray
            {
                get
                {
                    if (Decorations != null && Decorations.Length > 0)
                    {
                        _decorations = Decorations;
                        Decorations = null;
                    }

                    return _decorations;
                }
                set 
                { 
                    _decorations = value;
                    Decorations = null;
                }
            }

            public byte[] EffectsArray
            {
                get
                {
                    if (Effects != null && Effects.Length > 0)
                    {
                        _effects = Effects;
                        Effects = null;
                    }

                    return _effects;
                }
                set 
                { 
                    _effects = value;
                    Effects = null;
                }
            }

            public byte[] WaterArray
            {
                get
                {
                    if (Water != null && Water.Length > 0)
                    {
                        _water = Water;
                        Water = null;
                    }

                    return _water;
                }
                set 
                { 
                    _water = value;
                    Water = null;
                }
            }

            public byte[] StandaloneDecorationsArray
            {
                get
                {
                    if (StandaloneDecorations != null && StandaloneDecorations.Length > 0)
                    {
                        _standaloneDecorations = StandaloneDecorations;
                        StandaloneDecorations = null;
                    }

                    return _standaloneDecorations;
                }
                set 
                { 
                    _standaloneDecorations = value;
                    StandaloneDecorations = null;
                }
            }

            public byte[] VariationsArray
            {
                get
                {
                    if (Variations != null && Variations.Length > 0)
                    {
                        _variations = Variations;
                        Variations = null;
                    }

                    return _variations;
                }
                set 
                { 
                    _variations = value;
                    Variations = null;
                }
            }

            public byte[] RoadsArray
            {
                get
                {
                    if (Roads != null && Roads.Length > 0)
                    {
                        _roads = Roads;
                        Roads = null;
                    }

                    return _roads;
                }
                set 
                { 
                    _roads = value;
                    Roads = null;
                }
            }

            public byte[] BridgesArray
            {
                get
                {
                    if (Bridges != null && Bridges.Length > 0)
                    {
                        _bridges = Bridges;
                        Bridges = null;
                    }

                    return _bridges;
                }
                set 
                { 
                    _bridges = value;
                    Bridges = null;
                }
            }

            /// <summary>
            /// Combines two layers into a signed height: a tile with any non-zero water byte sits
            /// two below its elevation byte. A null or too-short array counts as 0, so elevation 5
            /// with water 1 gives 3, and elevation 0 with water gives -2. The int result is cast
            /// unchecked to sbyte, so an elevation byte of 200 gives -56. A negative index passes
            /// the length checks and throws on access when the array is not null.
            /// </summary>
            public sbyte GetElevation(int index)
            {
                var water = this.WaterArray == null || this.WaterArray.Length <= index ? 0 : this.WaterArray[index];
                var elevation = this.ElevationsArray == null || this.ElevationsArray.Length <= index ? 0 : this.ElevationsArray[index];
                return (sbyte)(elevation - (water > 0 ? 2 : 0));
            }

            /// <summary>
            /// Reads each layer through its property, so data in an obsolete field is moved into
            /// the backing field before packing and is written only in packed form.
            /// </summary>
            public void OnBeforeSerialize()
            {
                this._serializedTheme = this.ThemesArray.PackAndCompressToBase64();
                this._serializedTypes = this.TypesArray.PackAndCompressToBase64();
                this._serializedCustomTypes = this.CustomTypesArray.PackAndCompressToBase64();
                this._serializedElevations = this.ElevationsArray.PackAndCompressToBase64();
                this._serializedDecorations = this.DecorationsArray.PackAndCompressToBase64();
                this._serializedEffects = this.EffectsArray.PackAndCompressToBase64();
                this._serializedWater = this.WaterArray.PackAndCompressToBase64();
                this._serializedStandaloneDecorations = this.StandaloneDecorationsArray.PackAndCompressToBase64();
                this._serializedVariations = this.VariationsArray.PackAndCompressToBase64();
                this._serializedRoads = this.RoadsArray.PackAndCompressToBase64();
                this._serializedBridges = this.BridgesArray.PackAndCompressToBase64();
            }

            /// <summary>
            /// Assigns through the property setters, which also clear the obsolete fields, so a
            /// packed string wins over an obsolete array loaded at the same time. A null or empty
            /// string skips its layer and leaves any obsolete-field data to be moved on first read.
            /// </summary>
            public void OnAfterDeserialize()
            {
                if (!string.IsNullOrEmpty(this._serializedTheme)) this.ThemesArray = this._serializedTheme.UnpackAndDecompressFromBase64();
                if (!string.IsNullOrEmpty(this._serializedTypes)) this.TypesArray = this._serializedTypes.UnpackAndDecompressFromBase64();
                if (!string.IsNullOrEmpty(this._serializedCustomTypes)) this.CustomTypesArray = this._serializedCustomTypes.UnpackAndDecompressFromBase64();
                if (!string.IsNullOrEmpty(this._serializedElevations)) this.ElevationsArray = this._serializedElevations.UnpackAndDecompressFromBase64();
                if (!string.IsNullOrEmpty(this._serializedDecorations)) this.DecorationsArray = this._serializedDecorations.UnpackAndDecompressFromBase64();
                if (!string.IsNullOrEmpty(this._serializedEffects)) this.EffectsArray = this._serializedEffects.UnpackAndDecompressFromBase64();
                if (!string.IsNullOrEmpty(this._serializedWater)) this.WaterArray = this._serializedWater.UnpackAndDecompressFromBase64();
                if (!string.IsNullOrEmpty(this._serializedStandaloneDecorations)) this.StandaloneDecorationsArray = this._serializedStandaloneDecorations.UnpackAndDecompressFromBase64();
                if (!string.IsNullOrEmpty(this._serializedVariations)) this.VariationsArray = this._serializedVariations.UnpackAndDecompressFromBase64();
                if (!string.IsNullOrEmpty(this._serializedRoads)) this.RoadsArray = this._serializedRoads.UnpackAndDecompressFromBase64();
                if (!string.IsNullOrEmpty(this._serializedBridges)) this.BridgesArray = this._serializedBridges.UnpackAndDecompressFromBase64();
            }
        }

        [Serializable]
        public class AdventureMapMetadata
        {
            public string ApplicationVersion;
            public string PathName;
            public string Name;
            public string Description;
            public string Info;
            public bool IsRandomlyGenerated;
            public Vector2Int Size;
            public LevelType Type;
            /// <summary>
            /// Players defaults to 8 and serves as the fallback in both count methods below
            /// whenever HumanPlayers is 0.
            /// </summary>
            [Obsolete("Use HumanPlayers and AIPlayers instead. GetTotalPlayerCount() or GetHumanPlayerCount()")]
            public int Players = 8;
            public int HumanPlayers;
            public int AIPlayers;
            public HostileGrowthSpeed HostileGrowthPercentage = HostileGrowthSpeed.Normal;
            public AdventureMapFormatImage Image;
            public string CustomWinText;
            public string CustomLoseText;
            public bool BanModdedWielders;
            [Adventure]
            public MusicType TypeOfMusic;
            public RandomMapGeneratorLayoutContainer[] Layouts;

            /// <summary>
            /// When HumanPlayers is 0 this returns Players and ignores AIPlayers; otherwise it
            /// returns humans plus AI, so 2 humans and 3 AI give 5.
            /// </summary>
            public int GetTotalPlayerCount()
            {
                if (HumanPlayers == 0)
                {
                    return Players;
                }
                return HumanPlayers + AIPlayers;
            }

            /// <summary>
            /// Uses the same fallback, so with HumanPlayers 0 this returns Players, the total count
            /// field, rather than a separate human count.
            /// </summary>
            public int GetHumanPlayerCount()
            {
                if (HumanPlayers == 0)
                {
                    return Players;
                }
                return HumanPlayers;
            }

            /// <summary>
            /// Cache of wrappers built from CustomRandomEvents; NonSerialized keeps it out of
            /// stored data, and GetCustomRandomEvents also handles it being null.
            /// </summary>
            [NonSerialized]
            private List<IRandomEventDefinition> _customRandomEventDefinitions = new List<IRandomEventDefinition>();

            public List<IRandomEventDefinition> GetCustomRandomEvents()
            {
                // The cache is rebuilt when it is null or when its count differs from
                // CustomRandomEvents. Only the count is compared, so replacing an entry without
                // changing the count returns the existing wrappers.
                if (_customRandomEventDefinitions == null || _customRandomEventDefinitions.Count != CustomRandomEvents.Count)
                {
                    _customRandomEventDefinitions = CustomRandomEvents.Select(x => (IRandomEventDefinition)new CustomRandomEventDefinition(x)).ToList();
                }
                return _customRandomEventDefinitions;
            }

            /// <summary>
            /// Starts with one slot, holding the element type's default value until set.
            /// </summary>
            public AdventureWinCondition[] WinConditions = new AdventureWinCondition[1];

            /// <summary>
            /// One team's lose rule. The editor attributes tie Commander to the CommanderCantDie
            /// type and Round to WinBeforeRound, and hide Team.
            /// </summary>
            [Serializable]
            public class LoseCondition
            {
                public LoseConditionType Type;

                [LevelEditorShowIf("Type", LoseConditionType.CommanderCantDie)]
                public CommanderReference Commander;

                [LevelEditorShowIf("Type", LoseConditionType.WinBeforeRound)]
                public int Round;

                [LevelEditorHide]
                public int Team;
            }

            /// <summary>
            /// Eight defaults, one for each team index from 0 to 7, each of type Default.
            /// </summary>
            public MapFormat.AdventureMapMetadata.LoseCondition[] LoseConditionDefinitions = new MapFormat.AdventureMapMetadata.LoseCondition[8] {
                new MapFormat.AdventureMapMetadata.LoseCondition() { Team = 0, Type = LoseConditionType.Default },
                new MapFormat.AdventureMapMetadata.LoseCondition() { Team = 1, Type = LoseConditionType.Default },
                new MapFormat.AdventureMapMetadata.LoseCondition() { Team = 2, Type = LoseConditionType.Default },
                new MapFormat.AdventureMapMetadata.LoseCondition() { Team = 3, Type = LoseConditionType.Default },
                new MapFormat.AdventureMapMetadata.LoseCondition() { Team = 4, Type = LoseConditionType.Default },
                new MapFormat.AdventureMapMetadata.LoseCondition() { Team = 5, Type = LoseConditionType.Default },
                new MapFormat.AdventureMapMetadata.LoseCondition() { Team = 6, Type = LoseConditionType.Default },
                new MapFormat.AdventureMapMetadata.LoseCondition() { Team = 7, Type = LoseConditionType.Default }
            };

            /// <summary>
            /// This class and the other Forced and Banned classes below each pair a team index with
            /// one setting; the matching arrays further down hold them and start empty.
            /// </summary>
            [Serializable]
            public class ForcedFaction
            {
                public ForcedFaction(int team, FactionReference faction)
                {
                    Team = team;
                    Faction = faction;
                }

                public int Team;
                public FactionReference Faction;
            }

            [Serializable]
            public class ForcedTeamColor
            {
                public ForcedTeamColor(int team, TeamColor color)
                {
                    Team = team;
                    Color = color;
                }

                public int Team;
                public TeamColor Color;
            }

            [Serializable]
            public class ForcedName
            {
                public ForcedName(int team, string name)
                {
                    Team = team;
                    Name = name;
                }

                public int Team;
                public string Name;
            }

            [Serializable]
            public class ForcedAi
            {
                public ForcedAi(int team, bool isForced)
                {
                    Team = team;
                    IsForced = isForced;
                }

                public int Team;
                public bool IsForced;
                /// <summary>
                /// ForceMode starts false and Difficulty starts at Fair, whether the object is
                /// built through the constructor or the field initializers.
                /// </summary>
                public bool ForceMode;
                public AiDifficulty Difficulty = AiDifficulty.Fair;
            }

            [Serializable]
            public class ForcedPartnership
            {
                public ForcedPartnership(int team, ForcedPartnershipSetting partnership)
                {
                    Team = team;
                    Partnership = partnership;
                }

                public int Team;
                public ForcedPartnershipSetting Partnership;
            }

            [Serializable]
            public class BannedBuilding
            {
                public BannedBuilding(int team, AdventureMapEntities building, int level)
                {
                    Team = team;
                    Building = building;
                    Level = level;
                }

                public int Team;
                public AdventureMapEntities Building;
                public int Level;
            }

            [Serializable]
            public class BannedSkill
            {
                public BannedSkill(int team, SkillTypes skill)
                {
                    Team = team;
                    Skill = skill;
                }

                public int Team;
                public SkillTypes Skill;
            }

            [Serializable]
            public class BannedCommander
            {
                public BannedCommander(int team, CommanderReference reference)
                {
                    Team = team;
                    Reference = reference;
                }

                public int Team;
                public CommanderReference Reference;
            }

            [Serializable]
            public class BannedResearchEntry
            {
                public BannedResearchEntry(int team, ResearchTypes research)
                {
                    Team = team;
                    this.Research = research;
                }

                public int Team;
                public ResearchTypes Research;
            }

            /// <summary>
            /// Shared by CommanderLevelLimits, CommanderCountLimits and CommanderReviveLimits,
            /// which each store one limit per team in the same shape.
            /// </summary>
            [Serializable]
            public class CommanderLimit
            {
                public CommanderLimit(int team, int limit)
                {
                    Team = team;
                    Limit = limit;
                }

                public int Team;
                public int Limit;
            }

            /// <summary>
            /// The default and current conditions start at time 1 with rain, wind and thunder at 0;
            /// offset and overlay use the four-argument constructor with all zeros.
            /// </summary>
            public AtmosphereCondition DefaultAtmosphereCondition = new AtmosphereCondition { time = 1f, rain = 0f, wind = 0f, thunder = 0f };
            public AtmosphereCondition AtmosphereCondition = new AtmosphereCondition { time = 1f, rain = 0f, wind = 0f, thunder = 0f };
            public AtmosphereCondition AtmosphereOffsetCondition = new AtmosphereCondition(0, 0, 0, 0);
            public AtmosphereCondition AtmosphereOverlayCondition = new AtmosphereCondition(0, 0, 0, 0);

            public bool RandomEventsEnabled = true;
            public bool ShowFullTroopRosterInTowns = true;
            public bool FightOrFlightFleeingEnabled = true;
            public bool FightOrFlightJoiningEnabled = true;

            /// <summary>
            /// Array.Empty gives each of these lists a zero-length array rather than null at
            /// construction.
            /// </summary>
            public CommanderLimit[] CommanderLevelLimits = Array.Empty<CommanderLimit>();
            
            public CommanderLimit[] CommanderCountLimits = Array.Empty<CommanderLimit>();

            public CommanderLimit[] CommanderReviveLimits = Array.Empty<CommanderLimit>();

            public ForcedFaction[] ForcedFactions = Array.Empty<ForcedFaction>();

            public ForcedTeamColor[] ForcedTeamColors = Array.Empty<ForcedTeamColor>();

            public ForcedName[] ForcedNames = Array.Empty<ForcedName>();

            public ForcedAi[] ForcedAis = Array.Empty<ForcedAi>();

            public ForcedPartnership[] ForcedPartnerships = Array.Empty<ForcedPartnership>();

            public BannedBuilding[] BannedBuildings = Array.Empty<BannedBuilding>();

            public BannedCommander[] BannedCommanders = Array.Empty<BannedCommander>();

            public BannedResearchEntry[] BannedResearch = Array.Empty<BannedResearchEntry>();

            public BannedSkill[] BannedSkills = Array.Empty<BannedSkill>();

            /// <summary>
            /// Source data for GetCustomRandomEvents, which wraps each entry in a
            /// CustomRandomEventDefinition.
            /// </summary>
            public List<RandomEventDefinitionData> CustomRandomEvents = new List<RandomEventDefinitionData>();

            public CommanderReference[] TeamStartingWielders = Array.Empty<CommanderReference>();

            public QuickPlaySettings QuickPlaySettings = new QuickPlaySettings();

            /// <summary>
            /// SeedOffset starts at zero, GameConfig at an empty string rather than null, and
            /// MapTags with one slot holding the element type's default.
            /// </summary>
            public Vector2Int SeedOffset = Vector2Int.zero;

            public string GameConfig = string.Empty;

            public MapTag[] MapTags = new MapTag[1];
        }
    }

    /// <summary>
    /// Holds only Metadata and has no Contents member, so serializing it writes map settings
    /// without tile layers or entities.
    /// </summary>
    [Serializable]
    public class MapFormatMetadataOnly
    {
        public MapFormat.AdventureMapMetadata Metadata = new MapFormat.AdventureMapMetadata();

        /// <summary>
        /// Sets only Size, because there are no layer arrays to allocate, unlike in MapFormat's
        /// sized constructor.
        /// </summary>
        public MapFormatMetadataOnly(int width, int height)
        {
            this.Metadata.Size = new Vector2Int(width, height);
        }
    }
}

/*
 * Serializable lobby model. LobbyState holds the lobby phase, the map and its settings, the
 * starting locations, the handshake fields and the teams. At runtime the teams live in an
 * interface-typed list, which is copied to a concrete list only around Unity serialization.
 * LobbyTeamState holds one slot's faction, AI, name, partnership and readiness. It keeps a copy of
 * its player settings as they were deserialized. LobbyPlayerSettings holds the economy multipliers
 * and starting resources, which can be filled in from an AI difficulty.
 */
namespace SongsOfConquest.Common.Lobby {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using SongsOfConquest.Common.Ai;
	using SongsOfConquest.Common.Economy;
	using static SongsOfConquest.Common.Map.MapFormat;
	using SongsOfConquest.Server.Adventure.Map.Provider;

	[Serializable]
	public class LobbyState : ILobbyState, ISerializationCallbackReceiver {
		[SerializeField] private LobbyStateType _type;
		[SerializeField] private AdventureMapMetadata _currentMap;
		/// <summary>
		/// The concrete mirror that Unity serializes. It is filled only in OnBeforeSerialize and
		/// read only in OnAfterDeserialize.
		/// </summary>
		[SerializeField] private List<LobbyTeamState> _teamsSerializable = new List<LobbyTeamState>();
		[SerializeField] private MapProviderData _currentMapProviderData;
		[SerializeField] private SaveGameMetadata _loadedMetaData;
		[SerializeField] private MapSettings _mapSettings = new MapSettings();
		[SerializeField] private List<MiniMapPreviewStartingLocation> _startingLocations = new List<MiniMapPreviewStartingLocation>();
		[SerializeField] private LobbyHandshakeState _handshakeState;
		[SerializeField] private int _handshakingClient = -1;

		/// <summary>
		/// The runtime list. It is not serialized and is rebuilt from _teamsSerializable after each
		/// deserialization.
		/// </summary>
		private List<ILobbyTeamState> _teams = new List<ILobbyTeamState>();
		
		/// <summary>
		/// Returns the live list, and with no setter the same instance is kept. Changes callers
		/// make in place are what gets serialized.
		/// </summary>
		public List<ILobbyTeamState> Teams {
			get {
				return _teams;
			}
		}

		public LobbyStateType Type {
			get {
				return _type;
			}
			set {
				_type = value;
			}
		}

		public AdventureMapMetadata CurrentMap {
			get {
				return _currentMap;
			}
			set {
				_currentMap = value;
			}
		}
		public MapSettings MapSettings {
			get {
				return _mapSettings;
			}
			set {
				_mapSettings = value;
			}
		}
		public MapProviderData CurrentMapProviderData {
			get {
				return _currentMapProviderData;
			}
			set {
				// Setting provider data while Type is Loading throws, so it must be set before
				// Type is switched to Loading.
				if (_type == LobbyStateType.Loading) {
					throw new InvalidOperationException("Cannot set current map provider data when loading a save!");
				}
				_currentMapProviderData = value;
			}
		}

		public SaveGameMetadata LoadedMetaData {
			get {
				return _loadedMetaData;
			}
			set {
				_loadedMetaData = value;
			}
		}

		public List<MiniMapPreviewStartingLocation> StartingLocations {
			get {
				return _startingLocations;
			}
			set {
				_startingLocations = value;
			}
		}

		public LobbyHandshakeState HandshakeState {
			get {
				return _handshakeState;
			}
			set {
				_handshakeState = value;
			}
		}

		public int HandshakingClient {
			get {
				return _handshakingClient;
			}
			set {
				_handshakingClient = value;
			}
		}

		public void OnBeforeSerialize() {
			_teamsSerializable.Clear();
			// Every entry in _teams must be a LobbyTeamState, otherwise the cast throws during
			// serialization.
			_teamsSerializable.AddRange(_teams.Cast<LobbyTeamState>());
		}

		public void OnAfterDeserialize() {
			_teams.Clear();
			_teams.AddRange(_teamsSerializable);
		}
	}

    [Serializable]
	public class LobbyTeamState : ILobbyTeamState, ISerializationCallbackReceiver {
		[SerializeField] private int _factionIndex = 1;
		[SerializeField] private int _id;
		[SerializeField] private AiMode _aiMode;
		[SerializeField] private AiDifficulty _aiDifficulty = AiDifficulty.Fair;
		[SerializeField] private string _name = "Empty";
		[SerializeField] private bool _isAlive = true;
		[SerializeField] private bool _isReadyToStart;
		[SerializeField] private int _partnershipIndex;
		[SerializeField] private bool _isColorForced;
		[SerializeField] private CommanderReference _startingCommander = CommanderReference.Random;
		[SerializeField] private LobbyPlayerSettings _aiPlayerSettings = new LobbyPlayerSettings();

		/// <summary>
		/// Not serialized. It is rebuilt after each deserialization as a copy of the deserialized
		/// settings, and it otherwise starts with default values.
		/// </summary>
		private LobbyPlayerSettings _originalPlayerSettings = new LobbyPlayerSettings();

		public void OnBeforeSerialize() {
		}

		public void OnAfterDeserialize() {
			// Copies the settings that were just restored. The StartingResources array ends up
			// shared between both objects, not duplicated.
			_originalPlayerSettings.CopyFrom(_aiPlayerSettings);
		}

		public int Id {
			get {
				return _id;
			}
			set {
				_id = value;
			}
		}

		public int FactionIndex {
			get {
				return _factionIndex;
			}
			set {
				_factionIndex = value;
			}
		}

		public AiMode AiMode {
			get {
				return _aiMode;
			}
			set {
				_aiMode = value;
			}
		}

		public AiDifficulty AiDifficulty {
			get {
				return _aiDifficulty;
			}
			set {
				_aiDifficulty = value;
			}
		}

		public string StoredName {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}

		public int PartnershipIndex {
			get {
				return _partnershipIndex;
			}
			set {
				_partnershipIndex = value;
			}
		}

		public bool IsColorForced {
			get {
				return _isColorForced;
			}
			set {
				_isColorForced = value;
			}
		}

		/// <summary>
		/// Backed by the serialized _aiPlayerSettings field.
		/// </summary>
		public LobbyPlayerSettings PlayerSettings {
			get {
				return _aiPlayerSettings;
			}
			set {
				_aiPlayerSettings = value;
			}
		}

		public LobbyPlayerSettings OriginalPlayerSettings {
			get {
				return _originalPlayerSettings;
			}
		}

		public bool IsReadyToStart {
			get {
				// A team with AI on always reads as ready. The setter writes only the stored flag,
				// which takes effect once AI is Off.
				return AiMode != AiMode.Off || _isReadyToStart;
			}
			set {
				_isReadyToStart = value;
			}
		}

		public bool IsAlive {
			get {
				return _isAlive;
			}
			set {
				_isAlive = value;
			}
		}

		public CommanderReference StartingCommander {
			get {
				return _startingCommander;
			}
			set {
				_startingCommander = value;
			}
		}
	}

    [Serializable]
	public class LobbyPlayerSettings {
		/// <summary>
		/// Faction index meaning "no faction picked, random at start"; computer teams begin with it.
		/// </summary>
		public const int FactionIndexRandom = (int)FactionTypes.NEUTRAL_FACTION_INDEX;

		//marketplace
		public bool StartWithMarketplace;

		//income
		public float IncomeMultiple = 1.0f;
		//populationGrowth
		public float TroopProductionMultiple = 1.0f;
		//xpIncome
		public float XPBonusMultiple = 1.0f;
		//starting resources
		public Resource[] StartingResources = new Resource[Enum.GetValues(typeof(ResourceType)).Length];

		public LobbyPlayerSettings() {
			foreach (ResourceType type in Enum.GetValues(typeof(ResourceType))) {
				StartingResources[(int)type] = new Resource(type, 0);
			}
		}

		/// <summary>
		/// Each multiplier must lie within ±0.001 of 1 and the marketplace must be off. For
		/// example, 1.0005 counts as default and 1.01 does not. Starting resources are not checked.
		/// </summary>
		public bool IsDefaultSetting {
			get {
				return (IncomeMultiple < 1.001f &&
					IncomeMultiple > 0.999f &&
					TroopProductionMultiple < 1.001f &&
					TroopProductionMultiple > 0.999f &&
					XPBonusMultiple < 1.001f &&
					XPBonusMultiple > 0.999f &&
					!StartWithMarketplace);
			}
		}

		/// <summary>
		/// Overwrites all five fields, replacing StartingResources with the array the difficulty
		/// settings return.
		/// </summary>
		public void SetFromAiDifficulty(IAiAdventureDifficultySettings adventureDifficultySettings, AiDifficulty difficulty) {
			IncomeMultiple = adventureDifficultySettings.GetIncomeMultiplier(difficulty);
			TroopProductionMultiple = adventureDifficultySettings.GetTroopProductionMultiplier(difficulty);
			XPBonusMultiple = adventureDifficultySettings.GetXPMultiplier(difficulty);
			StartWithMarketplace = adventureDifficultySettings.HasExtraMarketplace(difficulty);
			StartingResources = adventureDifficultySettings.GetStartingResources(difficulty);
		}

		/// <summary>
		/// Copies the multipliers and the marketplace flag by value, but assigns the same
		/// StartingResources array. Changing an element afterwards affects both objects.
		/// </summary>
		public void CopyFrom(LobbyPlayerSettings otherSettings) {
			IncomeMultiple = otherSettings.IncomeMultiple;
			TroopProductionMultiple = otherSettings.TroopProductionMultiple;
			XPBonusMultiple = otherSettings.XPBonusMultiple;
			StartWithMarketplace = otherSettings.StartWithMarketplace;
			StartingResources = otherSettings.StartingResources;
		}
	}
}

/*
 * Lists, picks and loads built-in levels stored as compressed JSON text assets under Resources, in
 * folders by level type and then content profile. Listing goes through the data loader one profile
 * at a time, and GetAll extends it across the profiles a profile includes; the filtering and
 * random-pick methods build on those lists. Loading resolves a name to its Resources path with
 * GetInternalEditorSavePath, decompresses the asset bytes, deserializes them, stamps the metadata
 * path name and, by default, runs the compatibility manager. Random battle selection comes in
 * time-seeded, unseeded, explicit-list and position-seeded forms, the last with fallbacks.
 */
using SongsOfConquest.Client.Settings;
using System.IO;
using System.Linq;
using UnityEngine;
using Fennelia.Utilities;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
	public class InternalLevelSerializer : IInternalLevelSerializer
	{
		private Fennelia.Utilities.IDataLoader _dataLoader;
		private Fennelia.Utilities.ICompressionUtility _compressionUtility;
		private Fennelia.Utilities.IJsonSerializer _jsonSerializer;
		private readonly IMapCompatibilityManager _mapCompatibilityManager;

		public InternalLevelSerializer(
			IDataLoader dataLoader,
			ICompressionUtility compressionUtility,
			IJsonSerializer jsonSerializer,
			IMapCompatibilityManager mapCompatibilityManager)
		{
			_dataLoader = dataLoader;
			_compressionUtility = compressionUtility;
			_jsonSerializer = jsonSerializer;
			_mapCompatibilityManager = mapCompatibilityManager;
		}

		/// <summary>
		/// Resources-relative root; Resources paths are written without a file extension.
		/// </summary>
		private const string _internalLevelPath = "Levels/";
		/// <summary>
		/// Root under Application.dataPath used only to build the full on-disk path, which is where
		/// the .bytes extension is added.
		/// </summary>
		private const string _editorSaveLevelPath = "Resources/Levels/";

		public string[] GetAll(LevelType type, ContentProfileType contentProfile)
		{
			// Concatenates the per-profile lists for every profile the given one includes; a name
			// found in more than one profile appears more than once.
			return contentProfile
				.GetAllIncludedTypes()
				.SelectMany(cp =>
				{
					return GetExclusiveToProfile(type, cp);
				})
				.ToArray();
		}

		/// <summary>
		/// Returns only the maps of the given profile, not those of the profiles it includes.
		/// </summary>
		public string[] GetExclusiveToProfile(LevelType type, ContentProfileType contentProfile)
		{
			// Returns the names of the text assets found directly in Levels/{type}/{profile}.
			return _dataLoader
				.LoadAll<TextAsset>($"{_internalLevelPath}{type}/{contentProfile}")
				.Select(x => x.name)
				.ToArray();
		}

		public string[] GetAllContaining(LevelType type, ContentProfileType contentProfile, string value)
		{
			// Matching ignores case because both sides are lowered; an empty value matches every
			// name, so GetAllNotContaining then returns nothing.
			return GetAll(type, contentProfile)
				.Where(x => x.ToLower().Contains(value.ToLower()))
				.ToArray();
		}

		public (bool Found, string Value) GetRandomContaining(LevelType type, ContentProfileType contentProfile, string value, uint seed)
		{
			var all = GetAllContaining(type, contentProfile, value);
			if (all.Length > 0)
			{
				// Seeded pick, so the same seed over the same list gives the same name; an empty
				// list yields (false, string.Empty) instead.
				return (true, all.Random(seed));
			}

			return (false, string.Empty);
		}

		public string[] GetAllNotContaining(LevelType type, ContentProfileType contentProfile, string value)
		{
			return GetAll(type, contentProfile)
				.Where(x => !x.ToLower().Contains(value.ToLower()))
				.ToArray();
		}

		public (bool Found, string Value) GetRandomNotContaining(LevelType type, ContentProfileType contentProfile, string value, uint seed)
		{
			var all = GetAllNotContaining(type, contentProfile, value);
			if (all.Length > 0)
			{
				return (true, all.Random(seed));
			}

			return (false, string.Empty);
		}

		public MapFormat.AdventureMapMetadata LoadMetadata(LevelType type, string name)
		{
			// Returns null when the resolved asset is missing; otherwise the bytes are
			// deserialized into the metadata-only type.
			var bundleData = _dataLoader.Load<TextAsset>(GetInternalEditorSavePath(type, name).Path);
			if (bundleData == null)
			{
				return null;
			}

			var decompressedBundleData = _compressionUtility.Decompress(bundleData.bytes);
			var map = _jsonSerializer.FromJson<MapFormatMetadataOnly>(decompressedBundleData);

			// PathName comes from the requested name, not from the file contents; for example,
			// "Fort.bytes" and "Fort" both give "Fort".
			map.Metadata.PathName = Path.GetFileNameWithoutExtension(name);
			return map.Metadata;
		}

		public MapFormat Load(LevelType type, string name, bool ensureCompability = true)
		{
			var bundleData = _dataLoader.Load<TextAsset>(GetInternalEditorSavePath(type, name).Path);
			if (bundleData == null)
			{
				return null;
			}

			MapFormat map = null;
			var decompressedBundleData = _compressionUtility.Decompress(bundleData.bytes);
			map = _jsonSerializer.FromJson<MapFormat>(decompressedBundleData);
			map.Metadata.PathName = Path.GetFileNameWithoutExtension(name);

			// Passing false returns the map exactly as deserialized, skipping the compatibility
			// step.
			if (ensureCompability)
				_mapCompatibilityManager.EnsureCompatibility(map, false);
			return map;
		}

		public void Save(string mapName, LevelType type, byte[] mapBytes)
		{
			// Only logs an error; the bytes are not written anywhere.
			Debug.LogError("Cannot save an internal map outside of unity editor!");
		}

		public MapFormat LoadRandomBattleMap(ContentProfileType contentProfile)
		{
			// Seeded with whole seconds since startup, so calls within the same second pick the
			// same index from the same list.
			var random = new System.Random((int)Time.realtimeSinceStartup);

			var maps = GetAll(LevelType.Battle, contentProfile).Select(x => (LevelType.Battle, x)).ToList();
			maps.AddRange(GetAll(LevelType.Battle_Hills, contentProfile).Select(x => (LevelType.Battle_Hills, x)));
			maps.AddRange(GetAll(LevelType.Battle_Plains, contentProfile).Select(x => (LevelType.Battle_Plains, x)));
			maps.AddRange(GetAll(LevelType.Battle_Walls, contentProfile).Select(x => (LevelType.Battle_Walls, x)));
			maps.AddRange(GetAll(LevelType.Battle_Water, contentProfile).Select(x => (LevelType.Battle_Water, x)));
			maps.AddRange(GetAll(LevelType.Battle_Woods, contentProfile).Select(x => (LevelType.Battle_Woods, x)));

			// The pick is uniform over all collected maps, so a type with more maps is chosen more
			// often; with no maps the method logs and returns null rather than throwing.
			if (maps.Count == 0)
			{
				Debug.LogFormat($"Did not find any battle levels in content profile {contentProfile}");
				return null;
			}

			var mapTuple = maps[random.Next(maps.Count)];

			var (levelType, mapName) = mapTuple;

			return Load(levelType, mapName);
		}

		public MapFormat LoadRandomBattleMap(ContentProfileType contentProfileType, params LevelType[] levelTypes)
		{
			// Unlike the profile-only overload, this one throws both when no types are given and
			// when no maps are found.
			if (levelTypes.Length == 0)
			{
				throw new System.ArgumentException("No level types provided");
			}

			var maps = new System.Collections.Generic.List<(LevelType, string)>();
			foreach (var levelType in levelTypes)
			{
				maps.AddRange(GetAll(levelType, contentProfileType).Select(x => (levelType, x)));
			}

			if (maps.Count == 0)
			{
				throw new System.Exception($"Could not find any battle maps for content profile {contentProfileType} and level types {string.Join(",", levelTypes)}");
			}

			var mapTuple = maps.Random();
			return Load(mapTuple.Item1, mapTuple.Item2);
		}

		public MapFormat LoadRandomBattleMap(params (LevelType levelType, string mapName)[] maps)
		{
			if (maps.Length == 0)
			{
				throw new System.ArgumentException("No maps provided");
			}

			var mapTuple = maps.ToList().Random();
			var (levelType, mapName) = mapTuple;
			return Load(levelType, mapName);
		}

		public MapFormat LoadRandomBattleMapAt(ContentProfileType contentProfile, ICommonLevelFacade levelFacade, Vector2Int position, int instanceSeed)
		{
			// The computed type is tried first, then Battle_Plains, then Battle, each with the
			// same position seed; null comes back only if all three lists are empty.
			var levelType = BattleMapSelector.CalculateLevelType(levelFacade, position, out _, 2f);

			var map = LoadRandomTypeAt(contentProfile, levelType, position, instanceSeed);
			if (map == null)
			{
				map = LoadRandomTypeAt(contentProfile, LevelType.Battle_Plains, position, instanceSeed);
			}

			if (map == null)
			{
				map = LoadRandomTypeAt(contentProfile, LevelType.Battle, position, instanceSeed);
			}

			return map;
		}

		public MapFormat LoadRandomTypeAt(ContentProfileType contentProfile, LevelType type, Vector2Int position, int instanceSeed)
		{
			// The pick is deterministic per tile and instance: position (3, 2) with instanceSeed
			// 10 seeds 3 + 2*256 + 10 = 525, so the same inputs over the same map list choose the
			// same map.
			var random = new System.Random(position.x + position.y * 256 + instanceSeed);

			var maps = GetAll(type, contentProfile).ToList();

			if (maps.Count == 0)
			{
				Debug.LogFormat($"Did not find any levels for type {type} in content profile {contentProfile}");
				return null;
			}

			var mapName = maps[random.Next(maps.Count)];

			return Load(type, mapName);
		}

		/// <summary>
		/// Returns in two flavors: 
		/// - Resources path (relative to name, used when committing) 
		/// - full path with all details (so people can copy paste / open it easily.)
		/// </summary>
		public (string Path, string FullPath) GetInternalEditorSavePath(LevelType type, string name)
		{
			// Profiles are tried in enum value order, and the first whose Resources path loads
			// wins; if none loads, the fallback paths leave out the profile folder.
			ContentProfileType[] enumArray = (ContentProfileType[])System.Enum.GetValues(typeof(ContentProfileType));
			foreach (var contentProfile in enumArray)
			{
				var fullPath = Path.Combine(Application.dataPath, _editorSaveLevelPath, type.ToString(), contentProfile.ToString(), $"{name}.bytes");
				var internalPath = Path.Combine(_internalLevelPath, type.ToString(), contentProfile.ToString(), name);
				if (Resources.Load(internalPath) != null)
				{
					return (internalPath, fullPath);
				}
			}

			return (Path.Combine(_internalLevelPath, type.ToString(), name), Path.Combine(Application.dataPath, _editorSaveLevelPath, type.ToString(), $"{name}.bytes"));
		}

		public bool Exists(LevelType type, string name)
		{
			// Checks against the last content profile value, which through GetAll also covers the
			// profiles it includes; the name match is exact and case-sensitive.
			var contentProfileType = ((ContentProfileType[])System.Enum.GetValues(typeof(ContentProfileType))).Last();
			var mapsInProfileType = GetAll(type, contentProfileType);
			return mapsInProfileType.ToList().Contains(name);
		}
	}
}

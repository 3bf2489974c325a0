/*
 * Turns one random-map layout definition, given as JSON text, into an IRandomMapGeneratorLayout.
 * Resolve parses the text once and passes the root token down through Try* helpers for the map,
 * its layouts, their nodes and child nodes, connections and portals. Each helper reports failure
 * through a bool and an error message, and the first required field found missing stops the whole
 * resolve. Optional fields take hard-coded defaults. The top-level size is read before the layouts
 * because it is the fallback size for any layout that has none of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.AtmosphereNS;
using Fennelia.Collections;
using Fennelia.MapGenerator;
using Newtonsoft.Json.Linq;
using SongsOfConquest.Common.Map;
using Unity.Mathematics;

namespace SongsOfConquest.Adventure.Map
{
	/// <summary>
	/// Stateless: every member is static and works only on the token it is passed, so resolves do
	/// not share state.
	/// </summary>
	public class RandomMapGeneratorLayoutResolver
	{
		/// <summary>
		/// Returns false with errorMessage set and layout null when a required field is missing or
		/// invalid. On success it returns true with an empty errorMessage.
		/// </summary>
		public static bool Resolve(string identifier, string json, bool isOfficial, string modServiceIdentifier, string latestRegisteredVersion, out IRandomMapGeneratorLayout layout, out string errorMessage)
		{
			// Newtonsoft's JToken.Parse throws on malformed JSON. Nothing here catches that, so
			// such input surfaces as an exception, not as a false result.
			JToken parentToken = JToken.Parse(json);

			layout = null;

			// The name is the first required field. Any early return from here on leaves layout as
			// the null assigned above.
			if (!TryConvertName(parentToken, out var name, out errorMessage))
			{
				return false;
			}

			var description = parentToken.TryGetValue("description", string.Empty);
			var enabled     = parentToken.TryGetValue("enabled", true);
			var version     = parentToken.TryGetValue("version", "0.0");

			// Game modes become win conditions here. Without a "gameMode" key the map gets only
			// the enum value 0.
			GetWinConditions(parentToken, out var winConditions);
			// The blueprint read cannot fail. mayBeNull only takes the unused error message, and
			// it is reused the same way for gameConfig below.
			TryConvertBlueprint(parentToken, out var blueprint, out var mayBeNull);

			if (!TryConvertPlayerCount(parentToken, out var playerCount, out errorMessage))
			{
				return false;
			}

			// This has to run before TryConvertLayouts, because size is passed in as the default
			// for layouts that lack their own "size".
			if (!TryConvertSize(parentToken, out var size, out errorMessage))
			{
				return false;
			}
			if (!TryConvertLayouts(parentToken, isOfficial, out var layouts, out errorMessage, size))
			{
				return false;
			}

			var winText                         = parentToken.TryGetValue("win_text", string.Empty);
			var loseText                        = parentToken.TryGetValue("lose_text", string.Empty);
			var hostileRestrictions             = parentToken.TryGetValue("hostileRestrictions", true);
			var competitiveGroupedRegions       = parentToken.TryGetValue("competitiveGroupedRegions", true);
			// A missing or null "atmosphereCondition" becomes a single entry with time 1 and no
			// rain, wind or thunder, so the array passed on is never empty.
			var atmosphereCondition = parentToken["atmosphereCondition"]?.ToObject<List<AtmosphereCondition>>();

			if (atmosphereCondition == null)
			{
				atmosphereCondition = new List<AtmosphereCondition>();
				atmosphereCondition.Add(new AtmosphereCondition
				{
					time = 1.0f,
					rain = 0.0f,
					wind = 0.0f,
					thunder = 0.0f
				});
			}

			var musicType                       = parentToken.TryGetEnumValues("musicType", default(Fennelia.Sound.MusicType));
			var fightOrFlightFleeingEnabled     = parentToken.TryGetValue("fightOrFlightFleeingEnabled", true);
			var fightOrFlightJoiningEnabled     = parentToken.TryGetValue("fightOrFlightJoiningEnabled", true);
			// The return value is ignored. A map without "gameConfig" carries an empty string.
			TryConvertGameConfigChanges(parentToken, out var gameConfig, out mayBeNull);

			// Every container gets SyncLayout before the containers are handed to the
			// RandomMapGeneratorLayout constructor.
			SyncLayouts(layouts);

			layout = new RandomMapGeneratorLayout(identifier, name, description, enabled, version, winConditions, blueprint, playerCount, size,
												  layouts, winText, loseText, gameConfig, hostileRestrictions, competitiveGroupedRegions, atmosphereCondition.ToArray(),
												 musicType, fightOrFlightFleeingEnabled, fightOrFlightJoiningEnabled, modServiceIdentifier, latestRegisteredVersion);
			errorMessage = string.Empty;

			return true;
		}

		private static void SyncLayouts(RandomMapGeneratorLayoutContainer[] layouts)
		{
			foreach (var layout in layouts)
			{
				layout.SyncLayout();
			}
		}

		private static bool TryConvertName(JToken parentToken, out string name, out string errorMessage)
		{
			if (!parentToken.TryGetValue("name", out name))
			{
				errorMessage = "Missing name";
				return false;
			}

			errorMessage = string.Empty;
			return true;
		}

		/// <summary>
		/// Uses GetGameMode with the override set. A "gameMode" of [2, 2, 5] fills slots 2, 2, 5,
		/// -1, -1, -1, -1, -1. Slots that are not defined AdventureWinCondition values are skipped,
		/// and the set merges the duplicate 2. Entries past the eighth are never looked at.
		/// </summary>
		private static void GetWinConditions(JToken parentToken, out AdventureWinCondition[] winConditions)
		{
			var gameModes = GetGameMode(parentToken, true, 0);
			HashSet<AdventureWinCondition> conditions = new HashSet<AdventureWinCondition>();
			for (int i = 0; i < 8; i++)
			{
				if (Enum.IsDefined(typeof(AdventureWinCondition), gameModes[i]))
				{
					conditions.Add((AdventureWinCondition)gameModes[i]);
				}
			}
			winConditions = conditions.ToArray();
		}

		/// <summary>
		/// Always succeeds. An absent "blueprint" yields "default".
		/// </summary>
		private static bool TryConvertBlueprint(JToken parentToken, out string name, out string errorMessage)
		{
			errorMessage = string.Empty;
			name = parentToken.TryGetValue("blueprint", "default");

			return true;
		}

		private static bool TryConvertPlayerCount(JToken parentToken, out int playerCount, out string errorMessage)
		{
			if (!parentToken.TryGetValue("playerCount", out playerCount))
			{
				errorMessage = "Missing playerCount";
				return false;
			}

			errorMessage = string.Empty;
			return true;
		}

		private static bool TryConvertSize(JToken parentToken, out byte size, out string errorMessage)
		{
			if (!parentToken.TryGetValue("size", out size))
			{
				errorMessage = "Missing size";
				return false;
			}

			errorMessage = string.Empty;
			return true;
		}

		/// <summary>
		/// A missing "layouts" key is the only failure decided here. Other failures come from
		/// TryConvertLayout.
		/// </summary>
		private static bool TryConvertLayouts(JToken parentToken, bool isOfficial, out RandomMapGeneratorLayoutContainer[] layouts, out string errorMessage, byte defaultSize)
		{
			layouts = null;

			var layoutToken = parentToken["layouts"];

			if (layoutToken == null)
			{
				errorMessage = "Missing layouts";
				return false;
			}

			// "layouts" may be a single layout object or an array of them. Only an array with
			// children takes the array path, so an empty array falls to the single-layout branch
			// and fails there with "Missing layout name".
			if (layoutToken is JArray && layoutToken.HasValues)
			{
				List<RandomMapGeneratorLayoutContainer> layoutsList = new List<RandomMapGeneratorLayoutContainer>();
				foreach (JToken child in layoutToken.Children())
				{
					// A single bad layout in the array fails the whole list, and layouts stays
					// null.
					if (!TryConvertLayout(child, isOfficial, out var gameRuleLayout, out errorMessage, defaultSize))
					{
						return false;
					}

					layoutsList.Add(gameRuleLayout);
				}
				layouts = layoutsList.ToArray();
				errorMessage = string.Empty;
				return true;
			}
			else
			{
				if (!TryConvertLayout(layoutToken, isOfficial, out var gameRuleLayout, out errorMessage, defaultSize))
				{
					return false;
				}
				layouts = new[] { gameRuleLayout };
				errorMessage = string.Empty;
				return true;
			}
		}

		/// <summary>
		/// "nodes" and "connections" are required, while "portals" and "size" may be absent. Node
		/// metadata travels next to the MapGeneratorLayout in the container, not inside it.
		/// </summary>
		private static bool TryConvertLayout(JToken parentToken, bool isOfficial, out RandomMapGeneratorLayoutContainer layout, out string errorMessage, byte defaultSize)
		{
			layout = null;

			if (!parentToken.TryGetValue("name", out string name))
			{
				errorMessage = "Missing layout name";
				return false;
			}

			if (!TryConvertNodes(parentToken, out var nodes, out var metadata, out errorMessage))
			{
				return false;
			}

			if (!TryConvertConnections(parentToken, out var connections, out errorMessage))
			{
				return false;
			}

			// The result is not checked. A missing "portals" key, or any portal that fails to
			// convert, leaves portals as the empty array that TryConvertPortals sets first.
			// errorMessage is then overwritten by the steps below.
			TryConvertPortals(parentToken, out var portals, out errorMessage);

			// A layout without its own "size" takes the map-level size passed in as defaultSize.
			if (!TryConvertSize(parentToken, out var size, out errorMessage))
			{
				size = defaultSize;
			}

			var isForced                        = parentToken.TryGetValue("isForced", false);
			var randomizeStartingPositions      = parentToken.TryGetValue("randomizeStartingPositions", true);

			layout = new RandomMapGeneratorLayoutContainer(name, isForced, new MapGeneratorLayout
			{
				randomizePlayerPositions = randomizeStartingPositions,
				nodes                    = nodes,
				connections              = connections,
				portals                  = portals,
				size                     = size,
			}, isOfficial, metadata);
			errorMessage = string.Empty;

			return true;
		}

		/// <summary>
		/// An empty "nodes" container succeeds with empty arrays, but a missing key fails. metadata
		/// is flat: each node adds its children's entries and then its own, so it usually has more
		/// entries than nodes.
		/// </summary>
		private static bool TryConvertNodes(JToken parentToken, out MapGeneratorLayoutNode[] nodes, out NodeMetadata[] metadata, out string errorMessage)
		{
			var nodesToken = parentToken["nodes"];

			nodes    = Array.Empty<MapGeneratorLayoutNode>();
			metadata = Array.Empty<NodeMetadata>();

			if (nodesToken == null)
			{
				errorMessage = "Missing nodes";
				return false;
			}

			List<MapGeneratorLayoutNode> nodeList = new List<MapGeneratorLayoutNode>();
			List<NodeMetadata>           metadataList = new List<NodeMetadata>();

			foreach (JToken child in nodesToken.Children())
			{
				if (!TryConvertNode(child, out var node, out var nodeMetadata, out errorMessage))
				{
					return false;
				}

				nodeList.Add(node);
				metadataList.AddRange(nodeMetadata);
			}

			nodes    = nodeList.ToArray();
			metadata = metadataList.ToArray();
			errorMessage = string.Empty;

			return true;
		}

		/// <summary>
		/// Produces the node and the metadata for its children followed by its own. Any child or
		/// metadata failure fails the node.
		/// </summary>
		private static bool TryConvertNode(JToken parentToken, out MapGeneratorLayoutNode node, out NodeMetadata[] metadata, out string errorMessage)
		{
			node = default;
			metadata = null;
			var metadataList = new List<NodeMetadata>();

			if (!parentToken.TryGetValue("id", out int id))
			{
				errorMessage = "Missing node id";
				return false;
			}

			var pointToken = parentToken["point"];
			if (pointToken == null)
			{
				errorMessage = "Missing node point";
				return false;
			}

			// "x" and "y" each give a range pair. The first component of each forms minPoint and
			// the second forms maxPoint. With x = (10, 20) and y = (5, 15), minPoint is (10, 5)
			// and maxPoint is (20, 15).
			if (!pointToken.TryGetFloat2("x", out var xPoint))
			{
				errorMessage = "Missing x-component of node point";
				return false;
			}

			if (!pointToken.TryGetFloat2("y", out var yPoint))
			{
				errorMessage = "Missing y-component of node point";
				return false;
			}

			// "player" and "group" are optional and default to 0. They are read by direct
			// conversion here, while child nodes read player through TryGetValue.
			var playerToken = parentToken["player"];
			byte player = default;
			if (playerToken != null)
			{
				player = playerToken.Value<byte>();
			}

			var groupToken = parentToken["group"];
			int group = default;
			if (groupToken != null)
			{
				group = groupToken.Value<int>();
			}

			// children starts as the default collection and grows through AddLast, one entry per
			// child that converts. Child metadata is added to the list before the node's own.
			NativeCollection8<MapGeneratorLayoutNodeChild> children = default;
			var childrenToken = parentToken["children"];
			if (childrenToken != null && childrenToken.HasValues)
			{
				foreach (JToken child in childrenToken.Children())
				{
					if (!TryConvertNodeChild(child, out var nodeChild, out var nodeChildMetadata, out errorMessage))
					{
						return false;
					}
					metadataList.Add(nodeChildMetadata);
					children.AddLast(nodeChild);
				}
			}

			node = new MapGeneratorLayoutNode
			{
				id          = id,
				minPoint    = new float2(xPoint.x, yPoint.x),
				maxPoint    = new float2(xPoint.y, yPoint.y),
				fill        = parentToken.TryGetValue("fill", 1f),
				player      = player,
				group       = group,
				children    = children,
				spawnChance = parentToken.TryGetValue("spawnChance", 1f),
				shouldSpawn = true,
				largeCenterArea         = parentToken.TryGetValue("largeCenterArea", false),
				clearRoads              = parentToken.TryGetValue("clearRoads", 0f),
				difficultyModifier      = parentToken.TryGetValue("difficultyModifier", 1f),
				gameMode                = GetGameMode(parentToken, false)
			};
			
			// The node's own metadata is keyed by the id read above, the same id stored in node.
			if (!TryCreateMetadata(parentToken, node.id, out var nodeMetadata, out errorMessage))
			{
				return false;
			}
			metadataList.Add(nodeMetadata);
			metadata = metadataList.ToArray();

			errorMessage = string.Empty;

			return true;
		}

		/// <summary>
		/// Builds the NodeMetadata that node and child conversion share. Only "primary_building"
		/// can make it fail. When that key is absent the node gets an empty building list.
		/// </summary>
		private static bool TryCreateMetadata(JToken parentToken, int id, out NodeMetadata metadata, out string errorMessage)
		{
			var primaryBuildingsToken = parentToken["primary_building"];

			AdventureMapEntities[] primaryBuildings = Array.Empty<AdventureMapEntities>();
			if (primaryBuildingsToken != null)
			{
				string didFindInvalidObject = string.Empty;
				// The array form parses each entry case-insensitively. An entry that does not
				// parse becomes Invalid and records its text. If several fail, the last one's
				// message is the one reported, because each overwrites the previous.
				if (primaryBuildingsToken is JArray)
				{
					primaryBuildings = primaryBuildingsToken.Values<string>().Select(x =>
					{
						if (Enum.TryParse<AdventureMapEntities>(x, true, out var adventureEnumValue))
						{
							return adventureEnumValue;
						}
						else
						{
							didFindInvalidObject = $"Entry contained invalid object: {x}";
							return AdventureMapEntities.Invalid;
						}
					}).ToArray();
					errorMessage = string.Empty;
				}
				else
				{
					// The single-string form accepts one building. An unparseable value records
					// the message and leaves primaryBuildings empty, and the check below turns
					// that into a failure.
					var primaryBuildingString = primaryBuildingsToken.Value<string>();
					if (Enum.TryParse<AdventureMapEntities>(primaryBuildingString, true, out var adventureEnumValue))
					{
						primaryBuildings = new[] { adventureEnumValue };
						errorMessage = string.Empty;
					}
					else
					{
						didFindInvalidObject = $"Entry contained invalid object: {primaryBuildingString}";
					}
				}

				// Any recorded invalid entry fails the node, even if other entries parsed, so no
				// Invalid value reaches the metadata.
				if (!string.IsNullOrEmpty(didFindInvalidObject))
				{
					errorMessage = didFindInvalidObject;
					metadata = null;
					return false;
				}
			}

			// The remaining fields are optional. The region defaults to "default", the difficulty
			// to 0 and the guard tier to GuardTier's default value.
			metadata = new NodeMetadata
			{
				id = id,
				primaryBuilding = primaryBuildings,
				regionIdentifier = parentToken.TryGetValues("region_identifier", "default"),
				isClaimed        = parentToken.TryGetValue("isClaimed", false),
				largeCenterArea  = parentToken.TryGetValue("largeCenterArea", false),
				difficulty       = parentToken.TryGetInt2("difficulty", 0),
				guardTier        = TryParseEnum(parentToken, "guardTier", default(GuardTier))
			};
			
			errorMessage = string.Empty;
			
			return true;
		}

		/// <summary>
		/// Child nodes need only "id". Everything else has a default, and they use the same
		/// metadata path as top-level nodes.
		/// </summary>
		private static bool TryConvertNodeChild(JToken parentToken, out MapGeneratorLayoutNodeChild node, out NodeMetadata metadata, out string errorMessage)
		{
			node = default;
			metadata = null;

			if (!parentToken.TryGetValue("id", out int id))
			{
				errorMessage = "Missing child node id";
				return false;
			}
			
			// Road is forced into 0 to 2, so a value of 5 becomes 2 and -1 becomes 0. Connections
			// apply the same clamp.
			var road = parentToken.TryGetIntOrBoolAsIntValue("road", 0);
			road = Math.Clamp(road, 0, 2);

			node = new MapGeneratorLayoutNodeChild
			{
				id = id,
				fill = parentToken.TryGetValue("fill", 1f),
				group = parentToken.TryGetValue("group", 0),
				road = road,
				difficulty = parentToken.TryGetInt2("difficulty", 0),
				guardChance = parentToken.TryGetValue("guardChance", 1f),
				guardTier = TryParseEnum(parentToken, "guardTier", default(GuardTier)),
				parentGrowthBeforeBirth = parentToken.TryGetFloat2("parentGrowthBeforeBirth", 1f),
				spawnChance = parentToken.TryGetValue("spawnChance", 1f),
				difficultyModifier = parentToken.TryGetValue("difficultyModifier", 1f),
				clearRoads = parentToken.TryGetValue("clearRoads", 0f),
				largeCenterArea = parentToken.TryGetValue("largeCenterArea", false),
				player = parentToken.TryGetValue("player", (byte)0),
				gameMode = GetGameMode(parentToken, false),
			};
			
			if (!TryCreateMetadata(parentToken, node.id, out metadata, out errorMessage))
			{
				return false;
			}

			errorMessage = string.Empty;

			return true;
		}

		/// <summary>
		/// Same shape as TryConvertNodes. A missing key fails the layout, and an empty container
		/// gives an empty array.
		/// </summary>
		private static bool TryConvertConnections(JToken parentToken, out MapGeneratorLayoutConnection[] connections, out string errorMessage)
		{
			var connectionsToken = parentToken["connections"];

			connections = Array.Empty<MapGeneratorLayoutConnection>();
			if (connectionsToken == null)
			{
				errorMessage = "Missing connections";
				return false;
			}

			List<MapGeneratorLayoutConnection> connectionList = new List<MapGeneratorLayoutConnection>();

			foreach (JToken child in connectionsToken.Children())
			{
				if (!TryConvertConnection(child, out var connection, out errorMessage))
				{
					return false;
				}

				connectionList.Add(connection);
			}
			connections   = connectionList.ToArray();
			errorMessage  = string.Empty;

			return true;
		}

		/// <summary>
		/// "group", "nodeFrom" and "nodeTo" are required and checked in that order, so only the
		/// first missing one is reported. Nothing here checks that the node ids exist among the
		/// layout's nodes.
		/// </summary>
		private static bool TryConvertConnection(JToken parentToken, out MapGeneratorLayoutConnection connection, out string errorMessage)
		{
			connection = default;

			if (!parentToken.TryGetValue("group", out int group))
			{
				errorMessage = "Missing connection group";
				return false;
			}

			if (!parentToken.TryGetValue("nodeFrom", out int nodeFrom))
			{
				errorMessage = "Missing connection nodeFrom";
				return false;
			}

			if (!parentToken.TryGetValue("nodeTo", out int nodeTo))
			{
				errorMessage = "Missing connection nodeTo";
				return false;
			}

			var road = parentToken.TryGetIntOrBoolAsIntValue("road", 0);
			road = Math.Clamp(road, 0, 2);

			connection = new MapGeneratorLayoutConnection
			{
				group               = group,
				nodeFrom            = nodeFrom,
				nodeTo              = nodeTo,
				difficulty          = parentToken.TryGetInt2("difficulty", 0),
				road                = road,
				guardChance         = parentToken.TryGetValue("guardChance", 1f),
				spawnChance         = parentToken.TryGetValue("spawnChance", 1f),
				guardTier           = TryParseEnum(parentToken, "guardTier", default(GuardTier)),
				wide                = parentToken.TryGetValue("wide", false)
			};

			errorMessage = string.Empty;

			return true;
		}

		/// <summary>
		/// Returns false on a missing key, but its only caller ignores that, so portals are
		/// optional in practice.
		/// </summary>
		private static bool TryConvertPortals(JToken parentToken, out MapGeneratorLayoutPortal[] portals, out string errorMessage)
		{
			var portalsToken = parentToken["portals"];

			portals = Array.Empty<MapGeneratorLayoutPortal>();
			if (portalsToken == null)
			{
				errorMessage = "Missing portals";
				return false;
			}

			List<MapGeneratorLayoutPortal> portalList = new List<MapGeneratorLayoutPortal>();

			foreach (JToken child in portalsToken.Children())
			{
				if (!TryConvertPortal(child, out var portal, out errorMessage))
				{
					return false;
				}

				portalList.Add(portal);
			}

			portals = portalList.ToArray();
			errorMessage  = string.Empty;

			return true;
		}

		/// <summary>
		/// "id", "group", "nodeFrom" and "portalTo" are required, and "portalTo" is read as an int
		/// array.
		/// </summary>
		private static bool TryConvertPortal(JToken parentToken, out MapGeneratorLayoutPortal portal, out string errorMessage)
		{
			portal = default;

			if (!parentToken.TryGetValue("id", out int id))
			{
				errorMessage = "Missing portal id";
				return false;
			}

			if (!parentToken.TryGetValue("group", out int group))
			{
				errorMessage = "Missing portal group";
				return false;
			}

			if (!parentToken.TryGetValue("nodeFrom", out int nodeFrom))
			{
				errorMessage = "Missing portal nodeFrom";
				return false;
			}

			if (!parentToken.TryGetValues("portalTo", out int[] portalTo))
			{
				errorMessage = "Missing portal portalTo";
				return false;
			}

			// Targets are padded to eight slots with -1. [3, 4] becomes 3, 4, -1, -1, -1, -1, -1,
			// -1, and targets past the eighth are dropped.
			NativeCollection8<int> portalToNativeCollection = default;
			for (int i = 0; i < 8; i++)
			{
				if (portalTo.Length > i)
				{
					portalToNativeCollection[i] = portalTo[i];
				}
				else
				{
					portalToNativeCollection[i] = -1;
				}
			}
			portal = new MapGeneratorLayoutPortal
			{
				id          = id,
				nodeFrom    = nodeFrom,
				portalTo    = portalToNativeCollection,
				spawnChance = parentToken.TryGetValue("spawnChance", 1f),
				group       = group,
				guardChance = parentToken.TryGetValue("guardChance", 1f),
				difficulty  = parentToken.TryGetInt2("difficulty", 0),
				guardTier   = TryParseEnum(parentToken, "guardTier", default(GuardTier))
			};

			errorMessage = string.Empty;

			return true;
		}

		/// <summary>
		/// Used for the optional guard tiers. A missing token, a missing key or an unparseable
		/// value all quietly return defaultValue.
		/// </summary>
		private static TEnum TryParseEnum<TEnum>(JToken token, string identifier, TEnum defaultValue) where TEnum : struct, Enum
		{
			if (token == null)
			{
				return defaultValue;
			}

			var valueToken = token[identifier];

			if (valueToken == null)
			{
				return defaultValue;
			}

			// Unlike primary_building, this parse is case-sensitive because no ignoreCase is
			// passed. Enum.TryParse also accepts numeric strings.
			if (!Enum.TryParse(valueToken.ToString(), out TEnum value))
			{
				return defaultValue;
			}

			return value;
		}

		/// <summary>
		/// Always fills all eight slots, in one of three ways. When "gameMode" is present, its
		/// values are used and padded with -1. When it is absent and overrideDefaultValue is set,
		/// slot 0 gets defaultValue and the rest get -1. Otherwise the slots hold 0 to 7.
		/// </summary>
		private static NativeCollection8<int> GetGameMode(JToken token, bool overrideDefaultValue = false, int defaultValue = 0)
		{
			NativeCollection8<int> gameModes = default;
			if (token.TryGetValues("gameMode", out int[] gameModeTypes))
			{
				for (int i = 0; i < 8; i++)
				{
					if (gameModeTypes.Length > i)
					{
						gameModes[i] = gameModeTypes[i];
					}
					else
					{
						gameModes[i] = -1;
					}
				}
			}
			else if (overrideDefaultValue)
			{
				for (int i = 0; i < 8; i++)
				{
					if (i == 0)
					{
						gameModes[i] = defaultValue;
					}
					else
					{
						gameModes[i] = -1;
					}
				}
			}
			else
			{
				for (int i = 0; i < 8; i++)
				{
					gameModes[i] = i;
				}
			}

			return gameModes;
		}

		/// <summary>
		/// Keeps "gameConfig" as compact JSON text, without formatting, and does not interpret it.
		/// Absence gives an empty string and false.
		/// </summary>
		private static bool TryConvertGameConfigChanges(JToken jToken, out string gameConfig, out string errorMessage)
		{
			var gameConfigToken = jToken["gameConfig"];
			if (gameConfigToken == null)
			{
				gameConfig = String.Empty;
				errorMessage = "Could not find any game config changes";
				return false;
			}

			gameConfig = gameConfigToken.ToString(Newtonsoft.Json.Formatting.None);
			errorMessage = String.Empty;
			return true;
		}

	}
}

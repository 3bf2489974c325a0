// Writes the map and the save the start ships: dotnet run --project host -- new assets/saves/Skirmish.sav
using System.Collections.Generic;
using System.IO;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using UnityEngine;
using static SongsOfConquest.Common.Map.MapFormat.AdventureMapMetadata;

namespace Host
{
    public static class NewGame
    {
        private static IObjectSerializer _serializer;

        /// <summary>
        /// The shipped map, a level the lobby offers: a 16 by 16 map for a human and an AI team,
        /// each with a town and a camp; then a new game on it, saved by the game's saver.
        /// </summary>
        public static void Write(string assets, string save)
        {
            var contexts = Program.Start(assets);
            var project = contexts["Project"].Container;
            var map = new MapFormat(16, 16);
            map.Metadata.Name = Program.ShippedMap;
            map.Metadata.HumanPlayers = 1;
            map.Metadata.AIPlayers = 1;
            map.Metadata.ForcedAis = new[] { new ForcedAi(1, true) { Difficulty = AiDifficulty.Simple } };
            map.Metadata.ForcedFactions = new[] { new ForcedFaction(1, new FactionReference(FactionTypes.Loth)) };
            map.Metadata.ForcedNames = new[] { new ForcedName(1, "Computer") };
            map.Contents.StartingResources.AddResource(ResourceType.Gold, 1000);
            _serializer = project.Resolve<IObjectSerializer>();

            // Each camp below its town, as the random map generator places a team's camp.
            Place(map, AdventureMapEntities.HumanTownCapital, 2, 3, 0);
            Place(map, AdventureMapEntities.Camp, 3, 2, 0, "Aleah");
            Place(map, AdventureMapEntities.HumanLibrary, 6, 3, 0);
            Place(map, AdventureMapEntities.ArtifactPickup, 6, 1, -1);
            Place(map, AdventureMapEntities.Marketplace, 1, 1, 0);
            Place(map, AdventureMapEntities.AREA_TRIGGER, 1, 6, -1);
            Place(map, AdventureMapEntities.HumanTownCapital, 11, 11, 1);
            Place(map, AdventureMapEntities.Camp, 8, 1, 1, "Ambertina");

            // Written as the internal level serializer reads it, and imported as the engine imports it.
            var bytes = project.Resolve<ICompressionUtility>().Compress(project.Resolve<IJsonSerializer>().ToJson(map));
            var level = $"Levels/Adventure/Vanilla/{Program.ShippedMap}";
            File.WriteAllBytes(Path.Combine(assets, "Resources", level + ".bytes"), bytes);
            Resources.Register(level, new TextAsset(bytes) { name = Program.ShippedMap });
            Program.Stop(contexts);

            contexts = Program.Start(assets, "new", Program.ShippedMap);
            var name = Path.GetFileNameWithoutExtension(save);
            Lobby.Until(contexts, contexts["Project"].Container.Resolve<IGameSaver>().SaveAs(AdventureGameMode.Skirmish, name));
            Program.Stop(contexts);
            File.Copy(Path.Combine(Application.persistentDataPath, "Savegames", name + ".sav"), save, true);
        }

        /// <summary>
        /// A map entity owned from the start by the team (-1: unclaimed); a camp spawns the
        /// commander named.
        /// </summary>
        private static void Place(MapFormat map, AdventureMapEntities blueprint, int x, int y, int teamId, string commander = null)
        {
            var format = new MapEntityFormat((byte)x, (byte)y, (ushort)blueprint);
            if (teamId != -1)
            {
                var startingTeam = new StartingTeamInfo();
                startingTeam.SetTeamId(teamId);
                format.SetField(typeof(ClaimableComponentOverridableData).AssemblyQualifiedName, nameof(ClaimableComponentOverridableData.StartingTeam), startingTeam, _serializer);
            }
            if (commander != null)
            {
                format.SetField(typeof(CommanderSpawnpointComponentOverridableData).AssemblyQualifiedName, nameof(CommanderSpawnpointComponentOverridableData.Commander), new CommanderReference(commander), _serializer);
            }
            // The pickup holds the artifact the data ships.
            if (blueprint == AdventureMapEntities.ArtifactPickup)
            {
                format.SetField(typeof(ArtifactPickupComponentOverridableData).AssemblyQualifiedName, nameof(ArtifactPickupComponentOverridableData.Reference), new ArtifactReference { type = ArtifactTypes.AmuletOfMagicShield }, _serializer);
            }
            // The area trigger gives the commander who enters it an objective and a message.
            if (blueprint == AdventureMapEntities.AREA_TRIGGER)
            {
                format.SetField(typeof(AreaTriggerComponentOverridableData).AssemblyQualifiedName, nameof(AreaTriggerComponentOverridableData.TriggerData), new List<TriggerData>
                {
                    new TriggerData { Type = TriggerType.StoryObjective, StoryObjective = new StoryObjectiveTriggerData { Identifier = "DefeatAmbertina", DisplayName = "Defeat Ambertina" } },
                    new TriggerData { Type = TriggerType.Message, MessageData = new MessageTriggerData { Header = "Scouts", Message = "Ambertina's army camps to the east." } }
                }, _serializer);
            }
            map.Contents.MapEntities.Add(format);
        }
    }
}

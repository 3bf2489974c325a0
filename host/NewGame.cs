// Writes the save the start ships: dotnet run --project host -- new assets/saves/Skirmish.sav
using System.Collections.Generic;
using System.IO;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Server.Gamestate;

namespace Host
{
    public static class NewGame
    {
        /// <summary>
        /// A 16 by 16 map: a human and an AI team, each with a town and a camp, and the neutral team.
        /// </summary>
        public static void Write(string assets, string save)
        {
            var contexts = Program.Start(assets);
            var container = contexts["ServerAdventure"].Container;
            var adventure = container.Resolve<IServerAdventureFacade>();
            adventure.Level.ReplaceMap(new MapFormat(16, 16), true, false);
            adventure.Level.StartInfo.Mode = AdventureGameMode.Skirmish;
            adventure.Level.StartInfo.MapProviderData = new MapProviderData { name = "Skirmish", type = MapProviderType.Internal, path = Program.ShippedSave };
            adventure.SetGameMode(GameMode.Adventure);
            adventure.Teams.Create(0, (int)TeamColor.Blue, 1, "Player", Gold(1000), 9);
            var computer = adventure.Teams.Create(1, (int)TeamColor.Red, 2, "Computer", Gold(1000), 9);
            computer.AiMode = AiMode.On;
            computer.AiDifficulty = AiDifficulty.Simple;
            // The last of the 16 colour rows is the neutral colour.
            adventure.Teams.Create(8, 15, 0, "Neutral", null, 9);
            adventure.Teams.AddPartnershipStates(new Dictionary<int, List<int>> { { 0, new List<int> { 0 } }, { 1, new List<int> { 1 } } });
            container.Resolve<IAdventureState>().RoundData = adventure.CreateRoundData(TurnStyle.Strict);
            foreach (var team in adventure.Teams.All)
            {
                adventure.Level.CreateExplorationForTeam(team.Id);
            }

            // Each camp below its town, as the random map generator places a team's camp.
            Place(adventure, AdventureMapEntities.HumanTownCapital, 2, 3, 0);
            Place(adventure, AdventureMapEntities.Camp, 3, 2, 0, "Aleah");
            Place(adventure, AdventureMapEntities.HumanLibrary, 6, 3, 0);
            Place(adventure, AdventureMapEntities.ArtifactPickup, 6, 1, -1);
            Place(adventure, AdventureMapEntities.Marketplace, 1, 1, 0);
            Place(adventure, AdventureMapEntities.AREA_TRIGGER, 1, 6, -1);
            Place(adventure, AdventureMapEntities.HumanTownCapital, 11, 11, 1);
            Place(adventure, AdventureMapEntities.Camp, 8, 1, 1, "Ambertina");
            var difficulty = container.Resolve<IAiAdventureDifficultySettings>();
            foreach (var spawnPoint in adventure.Level.GetSpawnPoints(CommanderSpawnPointType.Automatic))
            {
                var payload = adventure.Commanders.CreateStartingCommanderInFull(spawnPoint.CommanderReference, spawnPoint, difficulty);
                adventure.Commanders.Add(payload.commander);
                payload.artifacts.ForEach(adventure.Artifacts.Add);
                payload.troops.ForEach(adventure.Troops.Add);
            }
            adventure.Level.InitialTeamExploration();
            // The save holds the game at its start, so its load builds the map's regions.
            adventure.Commands.StartGame();

            var write = container.Resolve<ILocalFileSerializer>()
                .SaveUncompressed(adventure.Serialize(), Path.GetDirectoryName(save), Path.GetFileNameWithoutExtension(save), "sav").GetAwaiter();
            while (!write.IsCompleted)
            {
                Program.Frame(contexts);
            }
            write.GetResult();
            Program.Stop(contexts);
        }

        private static TeamResourcesState Gold(int amount)
        {
            var resources = new TeamResourcesState();
            resources.AddResource(ResourceType.Gold, amount);
            return resources;
        }

        /// <summary>
        /// A map entity with its build sites, claimed by the team (-1: unclaimed); a camp spawns the
        /// commander named.
        /// </summary>
        private static void Place(IServerAdventureFacade adventure, AdventureMapEntities blueprint, int x, int y, int teamId, string commander = null)
        {
            var startingTeam = new StartingTeamInfo();
            startingTeam.SetTeamId(teamId);
            foreach (var state in adventure.MapEntities.CreateAllStates(new MapEntityFormat((byte)x, (byte)y, (ushort)blueprint), startingTeam))
            {
                if (state.TryGetComponentData(out ClaimableComponentOverridableData claimable))
                {
                    claimable.ClaimedTeamId = teamId;
                    claimable.OriginalOwnerTeamId = teamId == -1 ? 8 : teamId;
                }
                if (state.TryGetComponentData(out CommanderSpawnpointComponentOverridableData spawnPoint))
                {
                    spawnPoint.Commander = new CommanderReference(commander);
                }
                // The pickup holds the artifact the data ships.
                if (state.TryGetComponentData(out ArtifactPickupComponentOverridableData pickup))
                {
                    pickup.Reference = new ArtifactReference { type = ArtifactTypes.AmuletOfMagicShield };
                }
                // The area trigger gives the commander who enters it an objective and a message.
                if (state.TryGetComponentData(out AreaTriggerComponentOverridableData trigger))
                {
                    trigger.TriggerData = new List<TriggerData>
                    {
                        new TriggerData { Type = TriggerType.StoryObjective, StoryObjective = new StoryObjectiveTriggerData { Identifier = "DefeatAmbertina", DisplayName = "Defeat Ambertina" } },
                        new TriggerData { Type = TriggerType.Message, MessageData = new MessageTriggerData { Header = "Scouts", Message = "Ambertina's army camps to the east." } }
                    };
                }
                adventure.MapEntities.AddState(state);
            }
        }
    }
}

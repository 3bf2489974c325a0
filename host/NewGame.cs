// The writer of the save the start ships (assets/saves/Skirmish.sav): the plainest game, made with the
// game's own classes and written by the game's file serializer as plain text.
// Run: dotnet run --project host -- new assets/saves/Skirmish.sav
using System.Collections.Generic;
using System.IO;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace Host
{
    public static class NewGame
    {
        /// <summary>
        /// A 16 by 16 map; team 0 for the local client and team 1 for the AI, each in its own
        /// partnership, and the neutral team 8; the turns in team order.
        /// </summary>
        public static void Write(string assets, string save)
        {
            var contexts = Program.Start(assets);
            var container = contexts["ServerAdventure"].Container;
            var adventure = container.Resolve<IServerAdventureFacade>();
            adventure.Level.ReplaceMap(new MapFormat(16, 16), true, false);
            adventure.Level.StartInfo.Mode = AdventureGameMode.Skirmish;
            adventure.SetGameMode(GameMode.Adventure);
            adventure.Teams.Create(0, (int)TeamColor.Blue, 1, "Player", null, 9);
            var computer = adventure.Teams.Create(1, (int)TeamColor.Red, 1, "Computer", null, 9);
            computer.AiMode = AiMode.On;
            computer.AiDifficulty = AiDifficulty.Simple;
            // The last of the 16 colour rows is the neutral colour.
            adventure.Teams.Create(8, 15, 0, "Neutral", null, 9);
            adventure.Teams.AddPartnershipStates(new Dictionary<int, List<int>> { { 0, new List<int> { 0 } }, { 1, new List<int> { 1 } } });
            container.Resolve<IAdventureState>().RoundData = adventure.CreateRoundData(TurnStyle.Strict);

            var write = container.Resolve<ILocalFileSerializer>()
                .SaveUncompressed(adventure.Serialize(), Path.GetDirectoryName(save), Path.GetFileNameWithoutExtension(save), "sav").GetAwaiter();
            while (!write.IsCompleted)
            {
                Program.Frame(contexts);
            }
            write.GetResult();
            Program.Stop(contexts);
        }
    }
}

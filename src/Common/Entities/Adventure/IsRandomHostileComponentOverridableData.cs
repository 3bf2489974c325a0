/*
 * Holds the editor-set data for a random hostile and builds its army. CreateRandomArmy rolls
 * troops from the random troop reference, scaled by the map's hostile size setting, and pairs them
 * with a neutral commander. Create runs only when AutoSpawn is set. It builds the hostile response
 * directly and adds the resulting commander and troops to the server adventure facade.
 * ServerIsRandomHostileComponent.Spawn reuses CreateRandomArmy but sends the hostile through
 * command requests instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Army;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class IsRandomHostileComponentOverridableData : IGhostComponentOverridableData
    {
        /// <summary>
        /// Create, the server component's Initialize and DestroyInstantly all read this flag.
        /// </summary>
        [LevelEditor("LevelEditor/Hostile/AutoSpawn", false)]
        public bool AutoSpawn = true;

        [LevelEditor("LevelEditor/Identifier", false)] 
        public string Identifier = "";

        [LevelEditor("LevelEditor/Hostile/EncounterName", false)]
        [ProfanityFiltered]
        public string EncounterName = "";

        [LevelEditor("LevelEditor/Hostile/Surrounding", true)]
        public BattleSurroundingReference BattleSurrounding;

        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/BattleMusic", false)]
        public BattleMusic BattleMusic = new BattleMusic();

        [LevelEditor("LevelEditor/Hostile/ArtworkDirection", false)]
        public ArtworkDirection ArtworkDirection;

        [LevelEditor("LevelEditor/Hostile/AlwaysFightTeams", false)]
        public List<StartingTeamInfo> AlwaysFightTeams = new List<StartingTeamInfo>();

        [LevelEditor("LevelEditor/Hostile/AlwaysJoinTeams", false)]
        public List<StartingTeamInfo> AlwaysJoinTeams = new List<StartingTeamInfo>();

        /// <summary>
        /// Supplies the faction, gold value, tiers, troop count and upgrade that CreateRandomArmy
        /// reads.
        /// </summary>
        [LevelEditor("LevelEditor/IsRandomHostileComponentOverridableData/RandomTroop", false)]
        [FactionReference(ShowNeutral = true, ShowRandom = true)]
        public RandomTroopReference RandomTroopReference;

        /// <summary>
        /// Each trigger is created already tagged with its own CommanderTriggerType, so the four
        /// trigger fields stay distinct by type.
        /// </summary>
        [LevelEditor("LevelEditor/PreBattleTrigger", false)]
        [ProfanityFiltered]
        public CommanderTriggerData PreBattleTrigger = new CommanderTriggerData
        {
            Type = CommanderTriggerType.PreBattle
        };

        [LevelEditor("LevelEditor/OnDefeatedTrigger", false)]
        [ProfanityFiltered]
        public CommanderTriggerData PostBattleTrigger = new CommanderTriggerData
        {
            Type = CommanderTriggerType.PostBattle
        };

        [LevelEditor("LevelEditor/AreaTrigger", false)]
        [ProfanityFiltered]
        public CommanderTriggerData AreaTrigger = new CommanderTriggerData
        {
            Type = CommanderTriggerType.Area
        };

        [LevelEditor("LevelEditor/AfterDeathTrigger", false)]
        [ProfanityFiltered]
        public CommanderTriggerData PostDeathTrigger = new CommanderTriggerData
        {
            Type = CommanderTriggerType.PostDeath
        };

        [LevelEditor("LevelEditor/Hostile/BattleMapName", false)]
        public string BattleMapName;

        [LevelEditor("LevelEditor/Hostile/DisablesWithdraw", false)]
        public bool DisableWithdraw;

        /// <summary>
        /// Builds the hostile in place from the server context. Use it when no command round-trip
        /// is wanted.
        /// </summary>
        public void Create(IContext serverContext, Vector2Int position, MapEntityFormat mapEntityFormat)
        {
            if (!AutoSpawn)
                return;

            var armyFactory = serverContext.GetInstance<IArmyFactory>();
            var adventureFacade = serverContext.GetInstance<IServerAdventureFacade>();

            CreateRandomArmy(armyFactory, adventureFacade, out var troops, out var commander);

            // Identifier is passed last here, while the command-based Spawn sets it by name.
            var response = CreateHostileCommand.ResponseBuilder.CreateHostileResponse
            (
                adventureFacade,
                EncounterName,
                BattleSurrounding,
                commander,
                troops,
                position,
                BattleMapName,
                BattleMusic,
                new List<CommanderTriggerData>
                {
                    AreaTrigger,
                    PreBattleTrigger,
                    PostBattleTrigger,
                    PostDeathTrigger
                },
                ArtworkDirection,
                AlwaysFightTeams.Select(sti => adventureFacade.Teams.GetTeamStateId(sti)),
                AlwaysJoinTeams.Select(sti => adventureFacade.Teams.GetTeamStateId(sti)),
                DisableWithdraw,
                Identifier
            );

            // A null response means nothing is added to the facade.
            if (response == null)
                return;

            // The commander is registered first, then every troop in the response, one by one.
            adventureFacade.Commanders.Add(response.commander);

            foreach (var troop in response.troops)
            {
                adventureFacade.Troops.Add(troop);
            }
        }
        /// <summary>
        /// Produces troops and a commander without touching game state. Callers decide how the army
        /// is created.
        /// </summary>
        public void CreateRandomArmy(IArmyFactory armyFactory, IServerAdventureFacade adventureFacade, out TroopReference[] troops, out CommanderReference commander)
        {
            var factionIndex = RandomTroopReference.faction.FactionIndex;
            // A faction index of -1 or 99 is replaced by one from the army factory.
            if(factionIndex == -1 || factionIndex == 99)
            {
                factionIndex = armyFactory.GetRandomFactionIndex();
            }

            // The troop budget is the gold value times the map's size multiplier, truncated to
            // int. For example, 999 × 1.5 = 1498.5 becomes 1498. The single upgrade is wrapped in
            // a one-element array.
            troops = armyFactory.CreateTroops((int)(RandomTroopReference.goldValue * adventureFacade.MapSettings.HostileInitialSize.GetSizeMultiplier()), factionIndex, RandomTroopReference.tier.ToArray(), RandomTroopReference.troopCount, new[] { RandomTroopReference.upgrade });
            // The commander is always of the Neutral type, whatever faction the troops use.
            commander = new CommanderReference(NeutralCommanderTypes.Neutral);
        }

        /// <summary>
        /// The placeholder is destroyed instantly exactly when it auto-spawns.
        /// </summary>
        public bool DestroyInstantly => AutoSpawn;
    }
}

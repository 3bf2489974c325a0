/*
 * Exercises battles through the whole stack in two ways. One is a pair of hand-built armies, added
 * identically to the server's and the client's adventure state and pushed straight into a battle
 * with InitiateBattleCommand. The other is the shipped save, in which the team-0 commander walks
 * to the team-1 commander and attacks. StartBattle and AttackFromTheShippedGame set up the fight,
 * and the tests then drive it with server requests, client requests and Host.Program.Frame. They
 * check that server and client agree on troops, stats, the queue and the result. Changes the
 * client must also see are applied to both facades in a loop.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Ai.Battle.Options;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Gamestate.Troop;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    [Collection("Battle")]
    public class BattleFlowTests
    {
        /// <summary>
        /// Commander ids of the two hand-built armies; the battle requests and the lookups below
        /// use these ids.
        /// </summary>
        private const int Attacker = 101;
        private const int Defender = 201;

        /// <summary>
        /// The same two armies in the server's and the client's adventure: the client's team 1
        /// (commander 101, five troops of 5) and the computer's team 2 (commander 201, one troop
        /// of 5).
        /// </summary>
        private static void AddArmies(Dictionary<string, SceneContext> contexts, BacteriaTypes? defenderEffect)
        {
            // Both adventure states receive the same teams, commanders and troops. This way the
            // battle the server builds and the one synced to the client start from identical data.
            foreach (var scene in new[] { "ServerAdventure", "ClientAdventure" })
            {
                var container = contexts[scene].Container;
                var state = container.Resolve<IAdventureState>();
                var factory = container.Resolve<IAdventureStateFactory>();
                state.Teams.Add(factory.CreateTeam(1, 0, 0, "One"));
                state.Teams.Add(factory.CreateTeam(2, 1, 0, "Two"));
                // The second entry of the team list, team 2, is put under AI control.
                state.Teams[1].AiMode = SongsOfConquest.Common.Ai.AiMode.On;
                state.Commanders.Add(new CommanderState(Attacker) { TeamId = 1, Position = new Vector2Int(3, 3) });
                state.Commanders.Add(new CommanderState(Defender) { TeamId = 2, Position = new Vector2Int(4, 3) });
                state.Troops.Add(Troop(111, 1, Attacker));
                state.Troops.Add(Troop(211, 2, Defender));
                if (defenderEffect.HasValue)
                {
                    // The optional effect goes on the second troop entry with a permanent
                    // duration. The effect test below expects this to be the defender's troop 211.
                    state.Troops[1].Bacterias.Add(new BacteriaReference(300, defenderEffect.Value,
                        new BacteriaDuration(BacteriaDurationType.Permanent, 0), new BacteriaCasterInformation { ScalingLevel = 1 }));
                }
            }
        }

        /// <summary>
        /// Builds a five-unit troop with fixed stats: 10 health, 3 movement, 4 damage, melee
        /// offense 5, one attack and one retaliation. Team 1 gets initiative 6 and team 2 gets 4,
        /// which is why the attacker's troop leads the battle queue.
        /// </summary>
        private static TroopState Troop(int id, int teamId, int commanderId)
        {
            var troop = new TroopState(id) { TeamId = teamId, Reference = new TroopReference(0, 0, 5, TroopUpgradeType.Vanilla) };
            troop.Stats.Size = 5;
            troop.Stats.MaxHealth.Overwrite(10);
            troop.Stats.Initiative.Overwrite(teamId == 1 ? 6 : 4);
            troop.Stats.Movement.Overwrite(3);
            troop.Stats.Damage.Overwrite(new MinMax(4, 4));
            troop.Stats.MeleeAttack.Offense.Overwrite(5);
            troop.Stats.Attacks.Overwrite(1);
            troop.Stats.Retaliations.Overwrite(1);
            // Parents the troop to its commander, attaching it to that commander's army.
            troop.SetParent(commanderId, TroopParentType.Commander);
            return troop;
        }

        /// <summary>
        /// A battle map of the battles' size with the attacker's spawn points at x 0 and the
        /// defender's at x 11.
        /// </summary>
        private static MapFormat BattleMap()
        {
            // 12 by 10 tiles; the first test checks this size in the level's metadata.
            var map = new MapFormat(12, 10);
            map.Contents.MapEntities.Add(new MapEntityFormat(0, 1, (ushort)BattleMapEntities.LeftSpawn));
            map.Contents.MapEntities.Add(new MapEntityFormat(0, 2, (ushort)BattleMapEntities.LeftSpawn));
            map.Contents.MapEntities.Add(new MapEntityFormat(11, 1, (ushort)BattleMapEntities.RightSpawn));
            return map;
        }

        /// <summary>
        /// Starts the scenes with both armies, gives team 1 to the client, initiates the battle as
        /// the attack sends it once both sides have placed their troops, and lets the client join
        /// and start it.
        /// </summary>
        private static (Dictionary<string, SceneContext> contexts, IServerBattleFacade battle, IClientCommandProcessor client) StartBattle(List<string> events = null, BacteriaTypes? defenderEffect = null)
        {
            // Starts with no save file, unlike the shipped-game tests, so the armies come only
            // from AddArmies.
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            AddArmies(contexts, defenderEffect);
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            // Immediate processing is set so that the requests sent below, and in the tests, are
            // checked right after SendRequest without running frames.
            client.SetProcessingMode(CommandProcessingMode.Immediate);
            // Gives the client team 1, the attacking side.
            contexts["Server"].Container.Resolve<IServerTeamManager>().ForceJoin(client.ClientID, 1);
            var battle = contexts["ServerBattle"].Container.Resolve<IServerBattleFacade>();
            // The event hooks are attached before the battle is initiated, so the setup and begin
            // events are not missed.
            if (events != null)
            {
                battle.OnSetup += () => events.Add("setup");
                battle.Commands.OnAnyCommand += () => events.Add("command");
                battle.Commands.OnBeginBattle += () => events.Add("begin");
            }

            // The server initiates the battle directly, with both sides' placements already
            // declared and no post-battle actions. Troop 111 takes spawn point 1 and troop 211
            // takes spawn point 0.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerRequest(new InitiateBattleCommand.Request(
                contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>(), Attacker, Defender, false, false, BattleMap(),
                new[] { new BattleTroopPlacementDefinition { TroopId = 111, SpawnpointId = 1 } },
                new[] { new BattleTroopPlacementDefinition { TroopId = 211, SpawnpointId = 0 } },
                new PostBattleAction[0]));
            // The client syncs and starts the battle, and one frame runs before the helper
            // returns.
            client.SendRequest(new SyncBattleCommand.Request(false));
            client.SendRequest(new StartBattleCommand.Request());
            Host.Program.Frame(contexts);
            return (contexts, battle, client);
        }

        [Fact]
        public void AnInitiatedBattleIsBuiltFromBothArmiesOnServerAndClientAndItsEventsFire()
        {
            var events = new List<string>();
            var (contexts, battle, client) = StartBattle(events);

            var clientBattle = contexts["ClientBattle"].Container.Resolve<IClientBattleFacade>();
            // Server and client are checked through the common interface, so both must pass the
            // same assertions.
            foreach (ICommonBattleFacade side in new ICommonBattleFacade[] { battle, clientBattle })
            {
                Assert.Equal(1, side.Teams.AttackingTeam.Id);
                Assert.Equal(2, side.Teams.DefendingTeam.Id);
                Assert.Equal(Attacker, side.Commanders.Attacker.Id);
                Assert.Equal(Defender, side.Commanders.Defender.Id);
                var troops = side.Troops.All.ToList();
                Assert.Equal(new Vector2Int(0, 1), troops.Single(x => x.ParentTroopId == 111).Position);
                Assert.Equal(new Vector2Int(11, 1), troops.Single(x => x.ParentTroopId == 211).Position);
                // Each troop is queued for this round and the next, the faster attacker first.
                Assert.Equal(4, side.Queue.Count);
                // Initiative 6 against 4 is why the battle copy of troop 111 is current.
                Assert.Equal(troops.Single(x => x.ParentTroopId == 111).Id, side.Queue.CurrentTroopId);
                Assert.Equal(new Vector2Int(12, 10), side.Level.GetMap().Metadata.Size);
                Assert.True(side.IsBattleActive);
            }
            // All three event kinds must have fired at least once during setup.
            Assert.Contains("setup", events);
            Assert.Contains("command", events);
            Assert.Contains("begin", events);
            Host.Program.Stop(contexts);
        }

        /// <summary>
        /// The client's troop ends its turn and stands at (5, 4); the computer's troop (movement
        /// 6) stands at (2, 4). Every way past the client's troop leads through a hex next to it,
        /// where a move stops.
        /// </summary>
        private static (IBattleTroopState troop, IBattleTroopState enemy, IAiPool pool) StartApproach(IServerBattleFacade battle, IClientCommandProcessor client, Dictionary<string, SceneContext> contexts)
        {
            // The client's troop is current first. Ending its turn makes the computer's troop
            // current, and that troop becomes the approaching one.
            var enemy = battle.Troops.Current;
            client.SendRequest(new EndBattleTurnCommand.Request(enemy.Id));
            var troop = battle.Troops.Current;
            // Movement 6 lets the troop go on past its stop beside the enemy. Both positions are
            // changed on the server's battle only.
            troop.Stats.Movement.Overwrite(6);
            battle.Troops.UpdatePosition(troop.Id, new Vector2Int(2, 4));
            battle.Troops.UpdatePosition(enemy.Id, new Vector2Int(5, 4));
            return (troop, enemy, contexts["ServerBattle"].Container.Resolve<IAiPool>());
        }

        [Fact]
        public void TheBattleAiMovesOnFromAStopNextToTheEnemyToTheHexItMeleeAttacksFrom()
        {
            var (contexts, battle, client) = StartBattle();
            var (troop, enemy, pool) = StartApproach(battle, client, contexts);
            var option = pool.Option.Take<BattleMoveAndMeleeAttackOption>();
            var provider = ScriptableObject.CreateInstance<EditableConsiderationProvider>();
            // The option targets the enemy at (5, 4) from the hex (6, 4) on its far side, starting
            // from (2, 4). The same provider fills both consideration slots.
            option.Reinitialize(troop, enemy, new Vector2Int(6, 4), provider, provider);

            // The first move stops at (4, 5), next to the enemy, with moves left for (6, 4).
            option.Execute();

            // Ending on (6, 4) shows that the move continued after the stop beside the enemy. The
            // damage check accepts either lost health or lost units.
            Assert.Equal(new Vector2Int(6, 4), troop.Position);
            Assert.True(enemy.HealthLost > 0 || enemy.Stats.Size < 5);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheBattleAiMovesOnFromAStopNextToTheEnemyToTheHexItShootsFrom()
        {
            var (contexts, battle, client) = StartBattle();
            var (troop, enemy, pool) = StartApproach(battle, client, contexts);
            // A ranged offense and a range of 1 to 10 make the approaching troop a shooter.
            troop.Stats.RangedAttack.Offense.Overwrite(5);
            troop.Stats.RangedAttack.Range.Overwrite(new MinMax(1, 10));
            var option = pool.Option.Take<BattleMoveAndRangedAttackOption>();
            var provider = ScriptableObject.CreateInstance<EditableConsiderationProvider>();
            option.Reinitialize(troop, enemy, new Vector2Int(7, 4), provider, provider);

            // The first move stops at (4, 5), next to the enemy, with moves left for (7, 4).
            option.Execute();

            // Ending on (7, 4) shows that the shooter also moved on past its stop before firing.
            Assert.Equal(new Vector2Int(7, 4), troop.Position);
            Assert.True(enemy.HealthLost > 0 || enemy.Stats.Size < 5);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AShotPreviewedFromAnotherTileIsJudgedBlockedOrNotFromThatTile()
        {
            var (contexts, battle, _) = StartBattle();
            // The computer's troop shoots from (5, 4) at the client's on (2, 4) over a high tile
            // on (3, 4); the preview is for a shot from (2, 7), whose line passes no high tile.
            var archer = battle.Troops.All.Single(x => x.TeamId == 2);
            var target = battle.Troops.All.Single(x => x.TeamId == 1);
            archer.Stats.RangedAttack.Offense.Overwrite(5);
            archer.Stats.RangedAttack.Range.Overwrite(new MinMax(1, 10));
            battle.Troops.UpdatePosition(archer.Id, new Vector2Int(5, 4));
            battle.Troops.UpdatePosition(target.Id, new Vector2Int(2, 4));
            var map = battle.Level.GetMap();
            // The elevation is written into the server's map array at that tile's index.
            map.Contents.ElevationsArray[map.PointToIndex(new Vector2Int(3, 4))] = 2;

            // The preview is called without forceShotBlocked. It must match the call that forces
            // the shot unblocked, so the block check follows the given tile (2, 7) and not the
            // archer's real place on (5, 4).
            var preview = battle.Troops.CalculateDamage(archer, new Vector2Int(2, 7), target, DamageType.Ranged);

            // The same damage as a shot known to be clear.
            Assert.Equal(battle.Troops.CalculateDamage(archer, new Vector2Int(2, 7), target, DamageType.Ranged, forceShotBlocked: false).Damage, preview.Damage);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ABurrowUpThatIsBlockedNextToARangedEnemyCountsNoBurrowUp()
        {
            var (contexts, battle, client) = StartBattle();
            var clientBattle = contexts["ClientBattle"].Container.Resolve<IClientBattleFacade>();
            // The tracker is fed every response the client executes.
            var tracker = new BurrowUpAchievementTracker(clientBattle, contexts["ClientBattle"].Container.Resolve<IAchievementManager>(), AchievementName.BurrowUp_3, 1);
            client.OnResponseExecuted += tracker.CommandExecuted;
            // The client's troop on (0, 1) is burrowed and aims to surface on the tile of the
            // computer's shooting troop next to it, on (1, 1).
            var troop = battle.Troops.All.Single(x => x.TeamId == 1);
            var enemy = battle.Troops.All.Single(x => x.TeamId == 2);
            // The enemy is moved and given a ranged offense on both sides, so the client's tracker
            // sees the same board as the server.
            foreach (ICommonBattleFacade side in new ICommonBattleFacade[] { battle, clientBattle })
            {
                side.Troops.UpdatePosition(enemy.Id, new Vector2Int(1, 1));
                side.Troops.Get(enemy.Id).Stats.RangedAttack.Offense.Overwrite(5);
            }
            // The burrow target is set on the server's troop only, and that tile is already held
            // by the enemy.
            troop.BurrowTarget = new Vector2Int(1, 1);

            // The server runs the burrow up directly, without a client request.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerRequest(new BurrowUpCommand.Request { TroopId = troop.Id });

            // The client's copy stays on its spawn tile, and the tracker must not count the
            // attempt.
            Assert.Equal(new Vector2Int(0, 1), clientBattle.Troops.Get(troop.Id).Position);
            Assert.False(tracker.IsCompleted);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AnotherSpellCastBetweenTwoCastsOfASpellBreaksTheirSuccession()
        {
            var (contexts, battle, _) = StartBattle();
            var clientBattle = contexts["ClientBattle"].Container.Resolve<IClientBattleFacade>();
            // The tracker is built for the Advance spell and passed a count of 2.
            var tracker = new SpellSuccessionAchievementTracker(contexts["ClientBattle"].Container.Resolve<IAchievementManager>(), AchievementName.SilverTongue, 2, SpellTypes.Advance);
            var casts = new List<SpellTypes>();
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            client.OnResponseExecuted += tracker.CommandExecuted;
            // Records each executed cast, so the test can show that all three casts went through
            // and that the tracker stays incomplete because of their order.
            client.OnResponseExecuted += response => { if (response is CastBattleSpellCommand.Response cast) casts.Add(cast.Spell); };
            var own = new List<Vector2Int> { battle.Troops.All.Single(x => x.TeamId == 1).Position };
            var enemy = new List<Vector2Int> { new Vector2Int(5, 4) };
            foreach (ICommonBattleFacade side in new ICommonBattleFacade[] { battle, clientBattle })
            {
                // Both copies of the attacker get Order essence, and the enemy is moved to (5, 4),
                // the tile Repel is aimed at.
                side.Commanders.Get(Attacker).EssenceWallet.Add(EssenceType.Order, 200);
                side.Troops.UpdatePosition(side.Troops.All.Single(x => x.TeamId == 2).Id, enemy[0]);
            }
            var server = contexts["Server"].Container.Resolve<IServerCommandProcessor>();

            // The client's commander casts Advance, then Repel, then Advance again.
            server.ProcessServerRequest(new CastBattleSpellCommand.Request(1, SpellTypes.Advance, own));
            server.ProcessServerRequest(new CastBattleSpellCommand.Request(1, SpellTypes.Repel, enemy));
            server.ProcessServerRequest(new CastBattleSpellCommand.Request(1, SpellTypes.Advance, own));

            // All three casts ran, in order, with Repel between the two Advance casts.
            Assert.Equal(new[] { SpellTypes.Advance, SpellTypes.Repel, SpellTypes.Advance }, casts);
            Assert.False(tracker.IsCompleted);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AShotAtAStructurePreviewedFromAnotherTileIsJudgedFromThatTile()
        {
            var (contexts, battle, _) = StartBattle();
            // The computer's troop on (5, 4) would shoot at a structure on (2, 4) over a high tile
            // on (3, 4); the preview is for a shot from (2, 7), whose line passes no high tile.
            var archer = battle.Troops.All.Single(x => x.TeamId == 2);
            archer.Stats.RangedAttack.Offense.Overwrite(5);
            archer.Stats.RangedAttack.Range.Overwrite(new MinMax(1, 10));
            battle.Troops.UpdatePosition(archer.Id, new Vector2Int(5, 4));
            var map = battle.Level.GetMap();
            map.Contents.ElevationsArray[map.PointToIndex(new Vector2Int(3, 4))] = 2;
            // A separate Zenject container builds a server-side wall entity with 100 health on (2,
            // 4), outside the battle's own state, to serve as the shot's target.
            var container = new DiContainer();
            container.Bind<IMapEntityState>().FromInstance(new MapEntityState("wall", 900, 0,
                new IMapEntityComponentOverridableData[] { new HealthComponentOverridableData { MaxHealth = 100 } }, true,
                MapEntityCategory.Obstacle, default) { Position = new Vector2Int(2, 4) });
            var structure = container.Instantiate<ServerMapEntity>();
            // Binding the entity as IMapEntity before the health component is instantiated makes
            // it available to that component's injection. The component is then attached to the
            // entity.
            container.Bind<IMapEntity>().FromInstance(structure);
            structure.SetComponents(new IMapEntityComponent[] { container.Instantiate<ServerHealthComponent>() });

            // The preview from (2, 7) must carry the same ranged multiplier as the damage
            // calculated for a shot from that tile.
            var preview = battle.Troops.GetAttackPreview(archer, new Vector2Int(2, 7), structure);

            // The multiplier of the shot itself from that tile.
            Assert.Equal(battle.Troops.CalculateDamage(archer, new Vector2Int(2, 7), structure).RangedDamageMultiplier, preview.RangedDamageMultiplier);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AnEffectATroopBringsIntoTheBattleChangesItsStatOnceTheBattleIsInitiated()
        {
            // The shipped effect type 1 adds 2 movement to its owner; the defender's troop (movement 3) has it.
            var (contexts, battle, client) = StartBattle(defenderEffect: (BacteriaTypes)1);

            var clientBattle = contexts["ClientBattle"].Container.Resolve<IClientBattleFacade>();
            foreach (ICommonBattleFacade side in new ICommonBattleFacade[] { battle, clientBattle })
            {
                // Troop 211 has 3 + 2 = 5 movement on both sides, while troop 111, without the
                // effect, keeps its 3.
                Assert.Equal(5, side.Troops.All.Single(x => x.ParentTroopId == 211).Stats.Movement.GetValue());
                Assert.Equal(3, side.Troops.All.Single(x => x.ParentTroopId == 111).Stats.Movement.GetValue());
            }
            Host.Program.Stop(contexts);
        }

        /// <summary>
        /// The client begins Aleah's attack as the battle screens would: the attack, her troops'
        /// placement and the sync, until the enemy's troops have reached the client's battle.
        /// </summary>
        private static void AttackFromTheShippedGame(Dictionary<string, SceneContext> contexts, int aleahId, int enemyId)
        {
            // The attack is sent and one frame runs before placement. Then every battling troop of
            // the attacker is placed on spawn points 0, 1, 2 and so on, in list order.
            var clientAdventure = contexts["ClientAdventure"].Container.Resolve<SongsOfConquest.Client.Gamestate.IClientAdventureFacade>();
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var waiter = contexts["Client"].Container.Resolve<SongsOfConquest.Client.ICommandWaiter>();
            var clientBattle = contexts["ClientBattle"].Container.Resolve<IClientBattleFacade>();
            client.SendRequest(new AttackCommanderCommand.Request(aleahId, enemyId));
            Host.Program.Frame(contexts);
            var placement = clientAdventure.GetAllBattlingTroopsForCommander(aleahId).Select((troop, i) => new BattleTroopPlacementDefinition { TroopId = troop.Id, SpawnpointId = i });
            client.SendRequest(new DeclareTroopPlacementCommand.Request(aleahId, placement.ToArray(), false));
            client.SendRequest(new SyncBattleCommand.Request(false));
            // The client plays the responses out once the adventure's view has walked the commander, then syncs the battle.
            Frames.Until(contexts, () => !waiter.IsWaiting && clientBattle.Troops.All.Any(troop => troop.CommanderId == enemyId));
        }

        /// <summary>
        /// From the shipped game, twice: Aleah attacks team 1's commander, the player ends the
        /// first turn, the computer surrenders, the result screen finalizes the battle and the
        /// battle's view scene is unloaded, as the battle screens would, which disposes the view;
        /// the second battle, against a commander spawned for team 1, logs no error.
        /// </summary>
        [Fact]
        public void AnUnloadedBattleSceneDisposesItsViewAndTheNextBattleLogsNoError()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, System.IO.Path.Combine(assets, Host.Program.ShippedSave));
            var adventure = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            var clientAdventure = contexts["ClientAdventure"].Container.Resolve<SongsOfConquest.Client.Gamestate.IClientAdventureFacade>();
            var clientBattle = contexts["ClientBattle"].Container.Resolve<IClientBattleFacade>();
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var server = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            var aleah = adventure.Commanders.All.Single(x => x.TeamId == 0);
            var ambertina = adventure.Commanders.All.Single(x => x.TeamId == 1);
            var scene = SongsOfConquest.Client.Menu.Loading.SceneType.Battle.SceneName;
            // Console.Error is captured across both battles, and the log is checked for error
            // lines at the end.
            var log = new System.IO.StringWriter();
            var error = System.Console.Error;
            System.Console.SetError(log);
            // The commander first walks to (6, 2), and both attacks are sent from there.
            client.SendRequest(new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(6, 2)));
            for (var fight = 0; fight < 2; fight++)
            {
                // For the second fight a new team-1 commander is spawned on (8, 1). The attack is
                // aimed at whichever team-1 commander is still alive.
                if (fight == 1)
                {
                    server.ProcessServerRequest(new SpawnCommanderCommand.Request(ambertina.Reference, 1, new Vector2Int(8, 1), SpawnCommanderCommand.SpawnCommanderReason.FreeSpawn));
                }
                AttackFromTheShippedGame(contexts, aleah.Id, adventure.Commanders.All.Single(x => x.TeamId == 1 && x.IsAlive).Id);
                // The battle view scene is loaded additively, and its context is read straight
                // away, before the battle is readied.
                contexts["ClientBattle"].Container.Resolve<ZenjectSceneLoader>().LoadSceneAsync(scene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                var view = contexts["ClientBattleView"];
                // The client readies and ends its first turn. The server then surrenders for team
                // 1, and the test waits until the client's battle is no longer active.
                clientBattle.Commands.Ready();
                Host.Program.Frame(contexts);
                clientBattle.Commands.EndTurn();
                server.ProcessServerRequest(new SurrenderBattleCommand.Request(1));
                Frames.Until(contexts, () => !clientBattle.IsBattleActive);
                // Finalizing is what the result screen would do. The scene is unloaded only after
                // the client reports the battle finalized.
                clientAdventure.Commands.FinalizeBattle();
                Frames.Until(contexts, () => clientBattle.IsBattleFinalized);
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene));
                // The view's context goes with its scene, disposed: its effects no longer follow the battle.
                Assert.False(view);
                // No handler is left on the essence event, so the disposed view has let go of the
                // battle's commands.
                Assert.Null(clientBattle.Commands.OnTroopGenerateEssence);
            }
            System.Console.SetError(error);
            // Only lines tagged [Error] fail the test; other output in the log is allowed.
            Assert.DoesNotContain("[Error]", log.ToString());
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AnInstantBattleInWhichAnArmyLosesAlmostAllItsHealthIsNoDraw()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            AddArmies(contexts, null);
            // The attacker's army is three troops of one unit of 10 health each; losing 0.99 of
            // its 30 health takes 29 and leaves one point.
            foreach (var scene in new[] { "ServerAdventure", "ClientAdventure" })
            {
                var state = contexts[scene].Container.Resolve<IAdventureState>();
                state.Troops.Add(Troop(112, 1, Attacker));
                state.Troops.Add(Troop(113, 1, Attacker));
                // Every team-1 troop, including the one AddArmies made, is cut to a single unit.
                foreach (var troop in state.Troops.Where(x => x.TeamId == 1))
                {
                    troop.Stats.Size = 1;
                }
                // Every team gets the Fair difficulty before the instant battle is resolved.
                foreach (var team in state.Teams)
                {
                    team.AiDifficulty = SongsOfConquest.Common.Ai.AiDifficulty.Fair;
                }
            }
            var adventure = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();

            // The attacker sees a futile fight, the defender a simple one.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerRequest(new InstantBattleCommand.Request(
                Attacker, Defender, new PostBattleAction[0],
                new ThreatLevelPayload { threatLevel = ThreatLevel.Simple, threatValue = 0.125f }, ThreatLevelPayload.suicide));
            // One frame runs before the result is read from the server's adventure.
            Host.Program.Frame(contexts);

            // The battle is no draw: the loser's commander is killed and the winner keeps a troop.
            var winner = Assert.Single(new[] { Attacker, Defender }, id => adventure.Commanders.Get(id).IsAlive);
            // The winner's army must still hold at least one troop with units left.
            Assert.Contains(adventure.Troops.GetForCommander(winner), troop => troop.Stats.Size > 0);
            Host.Program.Stop(contexts);
        }

        /// <summary>
        /// From the shipped game: the human commander walks up to the AI's commander and attacks
        /// it; the client does what the battle screens would (troop placement, sync, ready, the
        /// troops' moves, the Advance spell, the result screen's finalize).
        /// </summary>
        [Fact]
        public void AnAttackFromTheShippedGameIsFoughtOutAgainstTheBattleAiAndItsResultReachesTheAdventure()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, System.IO.Path.Combine(assets, Host.Program.ShippedSave));
            var adventure = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            var clientAdventure = contexts["ClientAdventure"].Container.Resolve<SongsOfConquest.Client.Gamestate.IClientAdventureFacade>();
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            Host.Program.Frame(contexts);
            var aleah = adventure.Commanders.All.Single(x => x.TeamId == 0);
            var ambertina = adventure.Commanders.All.Single(x => x.TeamId == 1);
            // Drills, the research of team 0's library, adds 2 to its troops' movement.
            var library = adventure.MapEntities.All.Single(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanLibrary);
            clientAdventure.Commands.BuyResearch(library.Id, (ResearchTypes)1, 0);
            var results = new List<IBattleResult>();
            // Collects every battle result the client executes; the loop below stops once one has
            // arrived.
            client.OnResponseExecuted += response => { if (response is BattleResultCommand.Response result) results.Add(result.Result); };

            client.SendRequest(new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(6, 2)));
            AttackFromTheShippedGame(contexts, aleah.Id, ambertina.Id);
            var battle = contexts["ServerBattle"].Container.Resolve<IServerBattleFacade>();
            var clientBattle = contexts["ClientBattle"].Container.Resolve<IClientBattleFacade>();
            var waiter = contexts["Client"].Container.Resolve<SongsOfConquest.Client.ICommandWaiter>();
            // The battle's view scene loads on top of the adventure and shows both troops.
            contexts["ClientBattle"].Container.Resolve<ZenjectSceneLoader>().LoadSceneAsync(SongsOfConquest.Client.Menu.Loading.SceneType.Battle.SceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            var views = contexts["ClientBattleView"].Container.Resolve<SongsOfConquest.Client.Battle.View.IBattleViewManager>();
            // The view scene must hold a troop view for every troop of the server's battle.
            Assert.All(battle.Troops.All, troop => Assert.True(views.HasTroopView(troop.Id)));
            clientBattle.Commands.Ready();
            // The walker is the attacker and the team-1 commander the defender.
            Assert.Equal(new[] { aleah.Id, ambertina.Id }, new[] { battle.Commanders.Attacker.Id, battle.Commanders.Defender.Id });
            var attacks = new List<int>();
            // Records the team of each attacking troop, so that attacks by both sides can be
            // checked.
            battle.Commands.OnAttack += payload => attacks.Add(battle.Troops.Get(payload.AttackerId).TeamId);
            var human = battle.Troops.All.Single(x => x.TeamId == 0);
            var ai = battle.Troops.All.Single(x => x.TeamId == 1);
            var aiStart = ai.Position;
            // The battle troop moves as far as its adventure troop, the research's effect included.
            Assert.Equal(6, adventure.Troops.Get(human.ParentTroopId).Stats.Movement.GetValue());
            Assert.Equal(6, human.Stats.Movement.GetValue());

            // The player acts once the client has played out every turn the server began.
            var turns = new int[2];
            // Holds the server's turn count at the last cast, so Advance is cast at most once per
            // turn.
            var castTurn = -1;
            // Separate server and client turn counters show whether the client has played out
            // every turn the server began.
            battle.Commands.OnNewTurn += _ => turns[0]++;
            clientBattle.Commands.OnNewTurn += _ => turns[1]++;
            // Advance adds 2 movement to the troop it is cast on, on server and client.
            for (var frame = 0; frame < 3000 && results.Count == 0; frame++)
            {
                Host.Program.Frame(contexts);
                // The player acts only when the battle is active, both turn counts match, no
                // response is pending and team 0 is current on the client.
                if (!battle.IsBattleActive || turns[0] != turns[1] || waiter.IsWaiting || clientBattle.Teams.Current.Id != 0)
                {
                    continue;
                }
                var movement = human.Stats.Movement.GetValue();
                var cast = new List<Vector2Int> { human.Position };
                if (castTurn != turns[0] && clientBattle.Commands.CanCastSpell(0, SpellTypes.Advance, cast))
                {
                    castTurn = turns[0];
                    clientBattle.Commands.CastSpell(0, SpellTypes.Advance, cast);
                    // The server copy shows +2 movement right away. The client copy is waited on
                    // for up to 300 frames and must then match.
                    Assert.Equal(movement + 2, human.Stats.Movement.GetValue());
                    for (var wait = 0; wait < 300 && clientBattle.Troops.Get(human.Id).Stats.Movement.GetValue() != movement + 2; wait++)
                    {
                        Host.Program.Frame(contexts);
                    }
                    Assert.Equal(movement + 2, clientBattle.Troops.Get(human.Id).Stats.Movement.GetValue());
                }
                // An attack is preferred whenever it is possible, and it ends this frame's action.
                if (clientBattle.Commands.CanAttack(human.Id, ai.Position))
                {
                    clientBattle.Commands.Attack(human.Id, ai.Position);
                    continue;
                }
                // Otherwise the troop moves to the reachable tile closest to the enemy in
                // straight-line distance. The candidates are all 120 tiles of a 12 by 10 grid.
                var moves = Enumerable.Range(0, 120).Select(i => new Vector2Int(i % 12, i / 12)).Where(p => clientBattle.Commands.CanMove(human.Id, p));
                clientBattle.Commands.Move(human.Id, moves.OrderBy(p => Vector2Int.Distance(p, ai.Position)).First());
            }

            // The battle must be over, the AI's troop must have moved, both teams must have
            // attacked, and exactly one result must have arrived.
            Assert.False(battle.IsBattleActive);
            Assert.NotEqual(aiStart, ai.Position);
            Assert.Contains(0, attacks);
            Assert.Contains(1, attacks);
            Assert.Single(results);
            // The result screen finalizes the battle: the loser's commander is killed and the
            // winner's army keeps the troops it has left.
            clientAdventure.Commands.FinalizeBattle();
            for (var frame = 0; frame < 600 && !clientBattle.IsBattleFinalized; frame++)
            {
                Host.Program.Frame(contexts);
            }
            // The side whose battle troop still has units is the winner. Its battle troop is the
            // survivor whose size must carry over.
            var (winner, loser, survivor) = human.Stats.Size > 0 ? (aleah, ambertina, human) : (ambertina, aleah, ai);
            // On both the server's and the client's adventure, the loser is dead with no troops
            // left. The winner lives, and the surviving adventure troop takes its battle size.
            foreach (ICommonAdventureFacade side in new ICommonAdventureFacade[] { adventure, clientAdventure })
            {
                Assert.False(side.Commanders.Get(loser.Id).IsAlive);
                Assert.True(side.Commanders.Get(winner.Id).IsAlive);
                Assert.Empty(side.Troops.GetForCommander(loser.Id));
                Assert.Equal(survivor.Stats.Size, side.Troops.Get(survivor.ParentTroopId).Stats.Size);
            }
            Assert.True(clientBattle.IsBattleFinalized);
            Host.Program.Stop(contexts);
        }

        /// <summary>
        /// From the shipped game: Aleah attacks Ambertina and surrenders the battle, the result
        /// screen finalizes it, and team 0, now without a commander, surrenders the game.
        /// </summary>
        [Fact]
        public void SurrenderingAfterAleahHasLostHerBattleCountsOneLoss()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, System.IO.Path.Combine(assets, Host.Program.ShippedSave));
            var clientAdventure = contexts["ClientAdventure"].Container.Resolve<SongsOfConquest.Client.Gamestate.IClientAdventureFacade>();
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var clientBattle = contexts["ClientBattle"].Container.Resolve<IClientBattleFacade>();
            var waiter = contexts["Client"].Container.Resolve<SongsOfConquest.Client.ICommandWaiter>();
            Host.Program.Frame(contexts);
            var aleah = clientAdventure.Commanders.All.Single(x => x.TeamId == 0);
            client.SendRequest(new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(6, 2)));
            AttackFromTheShippedGame(contexts, aleah.Id, clientAdventure.Commanders.All.Single(x => x.TeamId == 1).Id);
            clientBattle.Commands.Ready();
            // Team 0 surrenders its own battle.
            client.SendRequest(new SurrenderBattleCommand.Request(0));
            // Waits until the battle has ended and no response is still pending.
            for (var frame = 0; frame < 600 && (clientBattle.IsBattleActive || waiter.IsWaiting); frame++)
            {
                Host.Program.Frame(contexts);
            }
            clientAdventure.Commands.FinalizeBattle();
            for (var frame = 0; frame < 600 && !clientBattle.IsBattleFinalized; frame++)
            {
                Host.Program.Frame(contexts);
            }
            Assert.False(clientAdventure.Commanders.Get(aleah.Id).IsAlive);
            var lost = new List<int>();
            // The handler is attached only after the battle is finalized, so only the game
            // surrender is recorded.
            clientAdventure.Commands.OnTeamLost += payload => lost.Add(payload.TeamId);
            // The stats domain is the one for the level's start mode, and its loss count is read
            // before the surrender.
            Assert.True(contexts["Project"].Container.Resolve<IPlayerStatsWriter>().Stats.TryGetDomain(clientAdventure.Level.StartInfo.Mode, out var stats));
            var gamesLost = stats.GamesLost;

            client.SendRequest(new SurrenderAdventureGameCommand.Request(0));
            for (var frame = 0; frame < 30; frame++)
            {
                Host.Program.Frame(contexts);
            }
            // Team 0 is reported lost exactly once, and the loss count grows by one.
            Assert.Equal(new[] { 0 }, lost);
            Assert.Equal(gamesLost + 1, stats.GamesLost);
            Host.Program.Stop(contexts);
        }
    }
}

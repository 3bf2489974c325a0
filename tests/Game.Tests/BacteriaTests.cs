using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fennelia.Networking.Commands;
using SongsOfConquest;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Battle")]
    public class BacteriaTests
    {
        [Fact]
        public void AnEffectAddedByTheServerReachesTheTroopOnBothSidesAndOneSentByAClientIsRefused()
        {
            // The effect's definition: a generic effect with no modifiers, under type 1.
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var effect = ScriptableObject.CreateInstance<GenericBacteriaInstaller>();
            typeof(ManifestableObject).GetField("_id", flags).SetValue(effect, (ushort)1);
            var manifest = ScriptableObject.CreateInstance<BacteriaManifest>();
            typeof(BacteriaManifest).BaseType.GetField("_objects", flags).SetValue(manifest, new List<AbstractBacteriaInstaller> { effect });
            Resources.Register(BattleLookupsInstaller.BacteriaManifestPath, manifest);
            var (contexts, battle, client) = BattleTests.StartTinyBattle();
            var server = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            var type = (BacteriaTypes)1;

            server.ProcessServerRequest(new AddBattleBacteriaCommand.Request(10, typeof(BattleTroopState), type,
                new BacteriaDuration(BacteriaDurationType.BattleRound, 1)));

            Assert.Contains(battle.Troops.Get(10).Bacterias, b => b.BacteriaType == type);
            var clientBattle = contexts["ClientBattle"].Container.Resolve<IClientBattleFacade>();
            Assert.Contains(clientBattle.Troops.Get(10).Bacterias, b => b.BacteriaType == type);

            // Clients can never add effects.
            client.SendRequest(new AddBattleBacteriaCommand.Request(20, typeof(BattleTroopState), type,
                new BacteriaDuration(BacteriaDurationType.BattleRound, 1)));
            Assert.DoesNotContain(battle.Troops.Get(20).Bacterias, b => b.BacteriaType == type);
            Host.Program.Stop(contexts);
        }
    }
}

/*
 * Binds the adventure AI's settings and decision helpers, then runs the shared AI install for the
 * Adventure context, then binds the difficulty system and the chat bot.
 */
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Battle;
using Zenject;

namespace SongsOfConquest.Server.Ai.Adventure
{
    /// <summary>
    /// Installs the computer opponents of an adventure on the server.
    /// </summary>
    public class ServerAdventureAiInstaller : Installer<ServerAdventureAiInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<AiSettings>().AsSingle();

            Container.BindInterfacesAndSelfTo<PredicamentValidator>().AsSingle();
            Container.BindInterfacesAndSelfTo<PreferenceSelector>().AsSingle();

            // The three battle settings are typed nulls here, whereas ServerBattleInstaller loads
            // all three from data; the casts give each null its parameter type.
            AiInstaller.Install(Container, BindingLocation.Server, ContextIdentifier.Adventure,
                (AiBattleActionsProvider.Settings)null, (AiLongTermBattleOptionProvider.Settings)null, (BattleAiDefines)null);

            Container.BindInterfacesAndSelfTo<AiDifficultyReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<AiChatBot>().AsSingle();
        }
    }
}

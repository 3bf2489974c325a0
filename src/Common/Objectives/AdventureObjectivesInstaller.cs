using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Objectives.Story;
using Zenject;

namespace SongsOfConquest.Common.Objectives
{
    /// <summary>
    /// Runs the objective registrations (ObjectiveInstaller.InstallBindings) as a scene installer
    /// of an adventure container, once that container has the adventure facade and the story
    /// objectives the managers read; installers binding those go first. The story objective manager
    /// is also made visible to the parent container, where the command handlers are created.
    /// </summary>
    public class AdventureObjectivesInstaller : Installer<AdventureObjectivesInstaller>
    {
        public override void InstallBindings()
        {
            if (!Container.HasBinding<ICommonAdventureFacade>() || !Container.HasBinding<IStoryObjectiveProvider>())
            {
                UnityEngine.Debug.Log("AdventureObjectivesInstaller: no adventure facade or story objectives bound; no objectives.");
                return;
            }

            ObjectiveInstaller.InstallBindings(Container);

            // The side's command processor creates the story objective command's handlers through
            // the parent (server or client) container, which cannot see this one; the manager
            // they inject is bound there too, resolved from this container.
            var adventure = Container;
            var parent = Container.ParentContainer;
            if (parent != null && !parent.HasBinding<IStoryObjectiveManager>())
            {
                parent.Bind<IStoryObjectiveManager>().FromMethod(_ => adventure.Resolve<IStoryObjectiveManager>()).AsSingle();
            }
        }
    }
}

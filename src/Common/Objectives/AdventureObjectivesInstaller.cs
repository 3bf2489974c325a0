using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Objectives.Story;
using Zenject;

namespace SongsOfConquest.Common.Objectives
{
    /// <summary>
    /// Runs the objective registrations in an adventure container that has the facade and story objectives.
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

            // The story objective command's handlers are created through the parent container.
            AdventureLookupsInstaller.ExportOne<IStoryObjectiveManager>(Container, Container.ParentContainer);
        }
    }
}

/*
 * Registers the three objective managers as singletons in a Zenject container, and can copy
 * providers already built in one context into another container.
 */
using SongsOfConquest.Common.Objectives.Story;
using SongsOfConquest.Common.Objectives.WinConditions;
using Fennelia.Networking;
using Zenject;

namespace SongsOfConquest.Common.Objectives
{
    public static class ObjectiveInstaller
    {
        public static void InstallBindings(DiContainer container)
        {
            // BindInterfacesTo exposes each manager under all of its interfaces, so Zenject also
            // calls its Initialize and Dispose; NonLazy creates the manager at install time.
            container.BindInterfacesTo<StoryObjectiveManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<WinConditionObjectiveManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<LoseConditionObjectiveManager>().AsSingle().NonLazy();
        }
        
        public static void RebindFromContext(IContext context, DiContainer container)
        {
            var objectiveProviders = context.GetAllInstances<IObjectiveProvider>();
            
            foreach (var provider in objectiveProviders)
            {
                // Binding by instance shares the existing manager objects instead of creating new
                // ones.
                container.Bind<IObjectiveProvider>().FromInstance(provider);
            }
            
            var storyObjectiveManager = context.GetInstance<IStoryObjectiveManager>();
            container.Bind<IStoryObjectiveManager>().FromInstance(storyObjectiveManager);
        }
    }
}

/*
 * Registers the criteria services with Zenject as singletons bound to their interfaces. The four
 * checkers are bound only for injection into GameCriteria, so these bindings do not satisfy
 * requests from other classes. The variable manager is bound without that condition and so serves
 * any consumer.
 */
using Fennelia.Utilities.Criteria.Global;
using Fennelia.Utilities.Criteria.MapEntity;
using Fennelia.Utilities.Criteria.Team;
using Fennelia.Utilities.Criteria.Wielder;
using Zenject;

namespace Fennelia.Utilities.Criteria
{
    public static class GameCriteriaInstaller
    {
        public static void Install(DiContainer container)
        {
            container.BindInterfacesTo<GameCriteria>().AsSingle();
            container.BindInterfacesTo<Team.Checker>().AsSingle().WhenInjectedInto<GameCriteria>();
            container.BindInterfacesTo<Wielder.Checker>().AsSingle().WhenInjectedInto<GameCriteria>();
            container.BindInterfacesTo<MapEntity.Checker>().AsSingle().WhenInjectedInto<GameCriteria>();
            container.BindInterfacesTo<Global.Checker>().AsSingle().WhenInjectedInto<GameCriteria>();
            container.BindInterfacesTo<GameCriteriaVariableManager>().AsSingle();
        }
    }
}

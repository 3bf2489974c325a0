/*
 * Defines the marketplace map entity as a blueprint plus client and server component types. Its
 * overridable data is empty, and its static data holds only a standalone flag. That flag decides
 * which teams may use the marketplace: a standalone one accepts any team, otherwise only the team
 * that owns the entity. The common component also counts how many unpillaged marketplaces the
 * owning team holds. The server component has no interaction or trigger handling of its own.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class MarketplaceComponent : AbstractMapEntityComponentBlueprint
    {
        [Serializable]
        public class MarketplaceComponentOverridableData : IMapEntityComponentOverridableData
        {
        }

        [Serializable]
        public class MarketplaceComponentStaticData : IMapEntityComponentStaticData
        {
            public bool IsStandalone;
        }

        /// <summary>
        /// Client and server subclasses supply the facade through _commonFacade, so the shared
        /// checks run the same way on both sides.
        /// </summary>
        public abstract class
            CommonMarketplaceComponent : AbstractAdventureMapEntityComponent<MessageTriggerComponentOverridableData,
                MarketplaceComponentStaticData, IMarketplaceComponent>, IMarketplaceComponent
        {
            protected abstract ICommonAdventureFacade _commonFacade { get; }

            public override MapEntityValidationResult CanInteract(int interactorId)
            {
                var commander = _commonFacade.Commanders.Get(interactorId);
                // A team allowed to use the marketplace gets InteractAndProceed at once. Every
                // other commander falls back to the base component's check.
                if (IsCorrectTeam(commander.TeamId))
                {
                    return new MapEntityValidationResult()
                    {
                        Result = MapEntityValidationResult.ResultType.InteractAndProceed,
                        ComponentType = GetType(),
                        LocalizationKey = null
                    };
                }
                
                return base.CanInteract(interactorId);
            }

            /// <summary>
            /// Selection is a strict yes or no by team: the right team gets InteractAndProceed and
            /// any other team gets IgnoreAndStop.
            /// </summary>
            public override MapEntityValidationResult CanSelect(int teamId)
            {
                var correctTeam = IsCorrectTeam(teamId);
                return new MapEntityValidationResult()
                {
                    Result = correctTeam
                        ? MapEntityValidationResult.ResultType.InteractAndProceed
                        : MapEntityValidationResult.ResultType.IgnoreAndStop,
                    ComponentType = GetType(),
                    LocalizationKey = null
                };
            }

            /// <summary>
            /// Counts the marketplaces owned by this entity's owning team that are not pillaged.
            /// For example, three owned with one pillaged gives 2.
            /// </summary>
            public int GetTeamCount()
            {
                int teamId = _commonFacade.MapEntities.GetOwningTeamId(Entity.Id);
                return _commonFacade.MapEntities.GetAllOwnedEntitiesWithComponent<IMarketplaceComponent>(teamId)
                    .Count(x => !x.GetIsPillaged());
            }
            
            /// <summary>
            /// Standalone marketplaces skip the ownership test and accept any team.
            /// </summary>
            private bool IsCorrectTeam(int teamId)
            {
                if (StaticData.IsStandalone)
                {
                    return true;
                }
                return teamId == _commonFacade.MapEntities.GetOwningTeamId(Entity.Id);
            }
        }

        public class ClientMarketplaceComponent : CommonMarketplaceComponent, IClientMapEntityComponent
        {
            [Inject] private IClientAdventureFacade _adventureFacade;
            protected override ICommonAdventureFacade _commonFacade => _adventureFacade;
        }

        public class ServerMarketplaceComponent : CommonMarketplaceComponent, IServerMapEntityComponent
        {
            [Inject] private IServerAdventureFacade _adventureFacade;
            protected override ICommonAdventureFacade _commonFacade => _adventureFacade;

            public void HandleInteractResult(int interactorId, IMapEntityResult result)
            {
            }

            public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
            {
            }
        }

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new MarketplaceComponentOverridableData();
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new MarketplaceComponentStaticData();
        }

        /// <summary>
        /// The blueprint maps to these two runtime types; it names no AI component type.
        /// </summary>
        public override Type ServerComponentType => typeof(ServerMarketplaceComponent);
        public override Type ClientComponentType => typeof(ClientMarketplaceComponent);
    }
}

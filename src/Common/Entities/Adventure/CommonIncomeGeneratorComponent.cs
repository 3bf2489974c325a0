/*
 * Turns an entity's income tables into team income. The shared part computes the current income,
 * the client builds visit tooltips from it, and the server keeps the team's registered income in
 * step with game events. On the server, Initialize subscribes to team statistics, research,
 * pillage, level and claim events and registers income once. LateInitialize then grants a one-off
 * recruitment pool to newly created entities. Later events run RecalculateIncome, which
 * unregisters the old entry before registering one chosen by claim state; _registeredTeamId
 * remembers the team to withdraw from, and Dispose removes handlers and income.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using SongsOfConquest.LevelEditor;
using Zenject;
using SongsOfConquest.Common.Events;

#nullable enable

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonIncomeGeneratorComponent
        : AbstractAdventureMapEntityComponent<IncomeGeneratorComponentOverridableData, IncomeGeneratorComponentStaticData, IIncomeGeneratorComponent>, IIncomeGeneratorComponent
    {
        [Inject] protected ICommonAdventureFacade _adventureFacade;
        [Inject] protected IGameConfig _gameConfig;

        /// <summary>
        /// Exposes the static per-level tables that GetDefinitionForLevel searches.
        /// </summary>
        public IncomeGeneratorLevelDefinition[] IncomePerLevel => StaticData.IncomePerLevel;

        /// <summary>
        /// A pillaged entity yields an income with empty lists. Otherwise the table for the current
        /// level is scaled by the overridable multiplier, the config multipliers and the owning
        /// team's dwelling bonuses. The size is null when the entity has no building component, and
        /// that leaves the result without troops.
        /// </summary>
        public IncomeDefinition GetCurrentIncome()
        {
            if (Entity.GetIsPillaged())
            {
                return new IncomeDefinition(new List<Resource>(), new List<TroopIncome>());
            }

            int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
            var buildingComponent = Entity.GetComponent<IIsBuildingComponent>();

            return StaticData.GetDefinitionForLevel(
                _gameConfig,
                OverridableData,
                _adventureFacade,
                GetCurrentLevel(),
                owningTeamId,
                Entity.Id,
                buildingComponent?.Size);
        }
    }

    /// <summary>
    /// The client side only shapes visit details for display and registers no income.
    /// </summary>
    public class ClientIncomeGeneratorComponent : CommonIncomeGeneratorComponent, IClientMapEntityComponent
    {
        [Inject] protected ILocalizationHandler _localization;

        /// <summary>
        /// Post-visit details carry just the name key, and the information list stays empty.
        /// </summary>
        public override IDetails GetDidVisitDetails(int interactorId)
        {
            var informationLines = new List<string>();

            return new MapEntityDidVisitDetails
            {
                NameKey = Entity.NameKey,
                InformationLines = informationLines
            };
        }

        /// <summary>
        /// The hint comes from the live income. Any resources mark a source of riches; failing
        /// that, any troops mark a source of power; otherwise the hint is None, so a pillaged
        /// entity shows None. The interaction is always offered as a claim.
        /// </summary>
        public override IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload)
        {
            var hint = MapEntityPreVisitDetails.PreVisitHint.None;

            var income = GetCurrentIncome();
            // The property pattern is false for a null array as well as for an empty one.
            if (income.Resources is
                {
                    Length: > 0
                })
            {
                hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfRiches;
            }
            else if (income.Troops is
                     {
                         Length: > 0
                     })
            {
                hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower;
            }

            return new MapEntityPreVisitDetails
            {
                NameKey = Entity.NameKey,
                Hint = hint,
                IsGuarded = payload.IsGuarded,
                ShowInteraction = payload.ShowInteraction,
                InteractionType = AdventureInteractionType.Claim
            };
        }
    }

    /// <summary>
    /// The server side owns this entity's team income registration and reacts to each event that
    /// can change it.
    /// </summary>
    public class ServerIncomeGeneratorComponent : CommonIncomeGeneratorComponent, IServerMapEntityComponent
    {
        #region FIELDS

        [Inject]
        private IServerCommandProcessor _commandProcessor;

        /// <summary>
        /// Holds -1 until a registration records a team. This is the team id sent when
        /// unregistering, so it has to track the last team actually registered.
        /// </summary>
        private int _registeredTeamId = -1;

        /// <summary>
        /// Set only when Initialize had to register fresh income. LateInitialize consumes it to
        /// grant the starting recruitment pool once; an entity whose income was already registered
        /// gets no pool.
        /// </summary>
        private bool _isNewlyCreated;

        #endregion FIELDS

        #region PUBLIC METHODS  

        /// <summary>
        /// Interaction results need no handling here; income follows claim, level and team events
        /// instead.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {

        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {

        }

        /// <summary>
        /// Handlers are attached before the first registration so that later changes are caught. If
        /// the owning team already has this entity's income registered, only the team id is
        /// recorded so that unregistering targets it. Otherwise claim income is registered and the
        /// entity is marked as new.
        /// </summary>
        public override void Initialize()
        {
            _adventureFacade.Commands.OnTeamStatisticsChanged += HandleTeamStatisticsChanged;
            _adventureFacade.Commands.OnResearchStateChanged += HandleResearchStateChanged;
            _adventureFacade.Commands.OnBuildingPillaged += HandleBuildingPillaged;

            if (Entity.TryGetComponent(out ILevelComponent levelComponent))
            {
                levelComponent.OnLevelSet += HandleLevelSet;
            }

            // Claim events come from this entity or from the nearest ancestor that has a claimable
            // component.
            RegisterClaimableComponentHandler(Entity, false);

            int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
            if (_adventureFacade.Teams.HasRegisteredIncome(owningTeamId, Entity.Id))
            {
                _registeredTeamId = owningTeamId;
            }
            else
            {
                RegisterClaimIncome();
                _isNewlyCreated = true;
            }
        }

        /// <summary>
        /// Runs after Initialize and clears the new-entity flag, so this path grants the pool at
        /// most once.
        /// </summary>
        public override void LateInitialize()
        {
            if (!_isNewlyCreated)
            {
                return;
            }

            if (Entity.TryGetComponent(out ILevelComponent levelComponent))
            {
                GiveInitialRecruitmentPool(levelComponent.Level);
            }

            _isNewlyCreated = false;
        }

        /// <summary>
        /// Looks up the table for exactly this level, unlike GetDefinitionForLevel, which falls
        /// back to a lower one. A missing level grants nothing, and duplicated levels make
        /// SingleOrDefault throw. Each research-allowed troop with a positive InitialInstantIncome
        /// becomes a pool entry scaled by the config troop multiplier and rounded up: 3 × 1.2 =
        /// 3.6, which gives 4. The overridable multiplier is not applied here.
        /// </summary>
        private void GiveInitialRecruitmentPool(int level)
        {
            var statics = StaticData.IncomePerLevel;

            var levelDefinition = statics.SingleOrDefault(x => x.Level == level);
            if (levelDefinition == null)
            {
                return;
            }

            // Research is looked up for _registeredTeamId, which is still -1 if no income has been
            // registered.
            var researchIds = _adventureFacade.Research.GetGlobalAndLocal(_registeredTeamId, Entity.Id)
                .Select(x => x.Type).ToList();

            var recruitment = levelDefinition.Definition.FilterByRequiredResearch(researchIds)
                .Troops.Where(x => x.InitialInstantIncome > 0).Select(x => new TroopReference
                {
                    FactionIndex = x.Reference.FactionIndex,
                    UnitIndex = x.Reference.UnitIndex,
                    UpgradeType = x.Reference.UpgradeType,
                    Size = Mathf.CeilToInt(x.InitialInstantIncome * _gameConfig.TryGetValue("towns.troopIncomeMultiplier", 1.0f))
                }).ToList();

            // Nothing is sent when no troop qualifies.
            if (recruitment.Count <= 0)
            {
                return;
            }

            var request = new AddRecruitmentPoolCommand.Request(recruitment, Entity.Id);
            _commandProcessor.ProcessServerRequest(request);
        }

        /// <summary>
        /// Mirrors Initialize: it removes the same handlers, including those on the claimable
        /// ancestor, and then withdraws the income.
        /// </summary>
        public override void Dispose()
        {
            _adventureFacade.Commands.OnTeamStatisticsChanged -= HandleTeamStatisticsChanged;
            _adventureFacade.Commands.OnResearchStateChanged -= HandleResearchStateChanged;
            _adventureFacade.Commands.OnBuildingPillaged -= HandleBuildingPillaged;

            if (Entity.TryGetComponent(out ILevelComponent levelComponent))
            {
                levelComponent.OnLevelSet -= HandleLevelSet;
            }

            RegisterClaimableComponentHandler(Entity, true);

            UnregisterIncome();
        }

        #endregion PUBLIC METHODS

        /// <summary>
        /// Always withdraws first so that no stale entry remains. Claimed registers the full table
        /// income, Occupy registers the claimable's occupy reward, and any other state leaves the
        /// entity with no income.
        /// </summary>
        private void RecalculateIncome()
        {
            UnregisterIncome();

            var claimComponentStatus = AdventureFacade.MapEntities.GetStatus(Entity.Id);

            switch (claimComponentStatus)
            {
                case MapEntityClaimState.Claimed:
                    RegisterClaimIncome();
                    break;
                case MapEntityClaimState.Occupy:
                    RegisterOccupyIncome();
                    break;
            }
        }

        /// <summary>
        /// An unowned (-1) or neutral owner gets nothing, and _registeredTeamId keeps its previous
        /// value. The source type takes the first match: towns and settlements if the entity has
        /// build sites, then buildings, else plain entities.
        /// </summary>
        private void RegisterClaimIncome()
        {
            int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
            if (owningTeamId == -1 || _adventureFacade.Teams.Get(owningTeamId).GetIsNeutral())
            {
                return;
            }

            var income = GetCurrentIncome();
            _registeredTeamId = owningTeamId;

            var sourceType = IncomeSourceType.Entities;
            if (Entity.HasComponent<IHasBuildSitesComponent>())
            {
                sourceType = IncomeSourceType.TownsAndSettlements;
            }
            else if (Entity.HasComponent<IIsBuildingComponent>())
            {
                sourceType = IncomeSourceType.Buildings;
            }

            var request = new RegisterIncomeCommand.Request(_registeredTeamId, Entity.Id, income, sourceType);
            _commandProcessor.ProcessServerRequest(request);
        }

        /// <summary>
        /// Needs both a claimable and a level component, and the reward depends on the owner's
        /// faction and the entity's level. _registeredTeamId is set before the reward check, so a
        /// null reward still leaves it pointing at the owner.
        /// </summary>
        private void RegisterOccupyIncome()
        {
            if (Entity.TryGetComponent(out IClaimableComponent claimableComponent) &&
                Entity.TryGetComponent(out ILevelComponent levelComponent))
            {
                int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
                if (owningTeamId == -1 || _adventureFacade.Teams.Get(owningTeamId).GetIsNeutral())
                {
                    return;
                }

                var providerTeam = _adventureFacade.Teams.Get(owningTeamId);
                _registeredTeamId = owningTeamId;

                var reward = claimableComponent.GetIncomeReward(providerTeam.FactionIndex, levelComponent.Level);
                if (reward != null)
                {
                    var request = new RegisterIncomeCommand.Request(
                        owningTeamId,
                        Entity.Id,
                        reward,
                        IncomeSourceType.Occupy);

                    _commandProcessor.ProcessServerRequest(request);
                }
            }
        }

        /// <summary>
        /// Sent with the last recorded team, which is -1 if nothing was ever registered.
        /// </summary>
        private void UnregisterIncome()
        {
            var request = new UnregisterIncomeCommand.Request(_registeredTeamId, Entity.Id);
            _commandProcessor.ProcessServerRequest(request);
        }

        private void HandleClaimedTeamSet(int teamId)
        {
            RecalculateIncome();
        }

        /// <summary>
        /// Income is recalculated on every level event. The recruitment pool is granted only when
        /// the level actually changes, so setting the same level again grants nothing.
        /// </summary>
        private void HandleLevelSet(int oldLevel, int newLevel)
        {
            RecalculateIncome();

            if (oldLevel != newLevel)
            {
                GiveInitialRecruitmentPool(newLevel);
            }
        }

        private void HandleClaimedStatusSet(MapEntityClaimState status)
        {
            RecalculateIncome();
        }

        /// <summary>
        /// Pillage events arrive for any building, and only this entity's own pillage matters. When
        /// the entity is claimed, recalculation then registers the empty income that
        /// GetCurrentIncome returns for pillaged entities.
        /// </summary>
        private void HandleBuildingPillaged(OnBuildingPillagedPayload payload)
        {
            if (Entity.Id == payload.EntityId)
            {
                RecalculateIncome();
            }
        }

        /// <summary>
        /// Team statistics feed the dwelling bonuses, so only changes for the owning team trigger a
        /// recalculation.
        /// </summary>
        private void HandleTeamStatisticsChanged(int teamId)
        {
            int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);

            if (teamId == owningTeamId)
            {
                RecalculateIncome();
            }
        }

        /// <summary>
        /// For an unknown research id the owner id is null. The lifted comparison with an int is
        /// then false, so nothing is recalculated.
        /// </summary>
        private void HandleResearchStateChanged(int researchId, bool isEnabled)
        {
            int? researchOwningTeamId = _adventureFacade.Research.Get(researchId)?.OwnerId;
            int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);

            if (researchOwningTeamId == owningTeamId)
            {
                RecalculateIncome();
            }
        }

        /// <summary>
        /// Walks up the parent chain recursively until it finds an entity with a claimable
        /// component, and subscribes or unsubscribes there. With no such ancestor, no handlers are
        /// attached. Initialize and Dispose pass the same entity, so the same claimable is found
        /// both times.
        /// </summary>
        private void RegisterClaimableComponentHandler(IMapEntity mapEntity, bool unregister)
        {
            if (mapEntity.TryGetComponent(out IClaimableComponent registeredClaimable))
            {
                if (unregister)
                {
                    registeredClaimable.OnClaimedTeamSet -= HandleClaimedTeamSet;
                    registeredClaimable.OnStatusSet -= HandleClaimedStatusSet;
                }
                else
                {
                    registeredClaimable.OnClaimedTeamSet += HandleClaimedTeamSet;
                    registeredClaimable.OnStatusSet += HandleClaimedStatusSet;
                }
            }
            else
            {
                var parent = _adventureFacade.MapEntities.GetParentEntity(mapEntity);
                if (parent != null)
                {
                    RegisterClaimableComponentHandler(parent, unregister);
                }
            }
        }
    }
}

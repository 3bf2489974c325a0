namespace SongsOfConquest.Common.Entities
{
    using System;
    using System.Collections.Generic;
    using Fennelia.Networking;
    using SongsOfConquest.Common.Entities.Adventure;
    using SongsOfConquest.Common.Gamestate;
    using SongsOfConquest.Server.Entities;
    using UnityEngine;
    using UnityEngine.Serialization;
    using Zenject;

    // --------------------------------------------------------------------------------
    /// <summary>
    /// The Blueprint for the IsChild Component.
    /// </summary>
    public class IsChildComponent : AbstractMapEntityComponentBlueprint
    {
        /// <summary>
        /// The base view radius of the child entity.
        /// </summary>
        [FormerlySerializedAs("_viewRadius")]
        [SerializeField]
        private int _baseViewRadius = 2;

        /// <summary>
        /// The view radius of the child entity per level. If the list is empty, the base view radius is used for all levels.
        /// If the list is not empty, the first element will be the view radius for level 1, the second element for level 2, and so on.
        /// If the entity's level exceeds the list length, the last element will be used for all remaining levels.
        /// </summary>
        [SerializeField]
        private List<int> _viewRadiusUpgrades = new();

        /// <inheritdoc/>
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // Overridable data starts with ParentEntityId at -1, meaning no parent until the map
            // or spawner sets one.
            return new IsChildComponentOverridableData();
        }

        /// <inheritdoc/>
        public override IMapEntityComponentStaticData CreateStaticData()
        {
            // Index 0 always holds the base radius, so level 1 uses the base value and the
            // upgrades apply from level 2 on.
            List<int> viewRadiusPerLevel = new List<int>
            {
                _baseViewRadius
            };

            // With no upgrades the array has length 1, so the clamp on lookup maps every level to
            // the base radius.
            if (_viewRadiusUpgrades.Count > 0)
            {
                viewRadiusPerLevel.AddRange(_viewRadiusUpgrades);
            }

            // Example: base 2 with upgrades [3, 4] gives [2, 3, 4], so level 1 sees 2, level 2
            // sees 3, and level 5 clamps to 4.
            return new IsChildComponentStaticData()
            {
                ViewRadiusPerLevel = viewRadiusPerLevel.ToArray()
            };
        }

        /// <inheritdoc/>
        public override Type ServerComponentType
        {
            get { return typeof(ServerIsChildComponent); }
        }

        /// <inheritdoc/>
        public override Type ClientComponentType
        {
            get { return typeof(ClientIsChildComponent); }
        }

        /// <inheritdoc/>
        public override int Priority => 0;
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// This IsChildComponenet's overridable data.
    /// </summary>
    [Serializable]
    public class IsChildComponentOverridableData : IMapEntityComponentOverridableData
    {
        /// <summary>
        /// The Map Entity that this entity is a child of.
        /// </summary>
        public int ParentEntityId = -1;
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// This IsChildComponenet's static data.
    /// </summary>
    [Serializable]
    public class IsChildComponentStaticData : IMapEntityComponentStaticData
    {
        /// <summary>
        /// The view radius of the entity this is the child of, per level.
        /// </summary>
        public int[] ViewRadiusPerLevel;
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// Component that provides an IsChild functionality for child components of Adventure entities. 
    /// </summary>
    public abstract class CommonIsChildComponent : AbstractAdventureMapEntityComponent<IsChildComponentOverridableData, IsChildComponentStaticData, IIsChildComponent>, IIsChildComponent
    {
        /// <inheritdoc/>
        public int ParentEntityId => OverridableData.ParentEntityId;

        /// <inheritdoc/>
        public int ViewRadius => GetCurrentViewRadius();

        /// <summary>
        /// Gets the current view radius based on the entity's current level.
        /// </summary>
        /// <returns>The view radius for the current level.</returns>
        private int GetCurrentViewRadius()
        {
            // The level comes from the entity at call time, so the radius is recomputed on every
            // read and not cached.
            return GetViewRadius(GetCurrentLevel(), StaticData);
        }

        /// <summary>
        /// Gets the view radius for a given level from static data.
        /// </summary>
        /// <param name="currentLevel">The level to get the view radius for.</param>
        /// <param name="staticData">The static data containing view radius per level.</param>
        /// <returns>The view radius for the specified level.</returns>
        private static int GetViewRadius(int currentLevel, IsChildComponentStaticData staticData)
        {
            // A radius of 1 is the fallback when the static data has no array or an empty one.
            int viewRadius = 1;
            if (staticData.ViewRadiusPerLevel != null && staticData.ViewRadiusPerLevel.Length > 0)
            {
                // The level is 1-based and is clamped to the array bounds. Level 0 or a negative
                // level reads index 0, and levels past the end read the last element.
                int index = Mathf.Clamp(currentLevel - 1, 0, staticData.ViewRadiusPerLevel.Length - 1);
                viewRadius = staticData.ViewRadiusPerLevel[index];
            }

            return viewRadius;
        }
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// Component that provides an IsChild functionality for child components of Adventure entities. 
    /// </summary>
    public class ClientIsChildComponent : CommonIsChildComponent, IClientMapEntityComponent
    {
        /// <summary>
        /// Used to look up the parent entity.
        /// </summary>
        [Inject] private ICommonAdventureFacade _adventureFacade;

        /// <inheritdoc/>
        public override MapEntityValidationResult CanSelect(int teamId)
        {
            // The parent is looked up on each selection check, because the parent may have been
            // removed since the child was created.
            var parentEntity = _adventureFacade.MapEntities.Get(ParentEntityId);

            MapEntityValidationResult.ResultType resultType;

            // A missing parent does not block or allow selection by itself. IgnoreAndProceed
            // leaves the decision to the other components.
            if (parentEntity == null)
            {
                resultType = MapEntityValidationResult.ResultType.IgnoreAndProceed;
            }
            else
            {
                // If the parent is claimable, we can select this child, otherwise we can't
                var claimComponent = parentEntity.GetComponent<IClaimableComponent>() as IMapEntityComponent;

                // If there's no claimable component, return Valid
                resultType = claimComponent?.CanSelect(teamId).Result ?? MapEntityValidationResult.ResultType.Valid;
            }

            // ComponentType records this child component as the source, even when the result came
            // from the parent's claimable component.
            return new MapEntityValidationResult
            {
                Result = resultType,
                ComponentType = GetType()
            };
        }
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// Component that provides an IsChild functionality for child components of Adventure entities. 
    /// </summary>
    public class ServerIsChildComponent : CommonIsChildComponent, IServerMapEntityComponent
    {
        /// <inheritdoc/>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        /// <inheritdoc/>
        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}

/*
 * Builds the adventure map's record of blocking and interaction points from the entities in the
 * level state. Reset rebuilds it from all entities, and AddMapEntity adds one entity afterwards.
 * Utility entities, AI entities and disabled entities are always left out.
 */
using System;
using Fennelia.Cartography;
using Fennelia.Utilities.Collections;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.Pool;
using Object = System.Object;
using SongsOfConquest.Common.Entities;
using Bitwave.Platform;
using SongsOfConquest.Common;
using VectorExtensions = Bitwave.Platform.Unity.VectorExtensions;
using Fennelia.Networking;



namespace SongsOfConquest.Common.Map.Cache
{
    public class AdventureMapEntityCache : AbstractMapEntityMapCache, IAdventureMapEntityCache
    {
        private IAdventureState _adventureState;
        /// <summary>
        /// Read live from the level state, so it follows the current map size.
        /// </summary>
        protected override Vector2Int MapSize => _adventureState.LevelState.Map.Metadata.Size;

        public AdventureMapEntityCache( IAdventureState adventureState, IMapEntityProvider mapEntityProvider )
            : base( adventureState.LevelState.Map.Metadata.Size.x, adventureState.LevelState.Map.Metadata.Size.y )
        {
            _adventureState = adventureState;
            _mapEntityProvider = mapEntityProvider;
            // Reset runs last because it needs _adventureState to be set.
            Reset();
        }


        /// <summary>
        /// Base Reset runs first, then each qualifying entity adds its points again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            foreach ( var mapEntity in _adventureState.LevelState.MapEntityStates )
            {
                if ( mapEntity.Category != MapEntityCategory.Utility &&
                     mapEntity.Category != MapEntityCategory.AI &&
                     mapEntity.IsEnabled )
                {
                    if ( mapEntity.TryGetComponentData<LocationComponentOverridableData>( out var locationComponent ) )
                    {
                        // BlocksNone skips the entity entirely, so its interaction points are not
                        // added either. An entity with no location data still gets its interaction
                        // points.
                        if ( locationComponent.Status == LocationComponentStatus.BlocksNone )
                        {
                            continue;
                        }
                        else
                        {
                            AddMapEntityBlockingPoints( mapEntity, locationComponent );
                        }
                    }


                    if ( mapEntity.TryGetComponentData<InteractableComponentOverridableData>( out var interactableComponent ) )
                    {
                        AddMapEntityInteractionPoints( interactableComponent.LocalInteractionPoints, mapEntity.Position, mapEntity.Id, mapEntity.Category );
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Reset, this path does not check for BlocksNone. Blocking points are added through
        /// the single-argument overload, and interaction points come from the live interactable
        /// component rather than stored data.
        /// </summary>
        public override void AddMapEntity( IMapEntity mapEntity )
        {
            if ( mapEntity.Category == MapEntityCategory.Utility || mapEntity.Category == MapEntityCategory.AI
                                                                 || !mapEntity.IsEnabled )
            {
                return;
            }

            AddMapEntityBlockingPoints( mapEntity );

            if ( mapEntity.TryGetComponent<IInteractableComponent>( out var component ) )
            {
                var localInteractionPoints = component.LocalInteractionPoints;
                AddMapEntityInteractionPoints( localInteractionPoints, mapEntity.Position, mapEntity.Id, mapEntity.Category);
            }
        }
    }
}

/*
 * Builds the battle map's record of blocking and interaction points from the battle state's
 * entities. Reset rebuilds it from all entities, and AddMapEntity adds one entity afterwards.
 * Utility entities, AI entities and disabled entities are always left out. An entity whose
 * location status is BlocksNone adds nothing at all, not even interaction points.
 */
using Bitwave.Platform;
using Fennelia.Cartography;
using Fennelia.Utilities.Collections;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using UnityEngine.Pool;
using Object = System.Object;

namespace SongsOfConquest.Common.Map.Cache
{
    public class BattleMapEntityCache : AbstractMapEntityMapCache, IBattleMapEntityCache
    {
        private IBattleState _battleState;
        /// <summary>
        /// Read live from the battle state, so it follows the current battle map.
        /// </summary>
        protected override Vector2Int MapSize => _battleState.Map.Metadata.Size;

        public BattleMapEntityCache( IBattleState battleState )
            : base( battleState.Map.Metadata.Size.x, battleState.Map.Metadata.Size.y )
        {
            _battleState = battleState;
            // Reset runs after _battleState is set, because it reads entities from it.
            Reset();
        }


        public override void Reset()
        {
            base.Reset();

            foreach ( var mapEntity in _battleState.MapEntityStates )
            {
                if ( mapEntity.Category != MapEntityCategory.Utility &&
                     mapEntity.Category != MapEntityCategory.AI &&
                     mapEntity.IsEnabled )
                {
                    // The location data may be null. In that case the entity adds no blocking
                    // points but can still add interaction points.
                    var locationComponent = mapEntity.GetComponentData<LocationComponentOverridableData>();

                    // Matches only non-null data whose status is BlocksNone. Such an entity is
                    // skipped before its interaction points are read.
                    if ( locationComponent is { Status : LocationComponentStatus.BlocksNone } )
                    {
                        continue;
                    }
                    
                    if ( locationComponent != null )
                    {
                        AddMapEntityBlockingPoints( locationComponent.LocalBlockingPoints, mapEntity.Position, mapEntity.Id, mapEntity.Category );
                    }
    
                    // Interaction points come from the battle-specific interactable data, not from
                    // the adventure interactable data.
                    var battleInteractableComponentData = mapEntity.GetComponentData<BattleInteractableComponentOverridableData>();
                    
                    if ( battleInteractableComponentData != null )
                    {
                        AddMapEntityInteractionPoints( battleInteractableComponentData.LocalInteractionPoints, mapEntity.Position, mapEntity.Id, mapEntity.Category );
                    }
                }
            }
        }

        /// <summary>
        /// Works from the live components rather than stored data, but applies the same rules as
        /// Reset: BlocksNone adds nothing, and a missing location component only skips the blocking
        /// points.
        /// </summary>
        public override void AddMapEntity( IMapEntity mapEntity )
        {
            if ( mapEntity.Category == MapEntityCategory.Utility || mapEntity.Category == MapEntityCategory.AI || !mapEntity.IsEnabled )
                return;


            mapEntity.TryGetComponent<ILocationComponent>( out var tempLocationComp );

            if ( tempLocationComp != null && tempLocationComp.GetStatus() == LocationComponentStatus.BlocksNone )
            {
                return;
            }
            
            if ( tempLocationComp != null )
            {
                var localBlockingPoints = tempLocationComp.LocalBlockingPoints;
                AddMapEntityBlockingPoints( localBlockingPoints, mapEntity.Position, mapEntity.Id, mapEntity.Category );
            }

            if ( mapEntity.TryGetComponent<IBattleInteractableComponent>( out var component ) )
            {
                var localInteractionPoints = component.LocalInteractionPoints;
                AddMapEntityInteractionPoints( localInteractionPoints, mapEntity.Position, mapEntity.Id, mapEntity.Category );
            }
        }
    }
}

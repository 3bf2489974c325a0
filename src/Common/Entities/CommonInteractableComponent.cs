/*
 * Shared interactable component that decides, through the injected trigger controller and the
 * component's overridable data, whether an interactor may use an entity. It also turns local
 * interaction offsets into map positions. CanInteract reshapes the controller's answer: a
 * permitted interaction ends the entity's component walk, while a refused one lets later
 * components be asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Entities
{
    public abstract class CommonInteractableComponent : AbstractAdventureMapEntityComponent<InteractableComponentOverridableData, EmptyMapEntityComponentStaticData, IInteractableComponent>, IInteractableComponent
    {
        protected const string TriggerControllerIdentifier = "CommonInteractableComponent";
        
        [Inject]
        private ICommonComponentTriggerController _triggerController;

        private Vector2Int _cachedCalculatedPositionOrigin = Vector2Int.zero;
        
        
        public Vector2Int[] LocalInteractionPoints  => OverridableData.LocalInteractionPoints;

        private Vector2Int[] _cachedCalculatedPositions;
        
        /// <summary>
        /// Rebuilt when the cache is empty or the entity has moved since the last build. Example:
        /// an entity at (5,3) with local point (0,1) gives (5,4).
        /// </summary>
        public Vector2Int[] CalculatedInteractionPoints
        {
            get
            {
                if (_cachedCalculatedPositions == null || _cachedCalculatedPositionOrigin != Entity.Position)
                {
                    _cachedCalculatedPositions = LocalInteractionPoints.Select(x => Entity.Position + x).ToArray();
                    _cachedCalculatedPositionOrigin = Entity.Position;
                }
                
                return _cachedCalculatedPositions;
            }
        }

        /// <summary>
        /// The localization and sound keys from the controller are always dropped. Only a disabled
        /// status puts keys back, taken from the status, and it also forces IgnoreAndStop.
        /// </summary>
        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            var result = _triggerController.CanTriggerMapEntity(OverridableData.TriggerData,
                OverridableData.Restriction,
                interactorId,
                Entity,
                GetType(),
                TriggerControllerIdentifier);

            switch (result.Result)
            {
                case MapEntityValidationResult.ResultType.InteractAndProceed:
                    result.Result = MapEntityValidationResult.ResultType.InteractAndStop;
                    break;
                case MapEntityValidationResult.ResultType.IgnoreAndStop:
                    result.Result = MapEntityValidationResult.ResultType.IgnoreAndProceed;
                    break;
            }
            
            result.LocalizationKey = null;
            result.SoundKey = null;

            if (OverridableData.Status.IsEnabled == false)
            {
                result.Result = MapEntityValidationResult.ResultType.IgnoreAndStop;
                result.LocalizationKey = OverridableData.Status.LocalizationKey;
                result.SoundKey = OverridableData.Status.SoundKey;
            }
            return result;
        }

        public List<TriggerData> TriggerData => OverridableData?.TriggerData;
        public string TriggerIdentifier => OverridableData?.TriggerIdentifier;

        /// <summary>
        /// Does nothing when there is no overridable data. Otherwise it empties the trigger list in
        /// place.
        /// </summary>
        public void RemoveTrigger() => OverridableData?.TriggerData.Clear();

        /// <summary>
        /// Replaces the local points and drops the cached map positions, so the next read rebuilds
        /// them.
        /// </summary>
        public void SetShape(ComponentShape.Type type)
        {
            if (OverridableData == null)
                return;
            OverridableData.LocalInteractionPoints = ComponentShape.GetShape(type);
            _cachedCalculatedPositions = null;
        }

        public bool IsEnabled => OverridableData.Status.IsEnabled;
    
    }
}

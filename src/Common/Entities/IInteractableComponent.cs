using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// A map entity component that carries interaction points and trigger data; it is also
    /// disposable.
    /// </summary>
    public interface IInteractableComponent : IMapEntityComponent, IDisposable
    {
        
        /// <summary>
        /// Interaction points relative to the entity, before placement.
        /// </summary>
        UnityEngine.Vector2Int[] LocalInteractionPoints { get; }

        /// <summary>
        /// Interaction points after the local points are resolved against the entity's placement.
        /// </summary>
        UnityEngine.Vector2Int[] CalculatedInteractionPoints { get; }
        
        List<TriggerData> TriggerData { get; }

        string TriggerIdentifier { get; }

        void RemoveTrigger();

        /// <summary>
        /// Switches which predefined shape the interaction points come from.
        /// </summary>
        void SetShape(ComponentShape.Type type);

        bool IsEnabled { get; }
    }
}

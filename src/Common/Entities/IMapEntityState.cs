using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    /// <summary>
	/// A state encapsulates all data necessary to efficiently represent an entity in the game.
	/// The client maintains a state for each entity.
	/// The server also utilizes a state (different from the one on the client) when executing actions.
	/// </summary>
    public interface IMapEntityState : IBacteriaOwner
	{
        /// <summary>
        /// The serializable data of an entity, kept apart from the live entity and its components.
        /// </summary>
        string Name { get; }

        int Id { get; }
		
		ushort BlueprintId { get; }

        /// <summary>
        /// Returns true for all entities that are not destroyed.
        /// Should not be relied upon to determine whether anything can be interacted with or not.
        /// IsEnabled is used to determine which structures are alive (determined by the server).
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Decides where an entity is placed in the world when loaded using an IMapEntityState object.
        /// 
        /// Keep in mind that some entities (AI-controlled ones like resource generators) might move on their own.
        /// This state WILL NOT keep track of those changes.
        /// 
        /// Avoid allowing that for regular entities. The editor will properly handle this, but this will probably cause trouble for other systems that may also use this.
        /// </summary>
        Vector2Int Position { get; set; }
        
        /// <summary>
        /// Category, editor category and visibility have no setters here and come from elsewhere.
        /// </summary>
        MapEntityCategory Category { get; }

		MapEntityEditorCategory EditorCategory { get; }
		
		List<InteractionStats> InteractionStats { get; }

		List<InteractionStats> TriggerStats { get; }

		bool IsVisibleInGame { get; }

        /// <summary>
        /// GetComponentData returns a single value; use TryGetComponentData when the data may be
        /// missing.
        /// </summary>
        T GetComponentData<T>() where T : class, IMapEntityComponentOverridableData;

        bool TryGetComponentData<T>(out T component) where T : class, IMapEntityComponentOverridableData;

        IMapEntityComponentOverridableData GetComponentData(Type type);

		/// <summary>
		/// Data is added one item at a time and looked up by type.
		/// </summary>
		void AddComponentData(IMapEntityComponentOverridableData componentOverridableData);

        /// <summary>
        /// When a compareState is given, it serves as the reference for the output; it defaults to
        /// null.
        /// </summary>
        MapEntityFormat Format(IObjectSerializer objectSerializer, IMapEntityState compareState = null);
	}
}

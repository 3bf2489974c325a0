/*
 * Base type for component blueprints. Each one says how to create per-entity overridable data and
 * shared static data, and which component type to instantiate on the server, the client and,
 * optionally, the AI. By default static data is empty, there is no AI type and the priority is 1.
 * ActionProviderComponent stores a list of action providers and hands them to its components as
 * static data, which SelectableComponentStaticData carries. MapEntityLevelDefinition holds the
 * building requirements for one level.
 */
namespace SongsOfConquest.Common.Entities {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Common.GameActions;
	using UnityEngine;
	using Zenject;

	public abstract class AbstractMapEntityComponentBlueprint : ScriptableObject, IMapEntityComponentBlueprint {
		[SerializeField] bool _isVisibleInLevelEditor = true;

		public abstract IMapEntityComponentOverridableData CreateOverridableData();

		public virtual IMapEntityComponentStaticData CreateStaticData() {
			return new EmptyMapEntityComponentStaticData();
		}

		public abstract Type ServerComponentType { get; }
		public abstract Type ClientComponentType { get; }

		public virtual Type AIComponentType => null;
		
		/// <summary>
		/// Lower values sort first in InteractPrioritySorting; the blueprints shown here override
		/// this to 0.
		/// </summary>
		public virtual int Priority => 1;

		/// <summary>
		/// The runtime type name, used to break ties between equal priorities.
		/// </summary>
		public string Name => GetType().Name;
		
		public bool IsVisibleInLevelEditor => _isVisibleInLevelEditor;
		
		/// <summary>
		/// Follows Priority unless a subclass overrides it.
		/// </summary>
		public virtual int MapEditorDisplayPriority => Priority;
	}

	public class ActionProviderComponent : AbstractMapEntityComponentBlueprint {
		[SerializeField] List<AbstractActionProvider> _actionProviders = new List<AbstractActionProvider>();

		public override IMapEntityComponentOverridableData CreateOverridableData() {
			return new ActionProviderComponentOverridableData();
		}

		/// <summary>
		/// Builds a new array on each call. Cast throws if an element is not an
		/// IScriptableObjectActionProvider.
		/// </summary>
		public override IMapEntityComponentStaticData CreateStaticData() {
			return new SelectableComponentStaticData {
				ActionProviders = ActionProviders.Cast<IScriptableObjectActionProvider>().ToArray()
			};
		}

		public override Type ServerComponentType => typeof(ServerActionProviderComponent);
		public override Type ClientComponentType => typeof(ClientActionProviderComponent);

		public override int Priority => 0;

		public List<AbstractActionProvider> ActionProviders {
			get => _actionProviders;
			set => _actionProviders = value;
		}
	}

	[Serializable]
	public class ActionProviderComponentOverridableData : IMapEntityComponentOverridableData {
		public string SelectionSoundKey;
		
		[LevelEditor(path: "LevelEditor/ActionProviderComponentOverridableData/EnableActions")]
		public bool EnableActions = true;

		[LevelEditor(path: "LevelEditor/ActionProviderComponentOverridableData/EnableChildActions")]
		public bool EnableChildActions = true;
	}

	public class SelectableComponentStaticData : IMapEntityComponentStaticData {
		public IScriptableObjectActionProvider[] ActionProviders;
	}

	/// <summary>
	/// A level's definition is its building requirements; a new instance starts with an empty
	/// requirements object.
	/// </summary>
	[Serializable]
	public class MapEntityLevelDefinition {
		[SerializeField] BuildingRequirements _requirements = new BuildingRequirements();

		public IBuildingRequirements Requirements => _requirements;
	}
}

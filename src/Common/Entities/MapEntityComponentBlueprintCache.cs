/*
 * Indexes component blueprints by their concrete type and by every interface they implement, and
 * keeps a copy sorted by interact priority. Create must run before any lookup, and Contains and
 * Get report nothing until then. Dispose clears the index so that the owning blueprint's Cache
 * property rebuilds it.
 */
namespace SongsOfConquest.Common.Entities {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	public class MapEntityComponentBlueprintCache : IDisposable {
		Dictionary<Type, IMapEntityComponentBlueprint> _components = new Dictionary<Type, IMapEntityComponentBlueprint>();
		IMapEntityComponentBlueprint[] _sortedComponents;

		public bool isCreated { get; private set; }
		/// <summary>
		/// Is 0 before Create. The owning blueprint compares it with its list length to decide when
		/// to rebuild.
		/// </summary>
		public int Count => isCreated ? _sortedComponents.Length : 0;

		public void Create(string name, IMapEntityComponentBlueprint[] components) {
			_components.Clear();

			foreach (var component in components) {
				if (component == null) {
					throw new NullReferenceException($"{name} has a null component");
				}

				// The first blueprint that implements an interface owns that interface key; later
				// blueprints implementing it are reachable only by their concrete type.
				foreach (var t in component.GetType().GetInterfaces()) {
					if (!_components.ContainsKey(t)) {
						_components.Add(t, component);
					}
				}

				// Add throws if two blueprints share a concrete type, so each concrete type may
				// appear only once.
				_components.Add(component.GetType(), component);
			}

			var componentList = components.ToList();

			// Ties in priority are broken by type name, and duplicate types have already thrown,
			// so the resulting order is fully determined.
			componentList.Sort(InteractPrioritySorting);
			_sortedComponents = componentList.ToArray();

			isCreated = true;
		}

		private static int InteractPrioritySorting(IMapEntityComponentBlueprint a, IMapEntityComponentBlueprint b) {
			return MapEntityBlueprint.InteractPrioritySorting(a.Priority, a.GetType().Name, b.Priority, b.GetType().Name);
		}

		public bool Contains<T>() {
			return Contains(typeof(T));
		}

		public bool Contains(Type type) {
			return isCreated && _components.ContainsKey(type);
		}

		public T Get<T>() where T : IMapEntityComponentBlueprint {
			return (T)Get(typeof(T));
		}

		/// <summary>
		/// Returns null when the cache is not created or the type is absent; Get&lt;T&gt; then
		/// casts that null to T.
		/// </summary>
		public IMapEntityComponentBlueprint Get(Type type) {
			if (!isCreated) {
				return null;
			}

			if (!Contains(type)) {
				return null;
			}

			return _components[type];
		}

		public void Dispose() {
			_components.Clear();
			isCreated = false;
		}
	}
}

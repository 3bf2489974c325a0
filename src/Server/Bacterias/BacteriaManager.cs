/*
 * Caches live bacteria objects by reference id and builds missing ones from per-type factories
 * resolved out of a Zenject container. The constructor walks every value of BacteriaTypes and
 * keeps a factory only for types that have an id binding, so other types can never be created
 * here. GetOrCreateBacteria checks the cache first, creates and initializes on a miss, and rewires
 * node and reference on every call. DestroyBacteria disposes and evicts one entry;
 * ClearCachedBacterias and Dispose do so for all.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenject;

using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Server.Bacterias
{
	public class BacteriaManager : IBacteriaManager, IDisposable
	{
		private readonly Dictionary<BacteriaTypes, BacteriaInstanceFactory> _factories = new();
		private readonly Dictionary<int, IBacteria> _cachedBacterias = new();

		public BacteriaManager(DiContainer container)
		{
			if (container == null)
			{
				throw new ArgumentNullException(nameof(container));
			}
			var bacteriaTypes = (BacteriaTypes[])Enum.GetValues(typeof(BacteriaTypes));
			for (var i = 0; i < bacteriaTypes.Length; i++)
			{
				var bacteriaType = bacteriaTypes[i];
				if (container.HasBindingId<BacteriaInstanceFactory>(bacteriaType))
				{
					var factory = container.ResolveId<BacteriaInstanceFactory>(bacteriaType);
					_factories.Add(bacteriaType, factory);
				}
			}
		}

		public void Dispose()
		{
			ClearCachedBacterias();
		}

		public void ClearCachedBacterias()
		{
			// Keys are copied to a list first because DestroyBacteria removes entries inside the
			// loop, and changing a Dictionary while enumerating its live key collection throws.
			foreach (var key in _cachedBacterias.Keys.ToList())
			{
				if (_cachedBacterias.ContainsKey(key))
				{
					DestroyBacteria(key);
				}
			}
			_cachedBacterias.Clear();
		}

		public IBacteria GetBacteria(BacteriaReference bacteriaRef)
		{
			if (bacteriaRef == null)
			{
				throw new ArgumentNullException(nameof(bacteriaRef));
			}
			if (_cachedBacterias.TryGetValue(bacteriaRef.Id, out IBacteria Bacteria))
			{
				return Bacteria;
			}
			return null;
		}

		public IBacteria GetOrCreateBacteria(BacteriaReference bacteriaRef, IBacteriaSystemNode graphNode, IBacteriaSystemChangeSet changeSet)
		{
			var iBacteria = GetBacteria(bacteriaRef);
			// Remembered so Initialize runs only for a fresh instance; a cache hit returns the
			// same object without re-initializing. With no factory for the type, the result stays
			// null and is returned as is.
			var createBacteria = iBacteria == null;
			if (createBacteria)
			{
				if (_factories.ContainsKey(bacteriaRef.BacteriaType))
				{
					iBacteria = _factories[bacteriaRef.BacteriaType].Create();
					_cachedBacterias.Add(bacteriaRef.Id, iBacteria);
				}
			}
			if (iBacteria != null)
			{
				//lazy set dependencies (in case debug changes the bacterias)
				iBacteria.Node = graphNode;
				iBacteria.BacteriaReference = bacteriaRef;

				if (createBacteria)
				{
					iBacteria.Initialize(changeSet);
				}
			}
			return iBacteria;
		}

		public void DestroyBacteria(int bacteriaId)
		{
			if (!_cachedBacterias.ContainsKey(bacteriaId))
			{
				throw new InvalidOperationException("Cannot remove a bacteria that is not in the cache! id:" + bacteriaId.ToString());
			}
			_cachedBacterias[bacteriaId].Dispose();
			_cachedBacterias.Remove(bacteriaId);
		}
	}
}

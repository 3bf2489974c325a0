/*
 * Maintains the adventure-map dynamic id cache of commanders, registering each eligible commander
 * at its position with a footprint chosen by its team relation to the owning team. Reset rebuilds
 * the cache from all commanders, Add inserts one commander by id, and
 * RecalculateDirtyMapEntityPoints re-registers commanders standing on or beside changed points.
 * IsTraversable answers single-step checks from static travel cost, elevation and any blocking
 * entity at the destination.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using UnityEngine;
using Unity.Mathematics;
using Zenject;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest;

namespace _2_GameDataLayer.Map.Cache
{
	public class CacheTypes
	{
		public const byte Commander = 0;
		public const byte MapEntity = 1;
		public const byte BattleTroop = 2;
	}

	public class AdventureDynamicIdCache : AbstractDynamicIdCache
	{
		private readonly IWielderLookup _wielderLookup;

		private readonly IStaticMapCache _staticCache;
		private readonly int _owningTeamId;
		private ICommonAdventureFacade _adventureFacade;
		private readonly List<ICommanderState> _commandersToUpdateCache = new();

		/// <summary>
		/// Partner commanders occupy only their own cell, with a third value of 0.
		/// </summary>
		private static readonly DynamicIdCacheEntry[] FriendlyWielderArea = new DynamicIdCacheEntry[]
		{
			new(new int2(0, 0), CacheTypes.Commander, 0)
		};

		private readonly DynamicIdCacheEntry[] _enemyWielderArea;
		
		[Inject]
		public AdventureDynamicIdCache(IWielderLookup wielderLookup, IStaticMapCache staticCache, int owningTeamId, ICommonAdventureFacade adventureFacade)
		{
			_wielderLookup = wielderLookup;
			_staticCache = staticCache;
			_owningTeamId = owningTeamId;
			_adventureFacade = adventureFacade;
			// Enemy commanders occupy their own cell plus each offset in NeighboursRelativeEight,
			// all with positive infinity.
			List<DynamicIdCacheEntry> temp = new List<DynamicIdCacheEntry>();
			temp.Add(new(new int2(0, 0), CacheTypes.Commander, float.PositiveInfinity));
			foreach (Vector2Int n in VectorExtensions.NeighboursRelativeEight)
			{
				temp.Add(new(new int2(n.x, n.y), CacheTypes.Commander, float.PositiveInfinity));
			}

			_enemyWielderArea = temp.ToArray();
		}
		
		public void Dispose()
		{
			_adventureFacade = null;
		}
		
		public void RecalculateDirtyMapEntityPoints(IEnumerable<Vector2Int> dirtyPoints)
		{
			bool CheckAndAddToDirtyList(Vector2Int position)
			{
				ICommanderState c = _adventureFacade.Commanders.GetAtPoint(_owningTeamId, position);
				if (c != null)
				{
					_commandersToUpdateCache.Add(c);
				}

				return c != null;
			}

			_commandersToUpdateCache.Clear();
			foreach (Vector2Int p in dirtyPoints)
			{
				// Each dirty point checks itself, then up, down, left and right, and stops at the
				// first hit, so at most one commander is queued per point.
				if (CheckAndAddToDirtyList(p)) continue;

				if (CheckAndAddToDirtyList(p + Vector2Int.up)) continue;
				if (CheckAndAddToDirtyList(p + Vector2Int.down)) continue;
				if (CheckAndAddToDirtyList(p + Vector2Int.left)) continue;
				CheckAndAddToDirtyList(p + Vector2Int.right);
			}

			// Distinct stops a commander reached from several dirty points from being removed and
			// re-added more than once.
			foreach (ICommanderState c in _commandersToUpdateCache.Distinct())
			{
				Remove(c.Id);
				AddCommanderToCache(c, _owningTeamId);
			}

			_commandersToUpdateCache.Clear();
		}

		public override void Add(int id, int2 position)
		{
			// The position argument is not used; the commander's own Position is cached instead,
			// and an unknown id adds nothing.
			ICommanderState c = _adventureFacade.Commanders.Get(id);
			if (c != null)
			{
				AddCommanderToCache(c, _owningTeamId);
			}
		}

		public override void Reset(bool cleanSlate)
		{
			if (cleanSlate)
			{
				Clear();
			}

			// With cleanSlate, every commander is added after Clear, empty ones included;
			// otherwise empty commanders are left as they are, and the rest are removed and then
			// re-added so their old entries do not linger.
			foreach (ICommanderState c in _adventureFacade.Commanders.All!)
			{
				if (c.GetIsEmpty() && !cleanSlate)
				{
					continue;
				}

				if (!cleanSlate)
				{
					Remove(c.Id);
				}

				AddCommanderToCache(c, _owningTeamId);
			}
		}

		private void AddCommanderToCache(ICommanderState commander, int currentTeam)
		{
			if (commander.InternalState != CommanderInternalState.Normal)
			{
				return;
			}

			// Normal, Campaign, AsHostile and AsRandomHostile usages go on to registration; any
			// other usage is not cached.
			switch (_wielderLookup.Get(commander.Reference).Usage)
			{
				case CommanderUsageType.Normal:
				case CommanderUsageType.Campaign:
					break;
				
				case CommanderUsageType.AsHostile:
				case CommanderUsageType.AsRandomHostile:
					break;
				
				default:
					return;
			}

			if (_adventureFacade.Teams.IsInPartnership(commander.TeamId, currentTeam))
			{
				Add(commander.Id, commander.Position.ToInt2(), FriendlyWielderArea);
			}
			else
			{
				Add(commander.Id, commander.Position.ToInt2(), _enemyWielderArea);
			}
		}

		public override bool IsTraversable(Vector2Int source, Vector2Int destination)
		{
			if (destination == source)
			{
				return true;
			}

			if (float.IsInfinity(_staticCache.TravelCost.GetValue(destination)))
			{
				return false;
			}

			MapFormat m = _adventureFacade.Level.GetMap();
			if (m == null)
			{
				return false;
			}

			int a = m.PointToIndex(source);
			int b = m.PointToIndex(destination);
			int srcElevation = m.Contents.GetElevation(a);
			int targetElevation = m.Contents.GetElevation(b);
			// A step is allowed only between elevations that differ by at most one, so 2 to 3
			// passes but 2 to 4 does not.
			bool isTraversable = Mathf.Abs(srcElevation - targetElevation) <= 1;

			if (isTraversable)
			{
				IMapEntity me = _adventureFacade.MapEntities.GetAt(_owningTeamId, destination);
				if (me != null)
				{
					// Stop signs and magic gates block only when their location reports blocked
					// for the owning team, while a town wall gate at the destination always
					// blocks.
					if (me.HasComponent<IStopSignComponent>() || me.HasComponent<IMagicGateCommonComponent>())
					{
						isTraversable = !me.GetComponent<ILocationComponent>().IsBlockedFor(_owningTeamId);
					}

					if (isTraversable && me.HasComponent<ITownWallGateComponent>() && destination != source)
					{
						isTraversable = false;
					}
				}
			}

			return isTraversable;
		}
	}
}

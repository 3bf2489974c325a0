/*
 * Evaluates a criterion against map entities. Check puts the entity chosen by the scope into a
 * reusable list: either a fixed id from the criterion or the caller's current entity id.
 * CheckCached then reduces that list to one number for the question and passes it to the
 * criterion's comparison. The list is instance state, cleared before and after each check, so
 * calls must not overlap or re-enter. Unknown scopes or questions throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Entities;
using UnityEngine.Scripting;

namespace Fennelia.Utilities.Criteria.MapEntity
{
	[Preserve]
	public class Checker : IChecker
	{
		private readonly IMapEntityProvider _mapEntityProvider;
		private readonly List<IMapEntity> _mapEntityCache = new List<IMapEntity>();

		public Checker(
			IMapEntityProvider mapEntityProvider)
		{
			_mapEntityProvider = mapEntityProvider;
		}

		public bool Check(Criteria criteria, int currentMapEntityId, out string formula)
		{
			_mapEntityCache.Clear();
			switch (criteria.scope)
			{
				case Scopes.Specific:
					_mapEntityCache.Add(_mapEntityProvider.Get(criteria.scopeValue));
					break;
				case Scopes.Current:
					_mapEntityCache.Add(_mapEntityProvider.Get(currentMapEntityId));
					break;
				default:
					throw new NotImplementedException(
						$"Missing implementation for scope: {criteria.scope}");
			}

			var success = CheckCached(criteria, out formula);
			_mapEntityCache.Clear();
			return success;
		}

		private bool CheckCached(Criteria criteria, out string formula)
		{
			switch (criteria.question)
			{
				case Questions.Level:
					// Both scopes add exactly one entity, so this Max is simply that entity's
					// level.
					var level = _mapEntityCache.Max(mapEntity => mapEntity.GetLevel());
					return criteria.comparison.Compare(level, criteria.value, out formula);
				case Questions.Health:
					// An entity without a health component counts as 0 health.
					var health = _mapEntityCache.Max(mapEntity => mapEntity.TryGetComponent<IHealthComponent>(out var healthComponent) ? healthComponent.HealthLeft : 0);
					return criteria.comparison.Compare(health, criteria.value, out formula);
				default:
					throw new NotImplementedException(
						$"Missing implementation for wielder question: {criteria.question}");
			}
		}
	}
}

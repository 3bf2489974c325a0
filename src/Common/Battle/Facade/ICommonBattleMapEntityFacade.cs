/*
 * Declares battle-side storage and lookup of map entities. States are added, removed, enabled or
 * disabled by integer entity id, and entities are found by id, blueprint, category, owning team or
 * a team-relative grid point. It also yields the dangerous aura effects at a point, and builds
 * details either from an id or from a blueprint with caster information.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.Facade
{
    public interface ICommonBattleMapEntityFacade : IMapEntityLookup
    {
		IMapEntityState[] AllStates { get; }

		void AddState(IMapEntityState state);

		void RemoveState(int entityId);

		void EnableState(int entityId);

		void DisableState(int entityId);

		bool Exists(int entityId);

		bool ExistsAt(int teamId, Vector2Int point);

		IMapEntity Get(int entityId);

		/// <summary>
		/// Takes a raw ushort blueprint id, while GetBlueprint and GetDetailsFromBlueprint take the
		/// BattleMapEntities enum.
		/// </summary>
		IMapEntity[] GetAllOfType(ushort blueprintId);

		IMapEntity GetAt(int teamId, Vector2Int point);

		IEnumerable<(BacteriaReference reference, BacteriaTypes bacteriaTypes, BacteriaInformation information)> GetDangerousAuraMapEntityEffects(Vector2Int point);

		IMapEntity[] GetAllWithinCategory(MapEntityCategory category);

        void RebuildEntities();

        bool IsInteractionPoint(int teamId, Vector2Int position);

        int GetOwningTeamId(int entityId);

        IMapEntity[] GetAllOwnedEntities(int teamId);

        IMapEntityBlueprint GetBlueprint(BattleMapEntities blueprintId);

        BattleMapEntityDetails GetDetailsFromId(int entityId);

        BattleMapEntityDetails GetDetailsFromBlueprint(BattleMapEntities blueprintId, BacteriaCasterInformation casterInformation);
    }
}

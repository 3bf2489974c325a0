/*
 * Lookup of map entity blueprints by ushort id, with lists of all blueprints that can be filtered
 * by category or by editor category. Editor-category listings and the lists of valid categories
 * also depend on a game config and the current content profile, and a container prefab is provided
 * per category.
 */
using System.Collections.Generic;
using Fennelia.GameConfig;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
	public interface IMapEntityManifest
	{
		GameObject GetContainerPrefab(MapEntityCategory category);

        bool ContainsBlueprint(ushort Id);

        IMapEntityBlueprint GetBlueprint(ushort id);

        List<IMapEntityBlueprint> GetAllBlueprints();

        List<IMapEntityBlueprint> GetAllBlueprints(MapEntityCategory category);

        List<IMapEntityBlueprint> GetAllBlueprints(MapEntityEditorCategory editorCategory, IGameConfig gameConfig, ContentProfileType currentContentProfile);

        MapEntityCategory[] GetAllValidCategories(IGameConfig gameConfig, ContentProfileType currentContentProfile);
		MapEntityEditorCategory[] GetAllValidEditorCategories(IGameConfig gameConfig, ContentProfileType currentContentProfile);
	}
}

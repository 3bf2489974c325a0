/*
 * Reads and writes built-in levels addressed by a LevelType and a name, with a content profile
 * deciding which names are listed. Loading comes in plain, metadata-only and random forms. The
 * random battle loaders pick from a profile, from given level types, or from explicit type and
 * name pairs.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat;
using UnityEngine;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    public interface IInternalLevelSerializer
    {
        string[] GetAll(LevelType type, ContentProfileType contentProfile);
        /// <summary>
        /// Unlike GetAll, this takes only the names tied exclusively to the given profile.
        /// </summary>
        string[] GetExclusiveToProfile(LevelType type, ContentProfileType contentProfile);
        AdventureMapMetadata LoadMetadata(LevelType type, string name);
        bool Exists(LevelType type, string name);
        MapFormat Load(LevelType type, string name, bool ensureCompability = true);
        void Save(string mapName, LevelType type, byte[] mapBytes);

        MapFormat LoadRandomBattleMap(ContentProfileType contentProfile);
        MapFormat LoadRandomBattleMap(ContentProfileType contentProfileType, params LevelType[] levelTypes);
        MapFormat LoadRandomBattleMap(params (LevelType levelType, string mapName)[] maps);
        /// <summary>
        /// The At variants add a map position and an instance seed to the choice, and
        /// LoadRandomBattleMapAt also receives the level facade.
        /// </summary>
        MapFormat LoadRandomBattleMapAt(ContentProfileType contentProfile, ICommonLevelFacade levelFacade, Vector2Int position, int instanceSeed);
        MapFormat LoadRandomTypeAt(ContentProfileType contentProfile, LevelType type, Vector2Int position, int instanceSeed);
    }
}

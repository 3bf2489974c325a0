/*
 * Resolves a battle level name to a map, trying the local serializer under LevelType.Battle first
 * and then the internal levels. A local hit is loaded by file path and passed through the
 * profanity cache manager before it is returned. Internal hits are returned as loaded, without
 * that filter. When neither source has the name, the result is (false, null).
 */
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using SongsOfConquest.Mods;
using SongsOfConquest.Common.Map;
using System.Threading;
using UnityEngine;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
  public class CommonLevelLoader : ICommonLevelLoader
  {
    private readonly ILocalLevelSerializer _localLevelSerializer;
    private readonly IInternalLevelSerializer _internalLevelSerializer;
    private readonly IProfanityCacheManager _profanityCacheManager;

    public CommonLevelLoader(
        ILocalLevelSerializer localLevelSerializer,
        IInternalLevelSerializer internalLevelSerializer,
        IProfanityCacheManager profanityCacheManager)
    {
      _localLevelSerializer = localLevelSerializer;
      _internalLevelSerializer = internalLevelSerializer;
      _profanityCacheManager = profanityCacheManager;
    }

    public Async<(bool Exists, MapFormat Map)> TryLoadLevel(string levelToLoad)
    {
      // Runs the task with the default cancellation token, so callers of this wrapper cannot
      // cancel the load.
      return Async.FromUniTask(TryLoadLevelTask(levelToLoad));
    }

    private async UniTask<(bool, MapFormat)> TryLoadLevelTask(string levelToLoad, CancellationToken cancellationToken = default)
    {
      if (await _localLevelSerializer.Exists(LevelType.Battle, levelToLoad, cancellationToken))
      {
        Debug.Log($"Loading local level: {levelToLoad}");

        var path = _localLevelSerializer.GetFilePath(LevelType.Battle, levelToLoad);
        var map = await _localLevelSerializer.Load(path, cancellationToken);

        await _profanityCacheManager.ApplyProfanityFilter(path, map, cancellationToken);

        return (true, map);
      }

      // Types come back in enum value order, and the first type holding the name wins, so a name
      // present under two battle types loads from the lower-valued one.
      var battleLevelTypes = LevelTypeExtensions.GetAllBattleLevelTypes();
      foreach (var battleType in battleLevelTypes)
      {
        if (_internalLevelSerializer.Exists(battleType, levelToLoad))
        {
          Debug.Log($"Loading internal {battleType} level: {levelToLoad}");

          var map = _internalLevelSerializer.Load(battleType, levelToLoad);
          return (true, map);
        }
      }

      return (false, null);
    }
  }
}

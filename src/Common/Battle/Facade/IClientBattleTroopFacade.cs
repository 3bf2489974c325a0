using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.View.VisualDefinitions;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// BattleTroop-specific battle information retrieval to be handed over to downstream BattleView layer.
    /// </summary>
    public interface IClientBattleTroopFacade : ICommonBattleTroopFacade
    {
        string GetName(int id, int troopSize);
        string GetDescription(int id);
        IVisualUnitDefinition GetVisualDefinition(int id);
        IAudioUnitDefinition GetAudioDefinition(int id);
        BattleTroopDetails GetDetails(int id);
        /// <summary>
        /// Offset for drawing a troop near the given point for that team.
        /// </summary>
        Vector2 GetCloseTroopOffset(int teamId, Vector2Int point);
    }
}

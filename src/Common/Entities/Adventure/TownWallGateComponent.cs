/*
 * Blueprint for the town wall gate component. It maps the shared definition to its server, client
 * and AI behaviour types, creates empty per-entity overridable data, and sets a priority of -2.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class TownWallGateComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new TownWallGateComponentOverridableData();
        }

        #region Properties

        public override Type ServerComponentType => typeof(ServerTownWallGateComponent);
        public override Type ClientComponentType => typeof(ClientTownWallGateComponent);
        public override Type AIComponentType => typeof(AITownWallGateComponent);

        public override int Priority => -2;

        #endregion
    }

    /// <summary>
    /// Has no fields, so the gate exposes no level-editor settings.
    /// </summary>
    [Serializable]
    public class TownWallGateComponentOverridableData : IMapEntityComponentOverridableData
    {
    }
}

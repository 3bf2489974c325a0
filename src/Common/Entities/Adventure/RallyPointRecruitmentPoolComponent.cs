/*
 * Blueprint for a rally point recruitment pool. It creates empty overridable data, because all
 * troop state lives in the owning team's town pools, and maps to the server and client component
 * types.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class RallyPointRecruitmentPoolComponent : BaseRecruitmentPoolComponent
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new RallyPointRecruitmentPoolComponentOverridableData();
        }

        public override Type ServerComponentType => typeof(ServerRallyPointRecruitmentPoolComponent);
        public override Type ClientComponentType => typeof(ClientRallyPointRecruitmentPoolComponent);
    }

    /// <summary>
    /// Intentionally empty; a rally point keeps no troop data of its own.
    /// </summary>
    [Serializable]
    public class RallyPointRecruitmentPoolComponentOverridableData : IMapEntityComponentOverridableData
    {

    }
}

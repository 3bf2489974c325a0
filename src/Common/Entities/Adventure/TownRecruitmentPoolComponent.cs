/*
 * Blueprint for a town recruitment pool: it creates fresh, empty-troop overridable data for each
 * entity and maps to the server and client town pool component types.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    using System;

    public class TownRecruitmentPoolComponent : BaseRecruitmentPoolComponent
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new TownRecruitmentPoolComponentOverridableData();
        }

        public override Type ServerComponentType => typeof(ServerTownRecruitmentPoolComponent);
        public override Type ClientComponentType => typeof(ClientTownRecruitmentPoolComponent);
    }
}

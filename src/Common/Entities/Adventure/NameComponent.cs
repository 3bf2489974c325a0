/*
 * Defines the name component as a blueprint with empty static data and a name-key field in the
 * overridable data. The common component's NameKey property reads and writes that field. When the
 * overridable data is missing, reading gives the fixed value "NullTown" and writing does nothing.
 */
using System;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class NameComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new NameComponentOverridableData();
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new EmptyMapEntityComponentStaticData();
        }

        public override Type ServerComponentType => typeof(ServerNameComponent);
        public override Type ClientComponentType => typeof(ClientNameComponent);
    }

    [Serializable]
    public class NameComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/NameComponentOverridableData/Name"), ProfanityFiltered]
        public string NameKey = "";
    }

    public abstract class CommonNameComponent : AbstractAdventureMapEntityComponent<NameComponentOverridableData,
        EmptyMapEntityComponentStaticData, INameComponent>, INameComponent
    {
        public string NameKey
        {
            get
            {
                // Falls back to a fixed key instead of throwing when no data is attached.
                return OverridableData != null ? OverridableData.NameKey : "NullTown";
            }
            set
            {
                // Writes made while no data is attached are dropped silently.
                if (OverridableData != null)
                {
                    OverridableData.NameKey = value;
                }
            }
        }

    }

    public class ClientNameComponent : CommonNameComponent, IClientMapEntityComponent
    {
    }
}

/*
 * Describes a build site on the map: its size, the entity being constructed there, whether it is
 * hidden and how many turns remain. The blueprint seeds only the size. The shared component
 * exposes the data and lets callers set the construction target and turn count. The client and
 * server variants add no behaviour.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class IsBuildSiteComponent : AbstractMapEntityComponentBlueprint
    {
        [UnityEngine.SerializeField]
        private BuildSiteSize _size = BuildSiteSize.Small;

        /// <summary>
        /// Only Size comes from the blueprint; the construction target, hidden flag and turn count
        /// start at their field defaults.
        /// </summary>
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new IsBuildSiteComponentOverridableData { Size = _size };
        }

        public override Type ServerComponentType => typeof(ServerIsBuildSiteComponent);
        public override Type ClientComponentType => typeof(ClientIsBuildSiteComponent);

        public override int Priority => 0;
    }
    
    [Serializable]
    public class IsBuildSiteComponentOverridableData : IMapEntityComponentOverridableData
    {
        public AdventureMapEntities EntityBeingConstructed;
        public BuildSiteSize Size;
        public bool IsHidden;
        /// <summary>
        /// The -1 default reads as not constructing; see IsCurrentlyConstructing.
        /// </summary>
        public int TurnsUntilBuilt = -1;
    }

    public abstract class CommonIsBuildSiteComponent 
        : AbstractAdventureMapEntityComponent<
            IsBuildSiteComponentOverridableData, 
            EmptyMapEntityComponentStaticData,
            IIsBuildSiteComponent>, IIsBuildSiteComponent
    {
        /// <summary>
        /// True only for a positive count, so both the -1 default and 0 read as not constructing.
        /// </summary>
        public bool IsCurrentlyConstructing => TurnsUntilConstructed > 0;

        public AdventureMapEntities EntityBeingConstructed
        {
            get => OverridableData.EntityBeingConstructed;
            set => OverridableData.EntityBeingConstructed = value;
        }

        public int TurnsUntilConstructed
        {
            get => OverridableData.TurnsUntilBuilt;
            set => OverridableData.TurnsUntilBuilt = value;
        }

        public BuildSiteSize Size => OverridableData.Size;
        public bool IsHidden => OverridableData.IsHidden;
    }

    public class ClientIsBuildSiteComponent 
        : CommonIsBuildSiteComponent, IClientMapEntityComponent
    {
    }

    public class ServerIsBuildSiteComponent
        : CommonIsBuildSiteComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}

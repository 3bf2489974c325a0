/*
 * Defines a component that stores per-town restriction flags for a player town. The blueprint
 * creates overridable data derived from TownRestrictionsOverridableData. The common component's
 * GetRestriction and SetRestriction pass straight through to that data. The server variant does
 * nothing on interaction or trigger.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class PlayerTownRestrictionsComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new PlayerTownRestrictionsComponentOverridableData();
        }

        public override Type ServerComponentType => typeof(ServerPlayerTownRestrictionsComponent);
        public override Type ClientComponentType => typeof(ClientPlayerTownRestrictionsComponent);
    }

    [Serializable]
    public class PlayerTownRestrictionsComponentOverridableData : TownRestrictionsOverridableData
    {
    }
    
    public abstract class CommonPlayerTownRestrictionsComponent : AbstractAdventureMapEntityComponent<
        PlayerTownRestrictionsComponentOverridableData,
        EmptyMapEntityComponentStaticData,
        IPlayerTownRestrictionsComponent>, IPlayerTownRestrictionsComponent
    {
        /// <summary>
        /// Reads and writes go to the overridable data alone. This component adds no checks of its
        /// own, and setting a flag sends no command.
        /// </summary>
        public bool GetRestriction(TownRestrictions restriction)
        {
            return OverridableData.GetRestriction(restriction);
        }

        public void SetRestriction(TownRestrictions restriction, bool value)
        {
            OverridableData.SetRestriction(restriction, value);
        }
    }

    public class ClientPlayerTownRestrictionsComponent : CommonPlayerTownRestrictionsComponent
    {
    }

    public class ServerPlayerTownRestrictionsComponent : CommonPlayerTownRestrictionsComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}

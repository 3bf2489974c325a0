/*
 * Defines a battle map entity component that remembers which team has claimed the entity. The
 * blueprint creates per-entity data starting at team -1 and names the server, client and AI
 * component types. All three share CommonBattleClaimableComponent, which reads and writes that
 * team id and raises a callback when it is set. The server handlers do nothing, and the AI offers
 * no interaction actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Utilities;

namespace SongsOfConquest.Common.Entities.Battle
{
    public class BattleClaimableComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // -1 marks no claim, and the field initializer and this factory agree on it.
            return new BattleClaimableComponentOverridableData
            {
                ClaimedTeamId = -1
            };
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new BattleClaimableComponentStaticData();
        }

        public override Type ServerComponentType => typeof(ServerBattleClaimableComponent);
        public override Type ClientComponentType => typeof(ClientBattleClaimableComponent);
        public override Type AIComponentType => typeof(AIBattleClaimableComponent);

        public override int Priority => 2;
    }

    [Serializable]
    public class BattleClaimableComponentOverridableData : IMapEntityComponentOverridableData
    {
        public int ClaimedTeamId = -1;
    }

    public class BattleClaimableComponentStaticData : IMapEntityComponentStaticData
    {
    }

    public abstract class CommonBattleClaimableComponent :
        AbstractMapEntityComponent<BattleClaimableComponentOverridableData, BattleClaimableComponentStaticData,
            IBattleClaimableComponent>, IBattleClaimableComponent
    {
        public int ClaimedTeamId => OverridableData.ClaimedTeamId;
        /// <summary>
        /// Example: a fresh entity has ClaimedTeamId -1 and IsClaimed false. After
        /// SetClaimedTeam(2) it is true, and SetClaimedTeam(-1) makes it false again.
        /// </summary>
        public bool IsClaimed => ClaimedTeamId != -1;

        public Action<int> OnClaimedTeamSet { get; set; }

        /// <summary>
        /// The data is written before the callback runs, so a listener that reads ClaimedTeamId
        /// sees the new team. Nothing stops the same team from being set again.
        /// </summary>
        public void SetClaimedTeam(int teamId)
        {
            OverridableData.ClaimedTeamId = teamId;
            OnClaimedTeamSet.SafeInvoke(teamId);
        }
    }

    public class
        ClientBattleClaimableComponent : CommonBattleClaimableComponent, IClientMapEntityComponent
    {
    }

    public class
        ServerBattleClaimableComponent : CommonBattleClaimableComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }

    public class
        AIBattleClaimableComponent : CommonBattleClaimableComponent, IAIMapEntityComponent
    {
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            return Enumerable.Empty<IAiAction>();
        }
    }
}

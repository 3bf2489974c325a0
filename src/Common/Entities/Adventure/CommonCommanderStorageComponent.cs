/*
 * Shared commander storage logic. It keeps one stored commander id (-1 when empty) and raises
 * OnCommanderChange when it is set. It requires an attackable component at initialization. It
 * offers interaction only to the claim-holding team while the slot is empty.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonCommanderStorageComponent :
        AbstractAdventureMapEntityComponent<CommanderStorageComponentOverridableData, EmptyMapEntityComponentStaticData,
            ICommanderStorageComponent>, ICommanderStorageComponent
    {
        public int StoredCommanderId
        {
            // Every assignment raises OnCommanderChange with the new id, including assigning -1 to
            // empty the slot.
            get => OverridableData.StoredCommanderId;
            set
            {
                OverridableData.StoredCommanderId = value;
                OnCommanderChange.SafeInvoke(OverridableData.StoredCommanderId);
            }
        }
        public bool HasStoredCommander => StoredCommanderId != -1;

        public Action<int> OnCommanderChange { get; set; }
        
        public override void Initialize()
        {
            // Throws before base initialization when no IAttackableComponent is present, so the
            // entity must carry one.
            if (Entity.GetComponent<IAttackableComponent>() == null)
            {
                throw new NotImplementedException("When using the CommanderStorageComponent, the IAttackableComponent must be present.");
            }
            base.Initialize();
        }
        
        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            // Defaults to IgnoreAndProceed, so a full slot, a missing commander or a missing
            // claimable component all pass through.
            var validationResult = new MapEntityValidationResult()
            {
                Result = MapEntityValidationResult.ResultType.IgnoreAndProceed,
                ComponentType = GetType(),
                LocalizationKey = null
            };

            var commander = AdventureFacade.Commanders.Get(interactorId);
            // Interaction is offered only when the slot is empty and the interactor's team holds
            // the claim while the status is Claimed. Otherwise the structure is
            // passed through.
            if (!HasStoredCommander && 
                commander != null && 
                Entity.TryGetComponent<IClaimableComponent>(out var claimable) && 
                claimable.Status == MapEntityClaimState.Claimed &&
                commander.TeamId == claimable.ClaimedTeamId)
            {
                validationResult.Result = MapEntityValidationResult.ResultType.InteractAndProceed;
            }

            return validationResult;
        }
    }
}

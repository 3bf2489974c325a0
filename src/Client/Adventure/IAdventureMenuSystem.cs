/*
 * Gathers the adventure screen's menus, popups and notifications behind one interface. Methods
 * returning Async or Async<T> let a caller await the player. ShowWorldMenu yields an int response
 * with a target, ShowConfirmWorldMenu a bool with a target, ShowCommanderLevelUp a nullable skill,
 * and ShowBattleMenu and ShowHostileJoinMenu a bool. Void Show and Hide methods return at once.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Dialogue;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public interface IAdventureMenuSystem
    {
        /// <summary>
        /// A property rather than an event, so any holder can replace or clear it with =, while +=
        /// combines handlers through get and set.
        /// </summary>
        Action OnHideAll { get; set; }
        void ShowNewRoundPopup(bool requireConfirm);
        void PurchaseTroopToWielder(IRecruitmentPoolComponent recruitmentPool, int parentId, TroopParentType troopParentType, string soundKey = null);
        void OpenDefenceMenu(IMapEntity mapEntity);
        /// <summary>
        /// The nullable result lets the call finish with no skill reference.
        /// </summary>
        Async<SkillReference?> ShowCommanderLevelUp(ITeamState team, ICommanderState commander, List<SkillReference> skills);
        /// <summary>
        /// Two overloads: one built from both commanders, their troop id arrays and the map format,
        /// the other from a finished battle result.
        /// </summary>
        Async<bool> ShowBattleMenu(ICommanderState attackingCommander, int[] attackingTroopIds, ICommanderState defendingCommander, int[] defendingTroopIds, MapFormat mapFormat);
        Async<bool> ShowBattleMenu(IBattleResult result);
        /// <summary>
        /// The buttons list supplies the choices, and the result pairs an int response with an int
        /// target.
        /// </summary>
        Async<(int response, int target)> ShowWorldMenu(int entityId, ICommanderState commanderState, string header, string body, List<string> buttons, string soundKey = null);
        /// <summary>
        /// Same result shape as the button overload, but built from reward and penalty containers
        /// and a commander id instead of a commander state.
        /// </summary>
        Async<(int response, int target)> ShowWorldMenu(int entityId, int commanderId, string header, string body, List<RuntimeRewardDataContainer> rewards, List<RuntimePenaltyDataContainer> penalties, string soundKey = null);
        Async<(bool response, int target)> ShowConfirmWorldMenu(int entityId, string header, string body, Cost cost, string soundKey = null);
        /// <summary>
        /// Takes already localized header, body and effects text, unlike the key-based centered
        /// notifications.
        /// </summary>
        Async ShowWorldNotification(int entityId, int commanderId, string localizedHeader, string localizedBody, string localizedEffects, string soundKey = null, bool showBuffEffect = false);
        /// <summary>
        /// parameters is a params array, so callers pass format arguments inline, or none.
        /// </summary>
        void ShowCenteredNotification(string key, params object[] parameters);
        void ShowCenteredNotificationHeavy(string key, params object[] parameters);
        void ShowRewardWorldNotification(int commanderId, int entityId, List<RuntimeRewardDataContainer> rewardDataContainers, string soundKey = null, bool showBuffEffect = false);
        void ShowPenaltyWorldNotification(int commanderId, int entityId, List<RuntimePenaltyDataContainer> penaltyDataContainers, string soundKey = null);
        void ShowMapEntityMiniMenu(int entityId);
        void HideMapEntityMiniMenu();
        bool IsBuildMenuOpen();
        void ShowBuildMenu(int buildSiteId, bool keepSelectionOnClose = false);
        void HideBuildMenu();
        /// <summary>
        /// One of three reward notification overloads: anchored on an entity id, on a tile
        /// position, or listing artifacts through params.
        /// </summary>
        void ShowRewardWorldNotification(int commanderId, Vector2Int rewardTilePos, List<RuntimeRewardDataContainer> rewardDataContainers);
        void ShowCommanderLevelUpNotification(int commanderId);
        void ShowPenaltyWorldNotification(int commanderId, Vector2Int rewardTilePos, List<RuntimePenaltyDataContainer> penaltyDataContainers);
        void ShowRewardWorldNotification(int commanderId, params ArtifactTypes[] artifact);
        void ShowClaimedWorldNotification(Common.Gamestate.Facade.OnMapEntityClaimedPayload claimPayload);
        void ShowPillageWorldNotification(Common.Events.OnBuildingPillagedPayload pillagedPayload, string soundKey = null);
        /// <summary>
        /// Both text arguments default to empty strings, not null.
        /// </summary>
        void ShowLoseMenu(int teamId, string loseConditionText = "", string customText = "");
        void ShowWinMenu(AdventureGameResult payload);
        Async ShowRandomEventMenu(RandomEventResult randomEventResult);
        Async ShowOnlineClientMenu();
        /// <summary>
        /// Up to three troop parents; the first must be passed but may be null, and the others
        /// default to null.
        /// </summary>
        Async ShowGamepadTroopManagementMenu(TroopParentData? firstParent, TroopParentData? secondParent = null, TroopParentData? thirdParent = null);
        /// <summary>
        /// Focuses the camera on target at the given distance, with instant blend, panning offset
        /// and speed; the letterbox variant has a second overload that takes a commander id
        /// instead.
        /// </summary>
        Async ShowStoryText(string localizedHeader, string localizedBody, string soundKey, GameObject target, CameraFocusPointType targetDistance, bool instantBlend, Vector2 panningOffset, float panningSpeed);
        Async ShowLetterboxStoryText(string localizedHeader, string localizedBody, string soundKey, GameObject target, CameraFocusPointType targetDistance, bool instantBlend, Vector2 panningOffset, float panningSpeed);
        Async ShowLetterboxStoryText(string localizedHeader, string localizedBody, string soundKey, int commanderId, CameraFocusPointType targetDistance, bool instantBlend, Vector2 panningOffset, float panningSpeed);
        Async ShowPickupAndWinSequence(string localizedHeader, string localizedBody, string soundKey, int commanderId, CameraFocusPointType targetDistance);
        Async ShowHintPopup(string localizedHeader, string localizedBody, GameObject target, CameraFocusPointType targetDistance);
        void ShowCommanderText(ICommanderState commander, string textKey);
        void ShowEntityNotification(string notificationKey, int entityId);
        void ShowEntitySiegeLootNotification(string notificationKey, int entityId);
        void ShowToggleSiegeWorldNotification(int entityId, MapEntityClaimState state, string soundKey = null);
        void ShowCommanderNotification(string notificationKey, int commanderId, params object[] translationParameters);
        Async ShowDialogue(DialogueDefinition dialogue, DialogueInteractionPayload interactionPayload, CommanderReference interactingCommanderReference);
        Async<bool> ShowHostileJoinMenu(ICommanderState attackingCommander, ICommanderState defendingCommander, Common.Adventure.FightOrFlight.HostileJoinType type);
        Async ShowClaimMenu(IBattleResult result);
        /// <summary>
        /// Second claim overload: takes the map entity, claiming commander and explicit claim
        /// actions instead of a battle result.
        /// </summary>
        Async ShowClaimMenu(int mapEntityId, int claimingCommanderId, ClaimMapEntityAction[] claimActions);
        void HideBattleMenu();
        void ShowPurchaseWielderMenu(IMapEntity selectionHandlerSelectedMapEntity);
        void HideAll();
        void ShowArtifactMarketMenu(int entityId, int interactorId);
        /// <summary>
        /// Offers the candidate positions and returns an unnamed bool and int pair.
        /// </summary>
        Async<(bool, int)> ShowTeleportMenu(Vector2Int[] positions, int mapEntityId);
        void HandleDeniedMove(DeniedMoveReason reason);
        /// <summary>
        /// Each button gets a callback and an enable flag, both flags defaulting to true.
        /// </summary>
        Async ShowCustomMessageMenu(string localizedHeader, string localizedBody, string localizedNegativeButton, string localizedPositiveButton, Action negativeButtonCallback, Action positiveButtonCallback, bool negativeButtonEnabled = true, bool positiveButtonEnabled = true);
        void ResetCameraFocus();
    }
}

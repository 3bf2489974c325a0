/*
 * Base class for game actions. Subclasses supply the icon, execution, the availability check with
 * its reason, details, sound key, HUD slot, highlight event and toggle flag. This class fills in
 * defaults for confirmation, team colour, toggle state, HUD action type and icon layout, and adds
 * overloads that forward to the abstract members.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions
{
    public abstract class AbstractGameAction : IGameAction
    {
        public abstract Sprite Icon { get; }
        public abstract void Execute();
        public abstract bool CanExecute(out GameActionReason reason);
        public abstract IDetails GetDetails();
        public abstract string ExecutionSoundKey { get; }
        public abstract int ActionHUDIndex { get; }
        public abstract GameActionHighlightEvent HighlightEvent { get; }
        public abstract bool IsToggleAction { get; }

        public virtual bool RequiresConfirmation => false;
        public virtual string RequiresConfirmationHeaderKey => "Common/AreYouSure";
        /// <summary>
        /// This is an auto-property with no initializer, so it is null unless a subclass overrides
        /// it, even when RequiresConfirmation is turned on.
        /// </summary>
        public virtual string RequiresConfirmationDescriptionKey { get; }

        public bool CanExecute()
        {
            return CanExecute(out _);
        }

        public IDetails GetDetails(Vector2 fixedPosition)
        {
            // The fixed position is ignored, so every call returns the same details as the
            // parameterless overload.
            return GetDetails();
        }

        public virtual int TeamColor => -1;
        public virtual bool IsToggled { get; set; } = false;
        public virtual HUDActionType ActionType => HUDActionType.Misc;

        public virtual float IconScale { get; } = 1.0f;
        /// <summary>
        /// Unity pivots are normalized, so (0.5, 0.5) puts the pivot at the icon's centre.
        /// </summary>
        public virtual Vector2 IconPivot { get; } = new(0.5f, 0.5f);
    }
}

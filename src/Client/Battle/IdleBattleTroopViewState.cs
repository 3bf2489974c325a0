/*
 * Keeps a troop's resting animation current. On entry, and whenever a restriction is added or
 * removed or a new round starts, it resets the look direction and plays the animation of a
 * restriction that has one, or "Idle" otherwise. Exit removes the three event handlers.
 */
using System;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Client.Battle
{
    public class IdleBattleTroopViewState : AbstractBattleTroopViewState
    {
        private IBattleTroopView _view;

        public override BattleTroopViewStateType StateToHandle
        {
            get { return BattleTroopViewStateType.Idle; }
        }

        public IdleBattleTroopViewState( IBattleTroopView view )
        {
            _view = view ?? throw new ArgumentNullException( "view" );
        }

        public override void HandleEnter()
        {
            this.PlayAnimation();

            _view.OnRestrictionAdded += PlayAnimation;
            _view.OnRestrictionRemoved += PlayAnimation;
            _view.OnNewRound += PlayAnimation;
        }

        public override void HandleExit()
        {
            _view.OnRestrictionAdded -= PlayAnimation;
            _view.OnRestrictionRemoved -= PlayAnimation;
            _view.OnNewRound -= PlayAnimation;
        }

        private void PlayAnimation()
        {
            _view.ResetLookDirection();

            BattleTroopRestriction profilePictureRestriction;
            if(_view.GetRestrictionWithAnimation(out profilePictureRestriction) == true)
            {
                // The restriction's enum name is used as the animation name.
                _view.PlayAnimation(profilePictureRestriction.ToString(), null);
                return;
            }

            _view.PlayAnimation("Idle");
        }
    }
}

/*
 * Drives a battle troop's view while it is in the Ready state. On entry it faces the troop
 * forward, plays either its restriction animation or the idle animation, and plays a sound whose
 * choice and order depend on the previous state. It may also show the zone-of-control tutorial.
 * Entry subscribes to the view's restriction event and exit unsubscribes, so each HandleEnter must
 * be matched by HandleExit.
 */
using System;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Client.Battle
{
  public class ReadyBattleTroopViewState : AbstractBattleTroopViewState
  {
    /// <summary>
    /// Animation played when the view reports no restriction animation.
    /// </summary>
    private const string IDLE = "Idle";
    
    // Fields
    private IBattleTroopView _view = null;
    private IBattleTroopViewPuppet _puppet = null;
    private IClientBattleFacade _battleFacade = null;

    private ICommandWaiter _commandWaiter = null;
    private ITutorialManager _tutorialManager = null;
    
    // Interface
    public override BattleTroopViewStateType StateToHandle { get { return BattleTroopViewStateType.Ready; } }

    // Lifecycle
    public ReadyBattleTroopViewState(IBattleTroopView view, IBattleTroopViewPuppet puppet, IClientBattleFacade battleFacade, ITutorialManager tutorialManager, ICommandWaiter commandWaiter)
    {
      // Only the view and the puppet are checked here; the facade, tutorial manager and command
      // waiter are used without a null check.
      _view = view ?? throw new ArgumentNullException(nameof(view));
      _puppet = puppet ?? throw new ArgumentNullException(nameof(puppet));
      _battleFacade = battleFacade;
      _tutorialManager = tutorialManager;
      _commandWaiter = commandWaiter;
    }

    public override void HandleEnter()
    {
      _view.ResetLookDirection();
      
      // Coming from Idle, the animation comes first, then the "gets turn" sound, which is skipped
      // only when both round and turn are 0.
      if(_puppet.PreviousState == BattleTroopViewStateType.Idle)
      {
        PlayReady();
        if (_battleFacade.Queue.CurrentRound != 0 || _battleFacade.Queue.CurrentTurn != 0)
        {
          _view.PlaySoundEvent(_view.AudioDefinition.GetsTurn);
        }
      }
      else
      {
        // From any other previous state, the Ready sound plays before the animation.
        _view.PlaySoundEvent(_view.AudioDefinition.Ready);
        PlayReady();
      }
      // A restriction added while the troop is ready picks the animation again; HandleExit removes
      // this handler.
      _view.OnRestrictionAdded += PlayReady;

      // The tutorial is shown only on the local team's turn and only for a troop standing in a
      // zone of control; the command waiter waits on it under this class's name.
      if (this._battleFacade.Teams.IsCurrentLocal && this._battleFacade.Level.IsInAZoneOfControl(this._view.TroopState))
      {
        this._commandWaiter.Wait(this._tutorialManager.ShowTutorial(TutorialType.Zoc, false), this.GetType().Name);
      }
    }

    public override void HandleExit()
    {
      _view.OnRestrictionAdded -= PlayReady;
    }

    /// <summary>
    /// A restriction's ToString value is used as the animation name, so restriction values and
    /// animation names must match.
    /// </summary>
    private void PlayReady()
    {
      if (_view.GetRestrictionWithAnimation(out var restriction))
      {
        _view.PlayAnimation(restriction.ToString());
      }
      else
      {
        _view.PlayAnimation(IDLE);
      }
    }
  }
}

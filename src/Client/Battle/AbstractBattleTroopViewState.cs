/*
 * Base class for troop view states driven by the puppet's state machine through the OnEnter,
 * OnUpdate and OnExit delegates. The constructor binds each delegate once to its virtual handler,
 * so a subclass only overrides HandleEnter, HandleUpdate or HandleExit and virtual dispatch runs
 * the override. IsFinished tells the puppet when a queued state may replace this one. The
 * protected helpers resolve the target of the view's last damage result, which is either a map
 * entity or a troop.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Client.Entities;

namespace SongsOfConquest.Client.Battle
{
    public abstract class AbstractBattleTroopViewState : IBattleTroopViewState
    {
        private Action _cachedEnterMethod;
        private Action _cachedUpdateMethod;
        private Action _cachedExitMethod;

        public abstract BattleTroopViewStateType StateToHandle { get; }

        public AbstractBattleTroopViewState()
        {
            // The delegates are built once here; because the handlers are virtual, each delegate
            // calls the subclass override.
            _cachedEnterMethod = new Action( HandleEnter );
            _cachedUpdateMethod = new Action( HandleUpdate );
            _cachedExitMethod = new Action( HandleExit );
        }

        public Action OnEnter
        {
            get { return _cachedEnterMethod; }
            // The delegates are fixed at construction, so any assignment throws.
            set { throw new InvalidOperationException(); }
        }

        public Action OnUpdate
        {
            get { return _cachedUpdateMethod; }
            set { throw new InvalidOperationException(); }
        }

        public Action OnExit
        {
            get { return _cachedExitMethod; }
            set { throw new InvalidOperationException(); }
        }

        public virtual void HandleEnter()
        {

        }
        public virtual void HandleUpdate()
        {

        }
        public virtual void HandlePreExit()
        {

        }
        public virtual void HandleExit()
        {

        }

        /// <summary>
        /// True by default, so BattleTroopViewPuppet switches to a queued state as soon as this one
        /// is updating; a subclass returns false to hold the queue.
        /// </summary>
        public virtual bool IsFinished
        {
            get { return true; }
        }

        protected ISpecialEffectTarget GetSpecialEffectTarget(IBattleTroopView lookup, IMapEntityViewManager mapEntityViewManager)
        {
            // The StateId is read as a map entity id when the last damage targeted a map entity,
            // and as a troop id otherwise.
            if (lookup.LastDamageResultIsForMapEntity == true)
            {
                return mapEntityViewManager.GetView(lookup.LastDamageResult.StateId);
            }

            return lookup.ViewManager.GetTroopView(lookup.LastDamageResult.StateId);
        }

        protected void FaceTarget(IBattleTroopView lookup, IBattleTroopView controller)
        {
            if (lookup.LastDamageResultIsForMapEntity == true)
            {
                controller.FaceMapEntity(lookup.LastDamageResult.StateId);
                return;
            }

            controller.FaceTroop(lookup.LastDamageResult.StateId);
        }
    }
}

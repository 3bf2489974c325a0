/*
 * Tracks one commander for the fog-of-war system and shows or hides its on-screen view as fog
 * state changes. Tile, world position and view radius are read from the view when it exists,
 * otherwise from the commander state and the converter, and the dirty flag rises when any of them
 * change. The fog handlers move a FullFog/Partial/Visible status and create the view lazily
 * through the supplied factory. HandleIsInFrustum then applies that status against camera
 * visibility, and an actor flagged for destruction is torn down through the destroy callback when
 * it next becomes visible.
 */
using System;
using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Commander
{
    public class CommanderViewFogActor : IFogActor
    {
        //==================================================
        // PROPERTIES ======================================

        public bool IsDisposed { get; private set; } = false;

        public bool IsFlaggedForDestruction { get; set; }

        public ICommanderState Commander { get; private set; }

        /// <summary>
        /// Setting this keeps TilePositions as a one-entry list holding the current tile, which it
        /// is from construction onward.
        /// </summary>
        public Vector2Int CurrentTilePos
        {
            get
            {
                return _currentTilePosition;
            }
            private set
            {
                _currentTilePosition = value;
                _currentTilePositions.Clear();
                _currentTilePositions.Add( _currentTilePosition );
            }
        }

        public TroopReference ViewTroopReference { get; set; } = default;
        
        
        //==================================================
        // MEMBERS =========================================

        private CommanderViewMonoContainer _view = null;
        private ICartographyConverter _converter = null;
        private Func<CommanderViewFogActor, CommanderViewMonoContainer> _getOrCreateViewFunc = null;
        private readonly Action<ICommanderState> _destroyViewFunc = null;

        //==================================================
        // LOCAL MEMBERS ===================================

        private Vector3 _currentWorldPos = Vector3.zero;
        private float _currentViewRadius = 0f;
        private FogAffectableStatus _fogState = FogAffectableStatus.FullFog;
        private bool _isDirty = false;

        private List<Vector2Int> _currentTilePositions = new List<Vector2Int>();
        private Vector2Int _currentTilePosition = Vector2Int.zero;

        /// <summary>
        /// Fallback collider of unit size, used only while no view exists; its centre is moved to
        /// the current world position on each read.
        /// </summary>
        private Bounds _noViewBounds = default;

        //==================================================
        // LIFECYCLE =======================================

        public CommanderViewFogActor( ICommanderState commander, ICartographyConverter converter,
                                      Func<CommanderViewFogActor, CommanderViewMonoContainer> getOrCreateViewFunc,
                                      Action<ICommanderState> destroyViewFunc )
        {
            Commander = commander;
            _converter = converter;
            _getOrCreateViewFunc = getOrCreateViewFunc;
            _destroyViewFunc = destroyViewFunc;

            // Non-empty commanders get their view created and hidden at once, so they start unseen
            // under full fog; empty commanders stay without a view until something shows them.
            if ( !Commander.GetIsEmpty() )
            {
                GetOrCreateView();
                HideView();
            }

            _currentViewRadius = Commander.Stats.ViewRadius.GetValue();
            _noViewBounds = new Bounds( CurrentWorldPosition, Vector3.one );

            // GetOrCreateView sets the dirty flag, and UpdateAndCheckDirty returns early while
            // dirty, so the flag is cleared first to force a real sample of position and radius,
            // then the earlier value is ORed back so it is not lost.
            bool wasDirty = _isDirty;
            _isDirty = false;
            UpdateAndCheckDirty();
            _isDirty |= wasDirty;
        }

        //==================================================
        // METHODS =========================================

        public void Dispose()
        {
            // Only drops references; the view object is not destroyed here and the destroy
            // callback is not called.
            Commander = null;
            _getOrCreateViewFunc = null;
            _view = null;

            IsDisposed = true;
        }

        //==================================================
        // IFOGACTOR =======================================

        public int Id => Commander?.Id ?? -1;

        public int TeamId => Commander.TeamId;

        public float ViewRadius => _currentViewRadius;

        public bool IsActive => true;

        public bool IsVisibleOnMinimap => true;

        public Vector3 CurrentWorldPosition => _currentWorldPos;

        public IEnumerable<Vector2Int> TilePositions => _currentTilePositions;

        public bool HasView => _view != null;

        public Bounds ColliderBounds
        {
            get
            {
                if ( HasView )
                {
                    return _view.CommanderView.ColliderBounds;
                }

                // The same Bounds instance is reused, so its size stays Vector3.one.
                _noViewBounds.center = CurrentWorldPosition;
                return _noViewBounds;
            }
        }

        public bool IsDirty
        {
            get
            {
                // A read re-samples first, so a get can turn the flag true; once true it stays
                // true until a caller sets it false, because sampling is skipped while dirty.
                UpdateAndCheckDirty();
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        public FogAffectableStatus Status => _fogState;

        public void HandleIsInFog()
        {
            if ( _fogState == FogAffectableStatus.FullFog )
            {
                return;
            }

            HideView();
            _fogState = FogAffectableStatus.FullFog;
        }

        /// <summary>
        /// Partial fog shows the view only for empty commanders and hides it otherwise; with no
        /// commander the status is left unchanged.
        /// </summary>
        public void HandleIsInPartialFog()
        {
            if ( Commander == null )
            {
                return;
            }

            if ( _fogState == FogAffectableStatus.Partial )
            {
                return;
            }

            if ( Commander.GetIsEmpty() )
            {
                ShowView();
            }
            else
            {
                HideView();
            }

            _fogState = FogAffectableStatus.Partial;
        }

        public void HandleIsVisible()
        {
            if ( _fogState == FogAffectableStatus.Visible ||
                 IsDisposed )
            {
                return;
            }

            // A flagged actor is marked disposed and handed to the destroy callback instead of
            // being shown, and its fog status is not moved to Visible.
            if ( IsFlaggedForDestruction )
            {
                IsDisposed = true;
                _destroyViewFunc.Invoke( Commander );
                return;
            }

            ShowView();
            _fogState = FogAffectableStatus.Visible;
        }

        public void HandleIsInFrustum( bool isWithinFrustum )
        {
            // Within the frustum the current status is reapplied; FullFog matches no case and
            // leaves the view as it is, while outside the frustum the view is always hidden.
            if ( isWithinFrustum &&
                 Commander != null )
            {
                switch ( _fogState )
                {
                    case FogAffectableStatus.Visible:
                    {
                        ShowView();
                        break;
                    }
                    case FogAffectableStatus.Partial:
                    {
                        // Unlike HandleIsInPartialFog, this branch never creates a view: it shows
                        // only one that already exists.
                        if ( Commander.GetIsEmpty() &&
                             _view != null )
                        {
                            ShowView();
                        }
                        else
                        {
                            HideView();
                        }

                        break;
                    }
                }
            }
            else
            {
                HideView();
            }
        }

        //==================================================
        // PRIVATE METHODS =================================

        private void UpdateAndCheckDirty()
        {
            if ( Commander == null )
            {
                _isDirty = false;
                return;
            }

            if ( _isDirty )
            {
                return;
            }

            // If there is a view, use that to get the position
            Vector2Int tilePos = _view != null
                                 ? _view.CommanderView.TilePosition
                                 : Commander.Position;

            Vector3 worldPosition = _view != null
                                    ? _view.CommanderView.WorldPosition
                                    : _converter.PointToWorld(
                                            Commander.Position.ToInt2(), -1 ).ToVector3();

            float viewRadius = Commander.Stats.ViewRadius.GetValue();

            // World x and y are compared after truncation to int and z is ignored, so x moving
            // from 3.2 to 3.9 is not a change while 3.9 to 4.1 is; the radius uses
            // Mathf.Approximately to absorb float noise.
            _isDirty = CurrentTilePos != tilePos ||
                       (int)_currentWorldPos.x != (int)worldPosition.x ||
                       (int)_currentWorldPos.y != (int)worldPosition.y ||
                       !Mathf.Approximately( _currentViewRadius, viewRadius );

            // Stored whether or not anything changed, so the next comparison is against this
            // sample.
            CurrentTilePos = tilePos;
            _currentWorldPos = worldPosition;
            _currentViewRadius = viewRadius;
        }

        private void ShowView()
        {
            if ( Commander == null )
            {
                return;
            }

            GetOrCreateView();

            // The view is shown only when its world transform has a backing MonoTransform.
            if ( _view.CommanderView.WorldTransform.MonoTransform != null )
            {
                _view.Show();
            }
        }

        private void HideView()
        {
            if ( Commander == null )
            {
                return;
            }

            if ( _view != null &&
                 !_view.IsHidden )
            {
                _view.Hide();
            }
        }

        /// <summary>
        /// Runs the factory at most once while a view is held, passing this actor, then moves the
        /// view onto the commander's tile if it differs, activates its world transform and marks
        /// the actor dirty so the next IsDirty read reports the change.
        /// </summary>
        private void GetOrCreateView()
        {
            if ( _view == null )
            {
                _view = _getOrCreateViewFunc( this );

                if ( _view.CommanderView.TilePosition != Commander.Position )
                {
                    _view.CommanderView.SetTilePosition( Commander.Position, false );
                }

                _view.CommanderView.WorldTransform.Active = true;

                IsDirty = true;
            }
        }
    }
}

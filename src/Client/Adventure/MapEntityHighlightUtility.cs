/*
 * Records which map entity views carry an outline so they can be cleared one at a time or all
 * together. Also places a single selection marker around a chosen entity. The marker is
 * instantiated from a prefab in Initialize and destroyed in Dispose, so the marker methods must
 * only run between the two. Selecting the entity that is already selected hides the marker and
 * keeps its id. It then stays hidden until another entity is selected or ClearSelectionMarkers
 * resets the id. The view manager's removal event drops views that no longer exist from the
 * outline dictionary.
 */
using Fennelia.Selection;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class MapEntityHighlightUtility : IMapEntityHighlightUtility, IInitializable, IDisposable
    {
        private Settings _settings;
        private IMapEntityViewManager _viewManager;
        private IClientAdventureFacade _facade;
        private DiContainer _container;

        private MapEntitySelectionMarker _selectionMarker;

        /// <summary>
        /// This holds only the views outlined through SetOutline, keyed by entity id. ClearOutline
        /// ignores ids that are not in here.
        /// </summary>
        private Dictionary<int, IMapEntityView> _mapEntityViews = new Dictionary<int, IMapEntityView>();
        /// <summary>
        /// These three are static, so they are shared by all instances. They stay -1 until
        /// Initialize looks the layer names up.
        /// </summary>
        private static int _decalsLayer = -1;
        private static int _lightMapLayer = -1;
        private static int _lightMapGroundLayer = -1;
        /// <summary>
        /// Id of the entity the marker was last shown for; it is -1 after ClearSelectionMarkers.
        /// </summary>
        private int _selectedEntityId;

        [Inject]
        public MapEntityHighlightUtility(Settings settings, IMapEntityViewManager viewManager, IClientAdventureFacade facade, DiContainer container)
        {
            _settings = settings;
            _viewManager = viewManager;
            _facade = facade;
            _container = container;
        }

        public void Initialize()
        {
            _viewManager.OnViewRemoved += HandleMapEntityRemoved;
            // The prefab is instantiated through the container so that fields injected into the
            // marker, such as its cartography converter, are filled in.
            _selectionMarker = _container.InstantiatePrefab(_settings.MapEntitySelectionMarker).GetComponent<MapEntitySelectionMarker>();
            _decalsLayer = LayerMask.NameToLayer("Decals");
            _lightMapLayer = LayerMask.NameToLayer("Lightmap");
            _lightMapGroundLayer = LayerMask.NameToLayer("LightmapGround");
            // The marker starts hidden until an entity is selected.
            _selectionMarker.Deactivate();
        }

        public void Dispose()
        {
            _viewManager.OnViewRemoved -= HandleMapEntityRemoved;
            // This is skipped when Unity already reports the marker object as destroyed.
            if (_selectionMarker != null)
            {
                UnityEngine.Object.Destroy(_selectionMarker.gameObject);
            }
        }

        public void SetOutline(int mapEntityId, Color outlineColor)
        {
            // Entities without a view are ignored and not recorded.
            if (!_viewManager.TryGetView(mapEntityId, out IMapEntityView mapEntityView))
            {
                return;
            }

            mapEntityView.SetOutline(outlineColor);

            // Outlining the same id again updates its color but keeps a single dictionary entry.
            if (!_mapEntityViews.ContainsKey(mapEntityId))
            {
                _mapEntityViews.Add(mapEntityId, mapEntityView);
            }
        }

        public void SetSelectionMarkers(int mapEntityId)
        {
            IMapEntity entity = _facade.MapEntities.Get(mapEntityId);
            if (entity != null)
            {
                if (entity.TryGetComponent<ILocationComponent>(out ILocationComponent locationComponent))
                {
                    if (mapEntityId != _selectedEntityId)
                    {
                        // The id is stored before the view lookup, so an entity without a view
                        // still counts as selected.
                        _selectedEntityId = mapEntityId;
                        if (_viewManager.TryGetView(mapEntityId, out IMapEntityView mapEntityView))
                        {
                            // The bounds start as a zero-size box at the view position and grow to
                            // cover each active child sprite. Decal and lightmap layers are
                            // skipped so ground effects do not widen the frame.
                            Bounds bounds = new Bounds(mapEntityView.WorldPosition, Vector3.zero);
                            SpriteRenderer[] renderers = mapEntityView.gameObject.GetComponentsInChildren<SpriteRenderer>(false);
                            foreach (var sprite in renderers)
                            {
                                if (sprite.gameObject.layer != _decalsLayer && sprite.gameObject.layer != _lightMapLayer && sprite.gameObject.layer != _lightMapGroundLayer)
                                {
                                    bounds.Encapsulate(sprite.bounds);
                                }
                            }
                            _selectionMarker.Show(entity.Position, locationComponent.LocalBlockingPoints, bounds);
                        }
                        else
                        {
                            // Without a view, the frame is laid out from the footprint's grid
                            // cells alone.
                            _selectionMarker.Show(entity.Position, locationComponent.LocalBlockingPoints);
                        }
                    }
                    else
                    {
                        // The same id as the current selection hides the marker.
                        _selectionMarker.Deactivate();
                    }
                }
                else
                {
                    // Entities without a location component have no footprint to mark.
                    _selectionMarker.Deactivate();
                }
            }
            else
            {
                _selectionMarker.Deactivate();
            }
        }

        public void ClearSelectionMarkers()
        {
            _selectionMarker.Deactivate();
            // Resetting the id lets the next SetSelectionMarkers call show the marker again, even
            // for the entity selected before.
            _selectedEntityId = -1;
        }

        public void ClearOutline(int mapEntityId)
        {
            if (!_mapEntityViews.ContainsKey(mapEntityId))
            {
                return;
            }

            _mapEntityViews[mapEntityId].ClearOutline();
            _mapEntityViews.Remove(mapEntityId);
        }

        public void ClearOutlines()
        {
            foreach (var view in _mapEntityViews.Values)
            {
                view.ClearOutline();
            }

            _mapEntityViews.Clear();
        }

        private void HandleMapEntityRemoved(int obj)
        {
            // This only forgets the view; ClearOutline is not called on it.
            if (_mapEntityViews.ContainsKey(obj))
            {
                _mapEntityViews.Remove(obj);
            }
        }

        [Serializable]
        public class Settings
        {
            /// <summary>
            /// The prefab must carry a MapEntitySelectionMarker component, which Initialize fetches
            /// with GetComponent.
            /// </summary>
            public MapEntitySelectionMarker MapEntitySelectionMarker;
        }
    }
}

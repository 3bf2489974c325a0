/*
 * Applies and removes outlines and selection markers on commander views obtained from the view
 * manager. Outlined views are remembered in a dictionary keyed by commander id, so they can be
 * cleared one at a time or all at once. Selection markers are not tracked; they are cleared by
 * walking every view id the manager reports.
 */
using System.Collections.Generic;
using Fennelia.Utilities.Extensions;
using SongsOfConquest.Client.Adventure.Commander;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public class CommanderHighlightUtility : ICommanderHighlightUtility
    {
        private ICommanderViewManager _viewManager;
        private Dictionary<int, ICommanderViewController> _commandersWithOutlines = new();

        public CommanderHighlightUtility(ICommanderViewManager viewManager)
        {
            _viewManager = viewManager;
        }
        public void SetOutline(int commanderId, Color outlineColor)
        {
            var viewController = _viewManager.GetViewController(commanderId);

            if (viewController == null)
            {
                return;
            }
            
            viewController.SetOutline(outlineColor);
            
            // A second call for the same id recolors the view but keeps the entry that was stored
            // first.
            if (!_commandersWithOutlines.ContainsKey(commanderId))
            {
                _commandersWithOutlines.Add(commanderId, viewController);
            }
        }

        public void ClearOutline(int commanderId)
        {
            // Ids that were never outlined through this class are ignored.
            if (!_commandersWithOutlines.ContainsKey(commanderId))
            {
                return;
            }

            _commandersWithOutlines[commanderId].ClearOutline();
            _commandersWithOutlines.Remove(commanderId);
        }

        public void ClearOutlines()
        {
            foreach (var viewController in _commandersWithOutlines.Values)
            {
                viewController.ClearOutline();
            }

            _commandersWithOutlines.Clear();
        }

        public void SetSelectionMarker(int commanderId)
        {
            if (!_viewManager.HasView(commanderId))
            {
                Debug.LogWarning($"Tried to set selection marker on commander id {commanderId} without a view");
                return;
            }

            _viewManager.GetViewController(commanderId).Select();
        }

        public void ClearSelectionMarkers()
        {
            // Every reported view id is deselected, whether or not SetSelectionMarker was called
            // for it.
            foreach (int commanderId in _viewManager.GetViews())
            {
                if (_viewManager.HasView(commanderId))
                {
                    _viewManager.GetViewController(commanderId).Deselect();
                }
            }
        }
    }
}

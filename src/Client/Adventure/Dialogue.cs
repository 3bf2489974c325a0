/*
 * Shows a line of speech above a commander. If the commander has a view, an entry is taken from
 * the pool and given the text key, the brain camera and the view's dialogue node. The entry goes
 * back to the pool when it reports completion. A commander without a view gets nothing.
 */
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class Dialogue : IDialogue
    {
        private IUIPool<IDialogueEntry> _dialoguePool;
        private ICameraLookup _cameraLookup;
        private ICommanderViewManager _commanderViewManager;
        
        public Dialogue(IUIPool<IDialogueEntry> pool, ICameraLookup cameraLookup, ICommanderViewManager viewManager)
        {
            _dialoguePool = pool;
            _cameraLookup = cameraLookup;
            _commanderViewManager = viewManager;
        }
        
        public void ShowDialogue(ICommanderState commander, string textKey)
        {
            if (_commanderViewManager.HasView(commander.Id))
            {
                var view = _commanderViewManager.GetViewLookup(commander.Id);
                var entry = _dialoguePool.Spawn();
                entry.WriteText(textKey, _cameraLookup.GetBrainCamera(), view.CharacterNodes.DialogueNode);
                entry.OnComplete += HandleDialogueComplete;
            }
        }

        /// <summary>
        /// Unsubscribes before despawning, so a reused entry does not call this handler again on
        /// its next completion.
        /// </summary>
        private void HandleDialogueComplete(IDialogueEntry dialogue)
        {
            dialogue.OnComplete -= HandleDialogueComplete;
            _dialoguePool.Despawn(dialogue);
        }
    }
}

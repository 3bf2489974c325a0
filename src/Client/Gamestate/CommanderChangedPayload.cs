/*
 * Carries a commander selection change: where it came from, the newly selected commander, and the
 * previous one, which is null when the caller omits it.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Gamestate
{
    public class CommanderChangedPayload
    {
        public SelectionSource SelectionSource { get; }

        public ICommanderState SelectedCommander { get; }

        public ICommanderState DeselectedCommander { get; }

        public CommanderChangedPayload(SelectionSource source, ICommanderState selectedCommander, ICommanderState deselectedCommander = null)
        {
            SelectionSource = source;
            SelectedCommander = selectedCommander;
            DeselectedCommander = deselectedCommander;
        }
    }
}

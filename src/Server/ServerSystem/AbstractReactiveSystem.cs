/*
 * Base for reactive systems with empty handlers, so a subclass overrides only the hooks it needs.
 */
using Fennelia.Networking;
using UnityEngine;
using Fennelia;
using Zenject;
using UnityEngine.Assertions;


namespace SongsOfConquest.Server.ServerSystem
{
    public abstract class AbstractReactiveSystem : IReactiveSystem
    {
        /// <summary>
        /// Set by injection when bound, and otherwise 0; systems run in ascending order of this
        /// value.
        /// </summary>
        [InjectOptional] private int _sortOrder = 0;
        public int SortOrder => _sortOrder;

        public virtual void HandleUpdate() { }
        public virtual void HandleLateUpdate() { }
        public virtual void HandleResponseExecuted(ICommandResponse r) { }
        public virtual void HandleBattleExit() { }
    }
}

/*
 * Drives every IReactiveSystem bound in the container. Initialize subscribes to executed command
 * responses, resolves all systems and sorts them by SortOrder. After that, Tick, LateTick and each
 * executed response are passed to every system in that order.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using UnityEngine;
using Zenject;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Server.ServerSystem
{
    public class ReactiveSystemManager : IInitializable, IDisposable, ITickable, ILateTickable
    {
        private IServerCommandProcessor _commandProcessor;
        private DiContainer _container;
        /// <summary>
        /// Stays null until Initialize runs, so a Tick, a LateTick or a response arriving before
        /// then would throw.
        /// </summary>
        private List<IReactiveSystem> _systems = default;
        
        [Inject]
        public ReactiveSystemManager(IServerCommandProcessor commandProcessor, DiContainer container)
        {
            if (commandProcessor == null)
            {
                throw new ArgumentNullException(nameof(commandProcessor));
            }
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _commandProcessor = commandProcessor;
            _container = container;
        }

        public void Initialize()
        {
            _commandProcessor.OnResponseExecuted += HandleResponseExecuted;
            _systems = _container.ResolveAll<IReactiveSystem>();
            // List.Sort is not stable, so systems with equal SortOrder have no guaranteed order
            // relative to each other.
            _systems.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));
        }

        public void Dispose()
        {
            _commandProcessor.OnResponseExecuted -= HandleResponseExecuted;
        }


        public void Tick()
        {
            for (var i = 0; i < _systems.Count; i++)
            {
                _systems[i].HandleUpdate();
            }
        }

        public void LateTick()
        {
            for (var i = 0; i < _systems.Count; i++)
            {
                _systems[i].HandleLateUpdate();
            }
        }

        private void HandleResponseExecuted(ICommandResponse r)
        {
            for (var i = 0; i < _systems.Count; i++)
            {
                // A battle result response first tells a system that the battle has ended, then
                // passes it the response like any other. This happens per system, so one system
                // gets both calls before the next system gets either.
                if (r is BattleResultCommand.Response)
                {
                    _systems[i].HandleBattleExit();
                }
                _systems[i].HandleResponseExecuted(r);
            }
        }
    }
}

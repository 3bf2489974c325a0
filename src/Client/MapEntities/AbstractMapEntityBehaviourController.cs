/*
 * Base for map entity behaviours that react to fog of war. It receives an optional fog reporter,
 * forwards that reporter's status changes to the subclass's handler, and removes the subscription
 * in OnDestroy.
 */
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public abstract class AbstractMapEntityBehaviourController : MonoBehaviour
    {
        [InjectOptional] private MapEntityFogReporter _fogReporter;

        protected abstract void HandleFogStatusChanged(FogAffectableStatus fogStatus);

        /// <summary>
        /// Without a reporter, the entity always counts as Visible.
        /// </summary>
        protected FogAffectableStatus FogStatus => _fogReporter?.CurrentStatus ?? FogAffectableStatus.Visible;

        /// <summary>
        /// Zenject calls this after field injection, so _fogReporter is already set or null here.
        /// </summary>
        [Inject]
        public void InitializeFogReporter()
        {
            if (_fogReporter != null)
            {
                _fogReporter.OnFogStatusChanged += HandleFogStatusChanged;
            }
        }

        public virtual void OnDestroy()
        {
            if (_fogReporter != null)
            {
                _fogReporter.OnFogStatusChanged -= HandleFogStatusChanged;
            }
        }
    }
}

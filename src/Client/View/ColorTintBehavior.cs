/*
 * Applies an entity's color tint data to a sprite renderer through a shared ColorTintSettings
 * asset, as soon as Zenject injects the map entity. Entities without tint data log a warning
 * instead.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View
{
    public class ColorTintBehavior : MonoBehaviour
    {
        [SerializeField] private ColorTintSettings _settings;
        [SerializeField] private SpriteRenderer _renderer;

        [Inject]
        private IMapEntity _mapEntity;

        [Inject]
        public void Initialize()
        {
            var data = _mapEntity.GetComponentOverridableData<ColorTintComponentOverridableData>();

            if (data == null)
            {
                Debug.LogWarning($"An {nameof(ColorTintBehavior)} have been created for a blueprint that does not support it!");
                return;
            }

            Setup(data);
        }

        /// <summary>
        /// Public so a caller can apply tint data directly, without an injected entity.
        /// </summary>
        public void Setup(ColorTintComponentOverridableData data)
        {
            _settings.Setup(_renderer, data);
        }
    }
}

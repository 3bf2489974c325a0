/*
 * A reusable health bar for one battle map entity. The nested pool initialises the bar on spawn
 * and disposes it on despawn. Each LateUpdate the bar follows the entity's tile in screen space
 * and is shown only while the entity's health is at least zero but below its maximum.
 */
using System;
using Fennelia.Cartography;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Battle.MapEntities
{
    public class BattleMapEntityViewStatus : MonoBehaviour, IDisposable
    {
        /// <summary>
        /// Spawn arguments reach Reinitialize in the same order, with the reused widget passed
        /// last.
        /// </summary>
        public class Pool : MonoMemoryPool<IMapEntity, IClientBattleFacade, ICameraLookup, ICartographyConverter, BattleMapEntityViewStatus>
        {
            protected override void Reinitialize(IMapEntity mapEntity, IClientBattleFacade battleFacade,
                ICameraLookup cameraLookup, ICartographyConverter converter, BattleMapEntityViewStatus battleMapEntityViewStatus)
            {
                battleMapEntityViewStatus.Initialize(mapEntity, battleFacade, cameraLookup, converter);
            }

            protected override void OnDespawned(BattleMapEntityViewStatus battleMapEntityViewStatus)
            {
                battleMapEntityViewStatus.Dispose();
                // Dispose runs before the base despawn handling, so the bar is hidden and its
                // references are cleared first.
                base.OnDespawned(battleMapEntityViewStatus);
            }
        }
        
        [SerializeField] private CanvasGroup _group;
        [SerializeField] private Slider _hpSlider;
        [SerializeField] private Vector3 _localOffset = Vector3.zero;

        private IMapEntity _mapEntity;
        private IHealthComponent _mapEntityHealthComponent;
        
        private IClientBattleFacade _battleFacade;
        private ICameraLookup _cameraLookup;
        private IFactionLookup _factionLookup;
        private ICartographyConverter _converter;
        
        public void Initialize(IMapEntity mapEntity, IClientBattleFacade battleFacade, ICameraLookup cameraLookup, ICartographyConverter converter)
        {
            _mapEntity = mapEntity;
            // The component is read once here. A null result makes LateUpdate skip this entity on
            // every frame.
            _mapEntityHealthComponent = _mapEntity.GetComponent<IHealthComponent>();
            _battleFacade = battleFacade;
            _cameraLookup = cameraLookup;
            _converter = converter;
        }

        void LateUpdate()
        {
            if (!_battleFacade.IsBattleActive || _mapEntityHealthComponent == null)
            {
                return;
            }
                
            // For example, 50 of 50 health hides the bar, and so does negative health. 30 of 50
            // shows it.
            if (_mapEntityHealthComponent.HealthLeft >= 0 && _mapEntityHealthComponent.HealthLeft != _mapEntityHealthComponent.MaxHealth.GetValue())
            {
                // The division is done in float, so 30 / 50 gives 0.6 and not the integer 0.
                // Clamp01 caps any value above maximum health at 1.
                _hpSlider.value = Mathf.Clamp01(_mapEntityHealthComponent.HealthLeft / (float) _mapEntityHealthComponent.MaxHealth.GetValue());
                // The entity's map cell is converted to a world point and then to screen pixels
                // through the brain camera, so the transform is set in screen space.
                transform.position = _cameraLookup.GetBrainCamera().WorldToScreenPoint(_converter.PointToWorld(_mapEntity.Position.ToInt2()));
                _group.transform.localPosition = _localOffset;
                _group.alpha = 1;
            }
            else
            {
                _group.alpha = 0;
            }
        }

        public void Dispose()
        {
            // A zero alpha keeps the bar invisible while it sits in the pool. After a respawn, the
            // next LateUpdate decides again whether to show it.
            _group.alpha = 0;
            _mapEntity = null;
            _battleFacade = null;
            _mapEntityHealthComponent = null;
        }
    }
}

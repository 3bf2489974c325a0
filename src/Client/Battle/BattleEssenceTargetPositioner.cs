/*
 * Keeps this object in world space just in front of the main camera, at the point under the
 * portrait's screen position, and stops moving it once a troop-damage signal reports a decided
 * battle.
 */
using SongsOfConquest.Client.Battle.View;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Client.Battle
{
    public class BattleEssenceTargetPositioner : MonoBehaviour
    {
        [SerializeField] private Transform _portrait;

        [SerializeField] private float _clipPlaneOffset;

        [Inject] private BattleSignals _battleSignals;

        private bool _battleOngoing = true;

        private UnityEngine.Camera _camera;

        private void Start()
        {
            _camera = Camera.main;

            _battleSignals.OnTroopDamage += HandleTroopDamage;
        }

        private void Update()
        {
            if (!_battleOngoing)
            {
                return;
            }

            // The portrait's x and y are used as screen pixels, and depth is the near clip plane
            // plus the offset. For example, 0.3 + 1 places the point 1.3 units in front of the
            // camera.
            var pointInViewport = _camera.ScreenToWorldPoint(new Vector3(_portrait.position.x, _portrait.position.y, _camera.nearClipPlane + _clipPlaneOffset));

            transform.position = pointInViewport;
        }

        private void OnDestroy()
        {
            _battleSignals.OnTroopDamage -= HandleTroopDamage;
        }

        private void HandleTroopDamage(DamagePayload damagePayload)
        {
            // Any outcome other than Unknown ends the battle, and the flag is never set back, so
            // positioning stops for good.
            if (damagePayload.BattleOutcome != BattleOutcome.Unknown)
            {
                _battleOngoing = false;
            }
        }
    }
}

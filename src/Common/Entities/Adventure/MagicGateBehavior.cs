/*
 * Drives the visuals of a magic gate entity, either at runtime or in the level editor. At runtime
 * it follows the gate component's status callback. In the editor it reads status from the key
 * blueprint's overridable data and refreshes whenever the entity changes. The base class sends
 * each status to child visibility nodes and plays a sound when the status changes. It also
 * cross-fades the active renderers (shown when locked) against the passive ones (shown when
 * unlocked) and switches the matching particle systems. The color manifest lazily turns one
 * texture row per color into bright, normal and dark colors.
 */
using System;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.LevelEditor;
using UnityEngine;
using Zenject;
using Object = System.Object;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Both entity fields are optional injections, so the same behavior works with a runtime
    /// entity, an editor entity, or neither.
    /// </summary>
    public class MagicGateBehavior : MagicGateBehaviorBase, ILevelEditorInjectable
    {
        [InjectOptional]
        protected IMapEntity _runtimeEntity;

        [InjectOptional]
        protected ILevelEditorMapEntity _editorEntity;

        [Inject]
        private IObjectSerializer _objectSerializer;

        private IMagicGateCommonComponent _component;
        private MagicGateKeyComponentOverridableData _overridableData;

        /// <summary>
        /// Either init path returns early when its entity was not injected.
        /// </summary>
        private void Start()
        {
            TryInitializeRuntime();
            TryInitializeEditor();
        }

        /// <summary>
        /// Re-applies the current status when the object is re-enabled, restarting the fades and
        /// particles.
        /// </summary>
        private void OnEnable()
        {
            if (_component != null)
            {
                HandleStatusChanged(_component.GetStatus());
            }

            if (_editorEntity != null && _overridableData != null)
            {
                HandleStatusChanged(_overridableData.status);
            }
        }

        private void TryInitializeRuntime()
        {
            if (_runtimeEntity == null)
            {
                return;
            }

            _component = _runtimeEntity.GetComponent<IMagicGateCommonComponent>();
            // _currentStatus is seeded before the first HandleStatusChanged call, so the initial
            // sync plays no lock or unlock sound.
            _currentStatus = _component.GetStatus();
            _component.onStatusChanged += HandleStatusChanged;
            HandleStatusChanged(_component.GetStatus());
        }

        private void TryInitializeEditor()
        {
            if (_editorEntity == null)
            {
                return;
            }

            // Editor visuals come only from a key component blueprint; an entity without one gets
            // no editor status.
            if (_editorEntity.Blueprint.TryGetComponentBlueprint<MagicGateKeyComponent>(out var keyBlueprint))
            {
                _overridableData = keyBlueprint.CreateOverridableData() as MagicGateKeyComponentOverridableData;
                // Fills the fresh overridable data from the entity's serialized format so the
                // status matches what was authored.
                _editorEntity.Format.PopulateOverridableData(_objectSerializer, _overridableData);
                _currentStatus = _overridableData.status;
                _editorEntity.OnEntityChanged += HandleEditorChange;
                HandleStatusChanged(_overridableData.status);
            }
        }

        private void HandleEditorChange()
        {
            _editorEntity.Format.PopulateOverridableData(_objectSerializer, _overridableData);
            HandleStatusChanged(_overridableData.status);
        }

        /// <summary>
        /// Unsubscribes from both sources so destroyed objects are not called back.
        /// </summary>
        private void OnDestroy()
        {
            if (_component != null)
            {
                _component.onStatusChanged -= HandleStatusChanged;
            }

            if (_editorEntity != null)
            {
                _editorEntity.OnEntityChanged -= HandleEditorChange;
            }
        }
    }

    /// <summary>
    /// Shared visual logic: subclasses set _currentStatus and call HandleStatusChanged.
    /// </summary>
    public abstract class MagicGateBehaviorBase : MonoBehaviour
    {
        private const string UnlockedSound = "magic-gate-unlocked";
        private const string LockedSound = "magic-gate-locked";

        [Inject]
        private ISoundManager _soundManager;

        /// <summary>
        /// The last status a sound was played for; a sound plays only when this differs from the
        /// incoming status.
        /// </summary>
        protected MagicGateStatus _currentStatus;

        [SerializeField]
        private MagicGateColorManifest _manifest;

        [SerializeField]
        private SpriteRenderer[] _activeRenderers;

        [SerializeField]
        private SpriteRenderer[] _passiveRenderers;

        [SerializeField]
        private ParticleSystem[] _activeParticles;

        [SerializeField]
        private ParticleSystem[] _passiveParticles;

        [SerializeField]
        private float _fadeDuration = 0.5f;

        /// <summary>
        /// Active visuals start fully shown and passive ones hidden, so the first tween fades from
        /// the locked look.
        /// </summary>
        private float _activeFade = 1f;
        private float _passiveFade;

        protected void HandleStatusChanged(MagicGateStatus status)
        {
            // Includes inactive children, so hidden visibility nodes still receive the status.
            foreach (var visibilityNode in gameObject.GetComponentsInChildren<MagicGateVisibilityNode>(true))
            {
                visibilityNode.SetStatus(status);
            }

            if (status != _currentStatus)
            {
                _soundManager.PostEvent(status == MagicGateStatus.Unlocked ? UnlockedSound : LockedSound, gameObject);
                _currentStatus = status;
            }

            // Tweens from the current fade value to the target over _fadeDuration and writes alpha
            // each update; from 1 toward 0 over 0.5s, alpha is about 0.5 halfway.
            DOTween.To(() => _activeFade, x => { _activeFade = x; }, status == MagicGateStatus.Locked ? 1f : 0f,
                    _fadeDuration)
                .OnUpdate(() =>
                {
                    for (var i = 0; i < _activeRenderers.Length; i++)
                    {
                        var color = _activeRenderers[i].color;
                        color.a = _activeFade;
                        _activeRenderers[i].color = color;
                    }
                });

            // Active particles play only while Locked; passive particles below use the opposite
            // rule.
            for (var i = 0; i < _activeParticles.Length; i++)
            {
                if (status == MagicGateStatus.Locked)
                {
                    _activeParticles[i].Play();
                }
                else
                {
                    _activeParticles[i].Stop();
                }
            }

            DOTween.To(() => _passiveFade, x => { _passiveFade = x; },
                    status == MagicGateStatus.Unlocked ? 1f : 0f, _fadeDuration)
                .OnUpdate(() =>
                {
                    for (var i = 0; i < _passiveRenderers.Length; i++)
                    {
                        var color = _passiveRenderers[i].color;
                        color.a = _passiveFade;
                        _passiveRenderers[i].color = color;
                    }
                });

            for (var i = 0; i < _passiveParticles.Length; i++)
            {
                if (status == MagicGateStatus.Unlocked)
                {
                    _passiveParticles[i].Play();
                }
                else
                {
                    _passiveParticles[i].Stop();
                }
            }
        }
    }

    /// <summary>
    /// Binds itself as a singleton and serves per-color palettes read from the texture, one row per
    /// color index.
    /// </summary>
    public class MagicGateColorManifest : ScriptableObjectInstaller<MagicGateColorManifest>
    {
        [SerializeField]
        private Texture2D _texture;

        private MagicGateColorCollection[] _collections;

        private void TryRegenerateCollection()
        {
            // Rebuilds only when no cache exists or the texture's height no longer matches the
            // cache size.
            if (_collections != null && _collections.Length == count)
                return;
            _collections = new MagicGateColorCollection[count];
            // Row x gives color x: the rightmost column is bright, the middle column normal and
            // the leftmost column dark.
            var topX = _texture.width - 1;
            var centerX = _texture.width / 2;
            var bottomX = 0;
            for (var x = 0; x < count; ++x)
            {
                var collection = new MagicGateColorCollection
                {
                    bright = _texture.GetPixel(topX, x),
                    normal = _texture.GetPixel(centerX, x),
                    dark = _texture.GetPixel(bottomX, x)
                };
                _collections[x] = collection;
            }
        }

        /// <summary>
        /// The index must lie in 0 to count-1 or the array access throws.
        /// </summary>
        public MagicGateColorCollection Get(int index)
        {
            TryRegenerateCollection();
            return _collections[index];
        }

        public int count => _texture.height;

        public override void InstallBindings()
        {
            Container.Bind<MagicGateColorManifest>().FromInstance(this).AsSingle();
        }
    }
}

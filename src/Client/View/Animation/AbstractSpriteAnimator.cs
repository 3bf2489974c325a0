/*
 * A MonoBehaviour that keeps the clock for one clip of a SpriteAnimation without drawing anything.
 * Play looks the clip up by name and resets the clock and counters. Update then feeds each frame's
 * delta to Advance, which sends trigger callbacks and named events as their times pass. At the end
 * of the clip, Advance either wraps a looping clip or stops and reports completion. The look
 * properties only store values or move the sprite transform, and CollisionSprite works out the
 * current frame from the clock.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.View.Animation
{
    /// <summary>
    /// Plays clips of a sprite animation over the engine's frames, sending their trigger frames and
    /// events; nothing is drawn.
    /// </summary>
    public abstract class AbstractSpriteAnimator : MonoBehaviour, ISpriteAnimator
    {
        /// <summary>
        /// Protected so subclasses can read or assign it; UISpriteAnimator.Instantiate sets it
        /// directly on a newly added component.
        /// </summary>
        [SerializeField] protected SpriteAnimation _animation;
        /// <summary>
        /// Optional child transform. When it is null, DefaultSpriteTransform falls back to this
        /// object's transform, but Offset then moves nothing.
        /// </summary>
        [SerializeField] private Transform _spriteTransform;

        private SpriteAnimationClip _clip;
        private string _clipName;
        private float _clipTime;
        /// <summary>
        /// Index of the next entry in TriggerFrames not yet sent. Play and each loop wrap reset it
        /// to 0.
        /// </summary>
        private int _nextTrigger;
        /// <summary>
        /// Index of the next entry in Events not yet sent. It is reset together with _nextTrigger.
        /// </summary>
        private int _nextEvent;
        private bool _playing;
        private Vector3 _offset;
        private Color _color = Color.white;
        private bool _flipX;
        private bool _visible = true;

        public string Name => name;
        public SpriteAnimation Animation => _animation;
        public string CurrentClipName => _clipName;

        public Transform DefaultSpriteTransform => _spriteTransform != null ? _spriteTransform : transform;

        public Sprite CollisionSprite
        {
            get
            {
                if (_clip == null || _clip.Frames.Count == 0)
                {
                    return null;
                }
                // The clock is converted to a frame index and clamped into range. At 12 fps and
                // 0.5 s, floor(6) gives frame 6. Once the clock passes the clip's end, the clamp
                // keeps the last frame.
                int frame = Mathf.Clamp(Mathf.FloorToInt(_clipTime * _clip.FrameRate), 0, _clip.Frames.Count - 1);
                return _clip.Frames[frame];
            }
        }

        public bool FlipX
        {
            get => _flipX;
            set
            {
                _flipX = value;
                var scale = DefaultSpriteTransform.localScale;
                // Taking the absolute value first means setting the same flip twice does not
                // invert the scale back.
                float x = Mathf.Abs(scale.x);
                DefaultSpriteTransform.localScale = new Vector3(value ? -x : x, scale.y, scale.z);
            }
        }

        public Vector3 Offset
        {
            get => _offset;
            set
            {
                _offset = value;
                if (_spriteTransform != null)
                {
                    _spriteTransform.localPosition = value;
                }
            }
        }

        public Color Color
        {
            get => _color;
            set => _color = value;
        }

        public float Alpha
        {
            get => _color.a;
            // Keeps the RGB channels. Setting Color replaces alpha as well.
            set => _color = new Color(_color.r, _color.g, _color.b, value);
        }

        public bool Visible
        {
            // Reports false while the object is inactive in the hierarchy, even if _visible is
            // true.
            get => _visible && gameObject.activeInHierarchy;
            set => _visible = value;
        }

        public Action OnTrigger { get; set; }
        public Action OnComplete { get; set; }
        public event Action<string> OnEventTrigger;
        public event Action<string> OnAnimationCompleted;

        public void Play(string clipName)
        {
            _clipName = clipName;
            // With an unknown name or no animation, _clip is null but _playing is still set. The
            // next Advance then sees a duration of 0 and reports completion with this name.
            _clip = _animation != null ? _animation.Get(clipName) : null;
            _clipTime = 0f;
            _nextTrigger = 0;
            _nextEvent = 0;
            _playing = true;
        }

        /// <summary>
        /// Uses the same lookup as Play, so it is true exactly when Play would find a clip.
        /// </summary>
        public bool Has(string clipName) => _animation != null && _animation.Get(clipName) != null;

        public int GetNumberOfTriggers(string clipName)
        {
            var clip = _animation != null ? _animation.Get(clipName) : null;
            return clip != null ? clip.TriggerFrames.Count : 0;
        }

        /// <summary>Advances the playing clip by the given seconds, sending what it passes.</summary>
        public void Advance(float deltaTime)
        {
            if (!_playing)
            {
                return;
            }
            _clipTime += deltaTime;
            float duration = _clip != null ? _clip.Duration : 0f;
            // The fallback of 1 only guards the division below. A clip with a frame rate of 0
            // already has a Duration of 0.
            float frameRate = _clip != null && _clip.FrameRate > 0f ? _clip.FrameRate : 1f;

            // A trigger frame's time is its index divided by the frame rate: frame 6 at 12 fps
            // fires once the clock reaches 0.5 s. A large delta can send several triggers in one
            // call.
            while (_clip != null && _nextTrigger < _clip.TriggerFrames.Count && _clip.TriggerFrames[_nextTrigger] / frameRate <= _clipTime)
            {
                _nextTrigger++;
                OnTrigger?.Invoke();
            }
            // Named events are spread evenly over the clip, in their order.
            while (_clip != null && _nextEvent < _clip.Events.Count && duration * _nextEvent / _clip.Events.Count <= _clipTime)
            {
                // For example, 4 events over a 1 s clip fire at 0, 0.25, 0.5 and 0.75 s. Event 0
                // fires on the first Advance after Play.
                OnEventTrigger?.Invoke(_clip.Events[_nextEvent]);
                _nextEvent++;
            }

            // Reaching the duration exactly counts as the end.
            if (_clipTime < duration)
            {
                return;
            }
            // A looping clip with zero duration (no frames or no frame rate) ends like a one-shot
            // clip instead of wrapping.
            if (_clip != null && _clip.Loop && duration > 0f)
            {
                // Carries the overshoot into the next pass: a 0.5 s clip at 0.6 s restarts at 0.1
                // s. Triggers at or before 0.1 s fire on the next Advance.
                _clipTime -= duration;
                _nextTrigger = 0;
                _nextEvent = 0;
                return;
            }
            _playing = false;
            // The name is captured before the callbacks run, because OnComplete may call Play and
            // replace _clipName.
            string finished = _clipName;
            OnComplete?.Invoke();
            OnAnimationCompleted?.Invoke(finished);
        }

        protected virtual void Update()
        {
            // Time.deltaTime is scaled game time, so playback follows the time scale.
            Advance(Time.deltaTime);
        }
    }
}

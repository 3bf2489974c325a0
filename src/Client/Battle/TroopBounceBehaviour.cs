/*
 * Plays a one-off hit bounce on a troop's transform as a coroutine that moves its local position
 * along a vertical bounce curve and a horizontal move-back curve over a given duration. A troop
 * bounces at most once unless a double bounce is allowed. IsBouncing is true while the routine
 * runs, and OnComplete is invoked once it finishes.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    public class TroopBounceBehaviour : MonoBehaviour
    {
        public bool IsBouncing { get; private set; }
        public Action OnComplete; 

        private bool _hasBounced;

        public void PlayBounce(AnimationCurve bounceCurve, AnimationCurve moveBackCurve, float offsetY, float duration, bool isLookingRight, bool allowDoubleBounce = false)
        {
            // A repeat call is ignored with a warning unless allowDoubleBounce is set.
            if (_hasBounced && !allowDoubleBounce)
            {
                Debug.LogWarning("This troop has already bounced. It shouldn't bounce twice, nor be attacked while dead");
                return;
            }
            
            _hasBounced = true;
            StartCoroutine(BounceRoutine(bounceCurve, moveBackCurve, offsetY, duration, isLookingRight));
        }
        
        private IEnumerator BounceRoutine(AnimationCurve bounceCurve, AnimationCurve moveBackCurve, float offsetY, float duration, bool isLookingRight)
        {
            IsBouncing = true;
            float journey = 0f;
            // The start gets a small random forward nudge between 0.01 and 0.015.
            Vector3 startPosition = transform.localPosition + Vector3.forward * UnityEngine.Random.Range(0.01f, 0.015f);

            if (offsetY != 0)
            {
                AnimationCurve newBounceCurve = new AnimationCurve();

                for (int i = 0; i < bounceCurve.keys.Length; i++)
                {
                    Keyframe key = bounceCurve[i];

                    // Keys from index 2 on are always shifted by offsetY, and key 1 only when
                    // offsetY is positive, so with offsetY 0.5 keys 1 and 2 rise by 0.5, while
                    // with -0.5 only key 2 drops.
                    if (i > 1 || (i == 1 && offsetY > 0))
                    {
                        key.value += offsetY;
                    }
                    
                    newBounceCurve.AddKey(key);
                }

                // A new curve is built so the caller's curve is not modified.
                bounceCurve = newBounceCurve;
            }
            
            while (journey < duration)
            {
                float t = Mathf.Clamp01(journey / duration);
                
                Vector3 newPosition = Vector3.zero;
                newPosition.y = bounceCurve.Evaluate(t);
                // The move-back is mirrored for troops facing right so they always recoil away
                // from the way they face.
                newPosition.x = isLookingRight ? -moveBackCurve.Evaluate(t) : moveBackCurve.Evaluate(t);
                
                transform.localPosition = startPosition + newPosition;
                
                journey += Time.deltaTime;
                yield return null;
            }

            // One extra frame is waited after the last move before IsBouncing is cleared and
            // OnComplete runs.
            yield return null;
            IsBouncing = false;
            
            OnComplete.SafeInvoke();
        }
    }
}

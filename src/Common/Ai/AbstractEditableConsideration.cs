/*
 * A ScriptableObject consideration whose two editor-set animation curves turn a normalized input
 * into a score and a multiplier. Populate passes control to the subclass's AddConsideration only
 * while _use is true. Evaluate takes a pooled calculation and fills it from both curves.
 */
using UnityEngine;
using SongsOfConquest.Common.Ai.Battle;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities.Battle;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Ai
{
    public abstract class AbstractEditableConsideration<T> : ScriptableObject, IEditableConsideration<T, BattleOptionContext> where T : class, IDecisionInput
    {
        /// <summary>
        /// The default curve is flat at 0.5 over [0,1]. FormerlySerializedAs lets assets saved
        /// under the old field name still load into this one.
        /// </summary>
        [FormerlySerializedAs("_evaluationCurve")] [SerializeField] private AnimationCurve _score = AnimationCurve.Linear(0, 0.5f, 1, 0.5f);
        
        /// <summary>
        /// The default is a flat 1, so the multiplier leaves the result unchanged until it is
        /// edited.
        /// </summary>
        [SerializeField] private AnimationCurve _multiplier = AnimationCurve.Linear(0, 1f, 1, 1);

        private bool _use = true;
        
        protected abstract void AddConsideration(IAiOption<T> option, IAiPool aiPool, BattleOptionContext context);
        
        public void Populate(IAiOption<T> option, IAiPool aiPool, BattleOptionContext context)
        {
            if (_use)
            {
                AddConsideration(option, aiPool, context);
            }
        }

        public UtilityCalculation Evaluate(float normalizedInput, IAiPool pool, float scale = 1)
        {
            var calculation = pool.TakeCalculation();
            
            // Only the score is scaled. The multiplier is read straight from its curve.
            calculation.Score = EvaluateScore(normalizedInput) * scale;
            calculation.Multiplier = EvaluateMultiplier(normalizedInput);
            
            return calculation;
        }

        public float EvaluateScore(float score)
        {
            return _score.Evaluate(score);
        }
        
        public float EvaluateMultiplier(float score)
        {
            return _multiplier.Evaluate(score);
        }

        /// <summary>
        /// Stack health is the current health of the front unit plus full max health for each other
        /// unit. For example, Size 3, CurrentHealth 4 and MaxHealth 10 give 4 + 20 = 24, so 12
        /// damage returns 0.5. Damage above stack health gives a value over 1.
        /// </summary>
        protected float PercentageOfStackHealth(IBattleTroopState state, int damage)
        {
            var stackHealth = state.CurrentHealth;
            
            if (state.Stats.Size > 1)
            {
                stackHealth += state.Stats.MaxHealth.GetValue() * (state.Stats.Size - 1);
            }

            // Float division means a stack health of 0 gives Infinity, or NaN when damage is also
            // 0, rather than throwing.
            return (float)damage / (float)stackHealth;
        }
    }
}

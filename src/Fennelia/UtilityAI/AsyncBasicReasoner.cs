/*
 * Chooses one option for a context over several frames. Think ends any running think, queues
 * ThinkRoutine on the task processor and returns the run's Async result. The routine gathers
 * options from each provider, waiting frames for their Async results, and scores every executable
 * option by stepping its EvaluateConsiderations. It then passes the scored options to ChooseBest.
 * Finish completes a run at most once, and every wait in the routine checks that result, so an
 * aborted or replaced run ends at its next step and returns its pooled lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fennelia.UtilityAI.Core;
using Fennelia.UtilityAI.DevTools;
using Fennelia.UtilityAI.Pooling;
using Fennelia.UtilityAI.Settings;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// A reasoner that thinks over several frames on the task processor and completes with the best
    /// option.
    /// </summary>
    public abstract class AsyncBasicReasoner<T> : IAiReasoner<T>, IAiReasonerEvents, IAiDebugger
    {
        /// <summary>
        /// Each think gets its own run, so an older routine still stepping checks its own finished
        /// result and stops without touching the run that replaced it.
        /// </summary>
        private class ThinkRun
        {
            public readonly T Context;
            public readonly float InitialScore;
            public readonly Async<AiThinkResult> Result = new Async<AiThinkResult>();
            /// <summary>
            /// Set by a deferred Abort and read only between options and after scoring, so the
            /// option being scored finishes. During gathering it takes effect once scoring begins.
            /// </summary>
            public bool AbortAtEnd;

            public ThinkRun(T context, float initialScore)
            {
                Context = context;
                InitialScore = initialScore;
            }
        }

        private readonly IAsyncTaskProcessor _taskProcessor;

        private readonly ListPool<IAiOption<IDecisionInput>> _optionLists = new ListPool<IAiOption<IDecisionInput>>();

        private ThinkRun _current;

        public event Action OnThinkStart;

        /// <summary>
        /// Raised at the start of every think, just before the providers are asked for options.
        /// </summary>
        public event Action OnBeforeDecisionsGathered;

        /// <summary>
        /// Set only when a think reaches ChooseBest; an aborted think leaves the previous record in
        /// place.
        /// </summary>
        public AiReasonerDebugRecord LastThink { get; private set; }

        protected virtual IList<IAiOptionProvider<T>> Providers { get; }

        /// <summary>
        /// The number of options scored before the think waits for the next frame.
        /// </summary>
        protected int MinNumOptionsPerFrame { get; set; } = ProcessingDefaults.MinOptionsPerFrame;

        /// <summary>
        /// When a debugger is attached, gathering stops in it before asking a provider of this type.
        /// </summary>
        protected Type ProviderToBreakOn { get; set; }

        protected AsyncBasicReasoner(IAsyncTaskProcessor taskProcessor)
            : this(taskProcessor, null)
        {
        }

        protected AsyncBasicReasoner(IAsyncTaskProcessor taskProcessor, IList<IAiOptionProvider<T>> optionProviders)
        {
            _taskProcessor = taskProcessor;
            // With null providers, a think gathers nothing and completes unaborted with no option.
            Providers = optionProviders;
        }

        /// <summary>
        /// A think still running is aborted first. The think starts on the next processor step, so
        /// it never completes inside this call.
        /// </summary>
        public Async<AiThinkResult> Think(T context, float initialScore = 0f)
        {
            if (_current != null)
            {
                // The superseded run completes with no option and the same true flag that the
                // abort paths pass.
                Finish(_current, new AiThinkResult(null, true));
            }

            var run = new ThinkRun(context, initialScore);
            _current = run;

            _taskProcessor.Process(ThinkRoutine(run));

            // If a later Think or Abort ends this run, this Async still completes, with the
            // aborted result.
            return run.Result;
        }

        public void Abort(AbortMode mode = AbortMode.Immediate)
        {
            var run = _current;
            if (run == null)
            {
                return;
            }

            if (mode == AbortMode.Immediate)
            {
                // An immediate abort completes the result inside this call; the routine notices at
                // its next step and exits.
                Finish(run, new AiThinkResult(null, true));
            }
            else
            {
                run.AbortAtEnd = true;
            }
        }

        private bool IsStopped(ThinkRun run)
        {
            // A run counts as stopped once its result is complete, whether by an abort, a newer
            // Think or its own finish.
            return run.Result.IsCompleted;
        }

        private IEnumerator ThinkRoutine(ThinkRun run)
        {
            // The lists belong to this routine and go back to the pool when it ends, also when the
            // think was aborted meanwhile.
            var options = _optionLists.Take();
            var scored = _optionLists.Take();
            try
            {
                yield return null;

                // A stop requested before the first step ends the run here, before any event is
                // raised or any provider is asked.
                if (IsStopped(run))
                {
                    yield break;
                }

                OnThinkStart?.Invoke();
                OnBeforeDecisionsGathered?.Invoke();

                var providers = Providers;
                if (providers != null)
                {
                    foreach (var provider in providers)
                    {
                        if (IsStopped(run))
                        {
                            yield break;
                        }

                        if (provider == null)
                        {
                            continue;
                        }

                        if (ProviderToBreakOn != null && provider.GetType() == ProviderToBreakOn && System.Diagnostics.Debugger.IsAttached)
                        {
                            System.Diagnostics.Debugger.Break();
                        }

                        Async<IEnumerable<IAiOption<IDecisionInput>>> gathering;
                        try
                        {
                            // A provider that throws is logged and skipped; the remaining
                            // providers are still asked.
                            gathering = provider.GetOptions(run.Context);
                        }
                        catch (Exception exception)
                        {
                            UnityEngine.Debug.LogError($"AI provider {provider.GetType().Name} failed to give options: {exception}");
                            continue;
                        }

                        if (gathering == null)
                        {
                            continue;
                        }

                        // The routine stays here, checking each frame, until the provider's Async
                        // completes or the run is stopped.
                        while (!gathering.IsCompleted)
                        {
                            yield return null;
                            if (IsStopped(run))
                            {
                                yield break;
                            }
                        }

                        if (gathering.Result == null)
                        {
                            continue;
                        }

                        // Null entries are dropped, and options keep the order of their providers.
                        foreach (var option in gathering.Result)
                        {
                            if (option != null)
                            {
                                options.Add(option);
                            }
                        }
                    }
                }

                var scoredThisFrame = 0;
                foreach (var option in options)
                {
                    if (IsStopped(run))
                    {
                        yield break;
                    }

                    if (run.AbortAtEnd)
                    {
                        Finish(run, new AiThinkResult(null, true));
                        yield break;
                    }

                    // An option that cannot execute is skipped unscored and does not count toward
                    // the per-frame quota.
                    if (!option.CanExecute)
                    {
                        continue;
                    }

                    // C# does not allow yield return inside a try block that has a catch, so each
                    // MoveNext is wrapped on its own and its step is yielded outside the try.
                    var steps = Coroutines.Flatten(option.EvaluateConsiderations());
                    var failed = false;
                    while (true)
                    {
                        bool moved;
                        try
                        {
                            moved = steps.MoveNext();
                        }
                        catch (Exception exception)
                        {
                            // An option that cannot be scored is left out rather than stalling the
                            // think.
                            UnityEngine.Debug.LogError($"AI option {option.GetType().Name} failed to score: {exception}");
                            failed = true;
                            break;
                        }

                        if (!moved)
                        {
                            break;
                        }

                        yield return steps.Current;
                        if (IsStopped(run))
                        {
                            yield break;
                        }
                    }

                    if (failed)
                    {
                        continue;
                    }

                    scored.Add(option);

                    scoredThisFrame++;
                    // Math.Max makes a setting of zero or less behave as 1. With 3, the routine
                    // waits a frame after every third scored option.
                    if (scoredThisFrame >= Math.Max(1, MinNumOptionsPerFrame))
                    {
                        scoredThisFrame = 0;
                        yield return null;
                    }
                }

                // Checked again after the loop, because a stop or a deferred abort may arrive
                // while the last option is being scored.
                if (IsStopped(run))
                {
                    yield break;
                }

                if (run.AbortAtEnd)
                {
                    Finish(run, new AiThinkResult(null, true));
                    yield break;
                }

                var best = ChooseBest(scored, run.InitialScore);
                // Copied to an array because the scored list goes back to the pool when the
                // routine ends.
                LastThink = new AiReasonerDebugRecord(scored.ToArray(), best);
                Finish(run, new AiThinkResult(best, false));
            }
            finally
            {
                // Runs on normal completion, on every yield break, and when the routine is
                // disposed before its end.
                _optionLists.Return(options);
                _optionLists.Return(scored);
            }
        }

        /// <summary>
        /// Walks the options in order and keeps the best under three tests applied in turn: a
        /// prioritized option beats one that is not, then a higher rank wins, then a higher score.
        /// On a full tie the earlier option stays. For example, with A scoring 0.9 at rank 0 and B
        /// scoring 0.2 at rank 5, B wins; a prioritized C scoring 0.1 would beat both. Returns null
        /// when no option passes the score threshold.
        /// </summary>
        private static IAiOption<IDecisionInput> ChooseBest(List<IAiOption<IDecisionInput>> options, float initialScore)
        {
            IAiOption<IDecisionInput> best = null;
            var bestScore = 0f;
            var bestRank = 0;
            var bestPrioritized = false;

            foreach (var option in options)
            {
                // Scoring may have changed what the option can do, so this is checked again.
                if (!option.CanExecute)
                {
                    continue;
                }

                var score = option.Score;
                // initialScore is a threshold the score must exceed. With the default 0, an option
                // scoring 0 is never chosen; with 0.3, neither is one scoring exactly 0.3. NaN
                // scores are skipped too.
                if (float.IsNaN(score) || score <= initialScore)
                {
                    continue;
                }

                var rank = option.Rank;
                var prioritized = option.IsPrioritized;

                if (best != null)
                {
                    if (prioritized != bestPrioritized)
                    {
                        if (!prioritized)
                        {
                            continue;
                        }
                    }
                    else if (rank != bestRank)
                    {
                        if (rank < bestRank)
                        {
                            continue;
                        }
                    }
                    else if (score <= bestScore)
                    {
                        continue;
                    }
                }

                best = option;
                bestScore = score;
                bestRank = rank;
                bestPrioritized = prioritized;
            }

            return best;
        }

        /// <summary>
        /// Ends the run once; it is no longer current before its callbacks run, so they may start a
        /// new think.
        /// </summary>
        private void Finish(ThinkRun run, AiThinkResult result)
        {
            // A run may be finished both by an abort and by its routine; the second call does
            // nothing.
            if (run.Result.IsCompleted)
            {
                return;
            }

            // The check keeps a newer run current if this one is no longer it.
            if (_current == run)
            {
                _current = null;
            }

            run.Result.Complete(result);
        }
    }
}

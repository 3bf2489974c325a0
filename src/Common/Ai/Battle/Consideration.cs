/*
 * A pooled utility-AI consideration whose scoring is supplied for each use. Reinitialize installs
 * either a synchronous calculation or a coroutine-style calculation that reports its result
 * through a callback. Reset, which Dispose also runs, restores the default debug name and clears
 * both calculations. CreateData gives the base class the injected, shared BattleDecisionInput
 * instead of building new data.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using Fennelia.UtilityAI.Consideration;
using Fennelia.UtilityAI.Core;
using Zenject;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle {
public class Consideration : AbstractBasicConsideration<BattleDecisionInput>,
    IPoolableBattleConsideration {
    private const string DefaultDebugName = "Generic consideration";
    private string _debugName = DefaultDebugName;
    public override string DebugName {
        get => _debugName;
        set => _debugName = value;
    }
    public int InitialPoolCount { get; } = 64;
    [Inject] private BattleDecisionInput _decisionInput;

    public void Reset() {
        _debugName = DefaultDebugName;
        CalculationFunc = null;
        AsyncCalculationFunc = null;
    }

    public void Reinitialize(Func<BattleDecisionInput, UtilityCalculation> calculation) {
        CalculationFunc = calculation;
    }

    /// <summary>
    /// Each overload sets only its own function, so call Reset before switching from one kind of
    /// calculation to the other.
    /// </summary>
    public void Reinitialize(
        Func<BattleDecisionInput, Action<UtilityCalculation>, IEnumerator> asyncCalculation) {
        AsyncCalculationFunc = asyncCalculation;
    }

    protected override BattleDecisionInput CreateData() {
        return _decisionInput;
    }

    public Consideration() : base(null) {
        
    }

    public void Dispose() {
        Reset();
    }
}
}

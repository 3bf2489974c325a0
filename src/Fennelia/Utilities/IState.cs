using System;

namespace Fennelia.Utilities
{
    /// <summary>A state of a StateMachine: callbacks run on entering, on each update and on leaving.</summary>
    public interface IState
    {
        Action OnEnter { get; set; }
        Action OnUpdate { get; set; }
        Action OnExit { get; set; }
    }
}

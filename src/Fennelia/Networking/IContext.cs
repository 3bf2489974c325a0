using System.Collections.Generic;
using Zenject;

namespace Fennelia.Networking
{
    /// <summary>
    /// The DI scope of one side of a game (the server, or one client).
    /// </summary>
    public interface IContext
    {
        DiContainer Container { get; }

        /// <summary>The bound instance of T, or null when this side has none.</summary>
        T GetInstance<T>() where T : class;

        /// <summary>The instance of T bound with the given id, or null when there is none.</summary>
        T GetInstance<T>(object id) where T : class;

        /// <summary>Every bound instance of T on this side.</summary>
        List<T> GetAllInstances<T>();
    }
}

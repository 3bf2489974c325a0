/*
 * Wraps a Zenject container so that a type or id with no binding yields null instead of a resolve
 * error.
 */
using System.Collections.Generic;
using Zenject;

namespace Fennelia.Networking
{
    /// <summary>
    /// IContext over a Zenject container.
    /// </summary>
    public class ContainerContext : IContext
    {
        public DiContainer Container { get; }

        public ContainerContext(DiContainer container)
        {
            Container = container;
        }

        public T GetInstance<T>() where T : class
        {
            return Container.HasBinding<T>() ? Container.Resolve<T>() : null;
        }

        public T GetInstance<T>(object id) where T : class
        {
            return Container.HasBindingId<T>(id) ? Container.ResolveId<T>(id) : null;
        }

        public List<T> GetAllInstances<T>()
        {
            // Unlike the GetInstance overloads, this skips the binding check and returns whatever
            // ResolveAll yields.
            return Container.ResolveAll<T>();
        }
    }
}

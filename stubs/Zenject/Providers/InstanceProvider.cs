// Stand-in for the DI container's provider of a given instance (FromInstance / BindInstance).
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class InstanceProvider : IProvider
    {
        private readonly DiContainer _container;
        private readonly object _instance;
        private readonly Type _type;
        private readonly Action<InjectContext, object> _onInstantiated;
        private bool _handedOut;

        public InstanceProvider(DiContainer container, Type type, object instance, Action<InjectContext, object> onInstantiated)
        {
            _container = container;
            _type = instance != null ? instance.GetType() : type;
            _instance = instance;
            _onInstantiated = onInstantiated;
            _container.QueueForInject(instance);
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _type;
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            buffer.Add(_instance);
            if (_handedOut)
            {
                return;
            }
            _handedOut = true;
            injectAction = () =>
            {
                _container.FlushInjectQueueFor(_instance);
                _onInstantiated?.Invoke(context, _instance);
            };
        }
    }
}

// Stand-in for the DI container's provider that asks a method for the instance (FromMethod).
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class MethodProvider : IProvider
    {
        private readonly Type _returnType;
        private readonly Func<InjectContext, object> _method;
        private readonly Action<InjectContext, object> _onInstantiated;

        public MethodProvider(Type returnType, Func<InjectContext, object> method, Action<InjectContext, object> onInstantiated)
        {
            _returnType = returnType;
            _method = method;
            _onInstantiated = onInstantiated;
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _returnType;
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            var instance = _method(context);
            buffer.Add(instance);
            if (_onInstantiated != null)
            {
                injectAction = () => _onInstantiated(context, instance);
            }
        }
    }
}

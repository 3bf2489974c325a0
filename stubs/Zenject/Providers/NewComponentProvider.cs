// Stand-in for the DI container's provider that adds a new component to a GameObject (FromNewComponentOnNewGameObject).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    public class NewComponentProvider : IProvider
    {
        private readonly DiContainer _container;
        private readonly Type _componentType;
        private readonly object _gameObject;
        private readonly List<TypeValuePair> _extraArgs;
        private readonly Action<InjectContext, object> _onInstantiated;

        public NewComponentProvider(DiContainer container, Type componentType, object gameObject,
            List<TypeValuePair> extraArgs, Action<InjectContext, object> onInstantiated)
        {
            _container = container;
            _componentType = componentType;
            _gameObject = gameObject;
            _extraArgs = extraArgs ?? new List<TypeValuePair>();
            _onInstantiated = onInstantiated;
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _componentType;
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            var component = UnityBridge.CreateUnityObject(_componentType, _gameObject);
            var allArgs = ArgValues(_extraArgs, args);
            buffer.Add(component);
            injectAction = () =>
            {
                _container.Inject(component, allArgs);
                _onInstantiated?.Invoke(context, component);
            };
        }

        internal static List<object> ArgValues(List<TypeValuePair> extraArgs, List<TypeValuePair> args)
        {
            return extraArgs.Concat(args ?? new List<TypeValuePair>()).Select(pair => pair.Value).ToList();
        }
    }
}

// Stand-in for the DI container's provider that copies a prefab and hands out one of its components (FromComponentInNewPrefab).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class PrefabComponentProvider : IProvider
    {
        private readonly DiContainer _container;
        private readonly Type _componentType;
        private readonly object _prefab;
        private readonly object _parent;
        private readonly List<TypeValuePair> _extraArgs;
        private readonly Action<InjectContext, object> _onInstantiated;

        public PrefabComponentProvider(DiContainer container, Type componentType, object prefab, object parent,
            List<TypeValuePair> extraArgs, Action<InjectContext, object> onInstantiated)
        {
            _container = container;
            _componentType = componentType;
            _prefab = prefab;
            _parent = parent;
            _extraArgs = extraArgs ?? new List<TypeValuePair>();
            _onInstantiated = onInstantiated;
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _componentType;
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            var gameObject = UnityBridge.InstantiatePrefab(_prefab, _parent, out var activate);
            var component = gameObject.GetComponentInChildren(_componentType, true);
            if (component == null)
            {
                throw new ZenjectException($"Prefab '{_prefab}' has no component of type '{TypeNames.Pretty(_componentType)}'");
            }
            var allArgs = NewComponentProvider.ArgValues(_extraArgs, args);
            buffer.Add(component);
            injectAction = () =>
            {
                var gameObjectContext = gameObject.GetComponent<GameObjectContext>();
                if (gameObjectContext != null)
                {
                    // A context on the copy's root builds its own container, which injects the copy.
                    _container.Inject(gameObjectContext);
                }
                else
                {
                    // The component that is handed out receives the extra arguments; the rest of the copy is injected plainly.
                    _container.Inject(component, allArgs);
                    foreach (var behaviour in UnityBridge.GetInjectableBehaviours(gameObject))
                    {
                        if (!ReferenceEquals(behaviour, component))
                        {
                            _container.Inject(behaviour);
                        }
                    }
                }
                if (activate)
                {
                    gameObject.SetActive(true);
                }
                _onInstantiated?.Invoke(context, component);
            };
        }
    }
}

using System;
using System.Collections.Generic;
using Zenject;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Creates and keeps the validators, builders and executors one processor uses.
    /// </summary>
    public class CommandHandlerCache
    {
        private readonly DiContainer _container;
        private readonly string _sideName;
        private readonly Dictionary<Type, ICommandRequestValidator> _validators = new Dictionary<Type, ICommandRequestValidator>();
        private readonly Dictionary<Type, ICommandResponseBuilder> _builders = new Dictionary<Type, ICommandResponseBuilder>();
        private readonly Dictionary<Type, ICommandResponseExecutor> _executors = new Dictionary<Type, ICommandResponseExecutor>();
        private readonly HashSet<Type> _reportedFailures = new HashSet<Type>();

        public CommandHandlerCache(DiContainer container, string sideName)
        {
            _container = container;
            _sideName = sideName;
        }

        /// <summary>
        /// The request's validator, or null when the command has none. When the command has one
        /// that cannot be created on this side, <paramref name="isUnavailable"/> is true.
        /// </summary>
        public ICommandRequestValidator GetValidator(Type requestType, out bool isUnavailable)
        {
            if (!_validators.TryGetValue(requestType, out ICommandRequestValidator validator))
            {
                validator = (ICommandRequestValidator) TryCreate(CommandTypeMap.FindValidatorType(requestType));
                if (validator != null)
                {
                    _validators[requestType] = validator;
                }
            }

            isUnavailable = validator == null && CommandTypeMap.FindValidatorType(requestType) != null;
            return validator;
        }

        /// <summary>
        /// The request's builder, or null when the command has none or it cannot be created on
        /// this side.
        /// </summary>
        public ICommandResponseBuilder GetBuilder(Type requestType)
        {
            if (!_builders.TryGetValue(requestType, out ICommandResponseBuilder builder))
            {
                builder = (ICommandResponseBuilder) TryCreate(CommandTypeMap.FindBuilderType(requestType));
                if (builder != null)
                {
                    _builders[requestType] = builder;
                }
            }

            return builder;
        }

        /// <summary>
        /// The response's executor, or null when the command has none or when it needs services
        /// this side does not have (for example a view-only executor on the server).
        /// </summary>
        public ICommandResponseExecutor GetExecutor(Type responseType)
        {
            if (!_executors.TryGetValue(responseType, out ICommandResponseExecutor executor))
            {
                executor = (ICommandResponseExecutor) TryCreate(CommandTypeMap.FindExecutorType(responseType));
                if (executor != null)
                {
                    _executors[responseType] = executor;
                }
            }

            return executor;
        }

        /// <summary>
        /// Creates a handler through the container; one that lacks services is reported once and tried
        /// again on the next use.
        /// </summary>
        private object TryCreate(Type type)
        {
            if (type == null)
            {
                return null;
            }

            try
            {
                return Create(type);
            }
            catch (Exception e)
            {
                if (!_reportedFailures.Add(type))
                {
                    return null;
                }

                UnityEngine.Debug.LogWarning($"[Commands/{_sideName}] {type.FullName} cannot be created on this side and is skipped for now: {e.Message}");
                return null;
            }
        }

        private object Create(Type type)
        {
            return _container.Instantiate(type);
        }
    }
}

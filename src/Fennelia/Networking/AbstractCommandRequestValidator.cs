using System;

namespace Fennelia.Networking
{
    /// <summary>
    /// Base of every command's RequestValidator, created through the DI container of the side that
    /// validates.
    /// </summary>
    public abstract class AbstractCommandRequestValidator<T> : ICommandRequestValidator where T : ICommandRequest
    {
        public ValidationResult Validate(ICommandRequest request, int clientID, ValidationInfo info)
        {
            if (!(request is T typedRequest))
            {
                throw new ArgumentException($"{GetType().FullName} validates {typeof(T).FullName}, not {request?.GetType().FullName ?? "null"}.");
            }

            return Validate(typedRequest, clientID, info);
        }

        /// <param name="clientID">The sending client, or -1 when the server created the request.</param>
        protected abstract ValidationResult Validate(T request, int clientID, ValidationInfo info);

        protected static ValidationResult Succeed()
        {
            return new ValidationResult(true);
        }

        protected static ValidationResult Fail()
        {
            return new ValidationResult(false);
        }

        protected static ValidationResult Fail(byte errorCode)
        {
            return new ValidationResult(false, errorCode);
        }
    }
}

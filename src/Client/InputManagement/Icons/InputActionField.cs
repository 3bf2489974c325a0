using System;

namespace SongsOfConquest.Client.InputManagement.Icons
{
    /// <summary>A serialized choice of an input action (its identifier).</summary>
    [Serializable]
    public struct InputActionField
    {
        public string Identifier;

        public static implicit operator ActionReference(InputActionField field) => new ActionReference(field.Identifier);
    }
}

using System;

namespace Fennelia.Utilities
{
    /// <summary>Turns objects into JSON text and back.</summary>
    public interface IJsonSerializer
    {
        string ToJson(object value);
        T FromJson<T>(string json);
        object FromJson(string json, Type type);

        /// <summary>Fills the existing object's members from the JSON instead of creating a new one.</summary>
        void FromJsonOverwrite(string json, object target);
    }
}

namespace SongsOfConquest
{
    /// <summary>
    /// Serializes a value together with its concrete type, so it can be read back through a
    /// base type or interface.
    /// </summary>
    public interface IObjectSerializer
    {
        string Serialize(object value);

        /// <summary>Pairs JSON that was already written for the given type with that type.</summary>
        string Serialize(System.Type type, string json);

        T Deserialize<T>(string serialized);
    }
}

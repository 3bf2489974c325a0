namespace SongsOfConquest
{
    /// <summary>
    /// Serializes a value together with its concrete type, so it can be read back through a
    /// base type or interface.
    /// </summary>
    public interface IObjectSerializer
    {
        string Serialize(object value);

        T Deserialize<T>(string serialized);
    }
}

using System;

namespace SongsOfConquest.Tools
{
    /// <summary>
    /// A saved pairing of an asset's key with the id it was given, so the asset keeps its id (and
    /// its generated enum value) when the list holding it is reordered.
    /// </summary>
    [Serializable]
    public class GUID2Id
    {
        public string Guid;
        public int Id;

        public GUID2Id(string guid, int id)
        {
            Guid = guid;
            Id = id;
        }
    }
}

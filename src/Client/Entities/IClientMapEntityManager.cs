using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Client.Entities
{
    /// <summary>
    /// The client's map entity manager: builds the client side of each entity from its state.
    /// </summary>
    public interface IClientMapEntityManager : ICommonMapEntityManager
    {
    }
}

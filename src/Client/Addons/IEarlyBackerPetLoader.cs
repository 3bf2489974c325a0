/*
 * Asynchronously instantiates a pet for a team's commander beneath the given parent transform.
 */
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Addons
{
    public interface IEarlyBackerPetLoader
    {
        Fennelia.Utilities.Async InstantiateForCommander(ITeamState team, ICommanderState commander, Transform parent);
    }
}

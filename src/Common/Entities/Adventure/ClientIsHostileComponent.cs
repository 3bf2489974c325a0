/*
 * Client side of a hostile entity, where Spawn does nothing. The shown server counterpart destroys
 * the entity and requests the hostile.
 */
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ClientIsHostileComponent : CommonIsHostileComponent
	{
		public override void Spawn()
		{
		}
	}
}

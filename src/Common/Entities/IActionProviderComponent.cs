/*
 * Declares a component that gives scriptable action providers for a team, a selection sound key,
 * and flags enabling its own actions and child actions.
 */
using SongsOfConquest.Common.GameActions;

namespace SongsOfConquest.Common.Entities
{
	public interface IActionProviderComponent : IMapEntityComponent
	{
		public IScriptableObjectActionProvider[] GetActionProviders(int teamId);

		string SelectionSoundKey { get; }

		bool EnableActions { get; }

		bool EnableChildActions { get; }
	}
}

/*
 * Shows or hides its GameObject according to a boolean config value at _address, which defaults to
 * hidden. It re-applies the value whenever the config raises OnChanged. Injection and Awake can
 * happen in either order, so HandleChanges runs as soon as both have happened.
 */
using Fennelia.GameConfig;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
	public class ShowIfGameConfig : MonoBehaviour
	{
		IGameConfig _gameConfig;

		[SerializeField]
		string _address;

		bool _hasRunAwake;
		[Inject]
		void Setup(IGameConfig gameConfig)
		{
			// Activating the object first runs Awake if it has not run yet. The config then sets
			// the real state.
			gameObject.SetActive(true);
			_gameConfig = gameConfig;
			_gameConfig.OnChanged += HandleChanges;

			if (_hasRunAwake)
			{
				HandleChanges();
			}
		}

		void Awake()
		{
			if (_gameConfig != null)
			{
				HandleChanges();
			}
			_hasRunAwake = true;
		}

		void HandleChanges()
		{
			// Unity reports a destroyed component as equal to null, so a late event only
			// unsubscribes.
			if (this == null)
			{
				_gameConfig.OnChanged -= HandleChanges;
				return;
			}

			// A hidden object stays subscribed, so a later config change can show it again.
			gameObject.SetActive(_gameConfig.GetValue(_address, false));
		}

		void OnDestroy()
		{
			if (_gameConfig == null)
			{
				return;
			}
			_gameConfig.OnChanged -= HandleChanges;
		}
		
	}
}

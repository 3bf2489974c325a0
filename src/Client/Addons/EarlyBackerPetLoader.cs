/*
 * Spawns a faction-specific pet model under the transform of a human player's first-born
 * commander. The installer asset binds one shared loader and gives it the prefab settings
 * serialized on the asset. The loader skips neutral teams, AI teams and any commander whose
 * BirthNumber is not 1. It picks the prefab by the commander's faction. The Async it returns is
 * already complete in every case, because the spawn happens synchronously.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Addons
{
    [CreateAssetMenu(fileName = "Testo", menuName = "Derphole/Mods")]
    public class EarlyBackerPetLoader:ScriptableObjectInstaller<EarlyBackerPetLoader>
    {
        [SerializeField] private EarlyBackerPetLoaderImplementation.Settings  _settings;
        public override void InstallBindings()
        {
            // Binds all interfaces of the implementation to one shared instance, so every
            // IEarlyBackerPetLoader consumer gets the same loader.
            Container.BindInterfacesTo<EarlyBackerPetLoaderImplementation>().AsSingle();
            // These settings are given only to the loader, so no other class can resolve this
            // Settings instance through the container.
            Container.BindInstance(_settings).AsSingle().WhenInjectedInto<EarlyBackerPetLoaderImplementation>();
        }
    }

    public class EarlyBackerPetLoaderImplementation:IEarlyBackerPetLoader
    {
        public EarlyBackerPetLoaderImplementation(Settings settings)
        {
            _settings = settings;
        }
        
        private readonly Settings _settings;
        public Async InstantiateForCommander(ITeamState team, ICommanderState commander, Transform parent)
        {
            if(team.GetIsNeutral())
            {
                return Async.MakePrecompleted();
            }

            if (team.IsAiPlayer())
            {
                return Async.MakePrecompleted();
            }

            // Only a commander with BirthNumber 1 gets a pet; any other value returns without
            // spawning.
            if (commander.BirthNumber != 1)
            {
                return Async.MakePrecompleted();
            }
            
            // The faction index is cast straight to the enum, so an index with no matching case
            // reaches the default branch and logs an error.
            var petPrefab = GetPrefab((FactionTypes)commander.DefinitionFactionIndex);
            if(petPrefab == null)
            {
                return Async.MakePrecompleted();
            }
            
            // The pet spawns at the parent's position with identity world rotation and is parented
            // to it, so it moves with the commander.
            var instance = 
                Object.Instantiate(petPrefab, parent.position, Quaternion.identity, parent);

            return Async.MakePrecompleted();
        }

        private GameObject GetPrefab(FactionTypes faction)
        {
            switch (faction)
            {
                case FactionTypes.Arleon:
                    return _settings.arleon;
                case FactionTypes.Loth:
                    return _settings.loth;
                case FactionTypes.Barya:
                    return _settings.barya;
                case FactionTypes.Rana:
                    return _settings.rana;
                // A neutral faction has no pet and returns null without logging, which the caller
                // treats as a silent skip.
                case FactionTypes.Nuetral:
                    return null;
                default:
                    Debug.LogError($"Missing implementation of early backer pet for {faction}");
                    return null;
            }
        }

        /// <summary>
        /// Unity serializes this on the installer asset; a field left unassigned yields null, and
        /// the loader then spawns nothing.
        /// </summary>
        [System.Serializable]
        public class Settings
        {
            public GameObject arleon;
            public GameObject loth;
            public GameObject barya;
            public GameObject rana;
        }

    }
}

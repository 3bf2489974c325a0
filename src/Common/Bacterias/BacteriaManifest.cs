/*
 * ScriptableObject asset, created from the editor asset menu, that lists all bacteria installers.
 * The install calls forward the DI container to each installer in list order. The Get and Create
 * methods turn the list into dictionaries keyed by each installer's Id cast to BacteriaTypes, and
 * BacteriaLookup stores these at construction. The table builders log an error and skip null
 * entries in the list, so a removed asset leaves its type out of the tables instead of stopping
 * the build.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenject;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Utilities;

namespace SongsOfConquest.Common.Bacterias
{
    [CreateAssetMenu(fileName = "BacteriaManifest", menuName = "Commanders/Bacterias/Bacteria manifest")]
    public class BacteriaManifest : AbstractManifest<AbstractBacteriaInstaller>, IBacteriaManifest
    {
        /// <summary>
        /// Returns the underlying collection itself, null entries included, not a copy.
        /// </summary>
        public IEnumerable<AbstractBacteriaInstaller> AllInstallers
        {
            get { return _objects; }
        }
        
        
        /// <summary>
        /// Passes each installer its own Id as the type. The base implementation does nothing, so
        /// only overriding installers add bindings.
        /// </summary>
        public void InstallAdventure(DiContainer container)
        {
            foreach (var bacteriaDef in _objects)
            {
                bacteriaDef.InstallAdventure(container, (BacteriaTypes)bacteriaDef.Id);
            }
        }

        /// <summary>
        /// Battle counterpart of InstallAdventure, with the same order and the same type
        /// derivation.
        /// </summary>
        public void InstallBattle(DiContainer container)
        {
            foreach (AbstractBacteriaInstaller bacteriaDef in _objects)
            {
                bacteriaDef.InstallBattle(container, (BacteriaTypes)bacteriaDef.Id);
            }
        }

        /// <summary>
        /// Builds a fresh dictionary on each call. Dictionary.Add throws ArgumentException if two
        /// installers share an Id, so Ids must be unique across the list.
        /// </summary>
        public Dictionary<BacteriaTypes, ISpecialEffectEntry> GetAllEffectEntries()
        {
            Dictionary<BacteriaTypes, ISpecialEffectEntry> dictionary = new Dictionary<BacteriaTypes, ISpecialEffectEntry>();
            foreach (AbstractBacteriaInstaller installer in _objects)
            {
                if (installer == null)
                {
                    Debug.LogError("A null bacteria was found! Remember to press Rebuild Enum in the BacteriaManifest.asset if you've removed bacterias!");
                }
                else
                {
                    BacteriaTypes type = (BacteriaTypes)installer.Id;
                    // The stored value is null when the installer's effect field is unset.
                    dictionary.Add(type, installer.GetSpecialEffectEntry());
                }
            }
            return dictionary;
        }
        /// <summary>
        /// Same walk as GetAllEffectEntries, collecting each installer's notification type instead.
        /// </summary>
        public Dictionary<BacteriaTypes, BacteriaNotificationType> GetAllNotifications()
        {
            Dictionary<BacteriaTypes, BacteriaNotificationType> dictionary = new Dictionary<BacteriaTypes, BacteriaNotificationType>();
            foreach (AbstractBacteriaInstaller installer in _objects)
            {
                if (installer == null)
                {
                    Debug.LogError("A null bacteria was found! Remember to press Rebuild Enum in the BacteriaManifest.asset if you've removed bacterias!");
                }
                else
                {
                    BacteriaTypes type = (BacteriaTypes)installer.Id;
                    dictionary.Add(type, installer.GetBacteriaNotification());
                }
            }
            return dictionary;
        }
        /// <summary>
        /// Same walk, collecting each installer's ShowBuffOnSelf flag.
        /// </summary>
        public Dictionary<BacteriaTypes, bool> GetAllShowBuffOnSelfSettings()
        {
            Dictionary<BacteriaTypes, bool> dictionary = new Dictionary<BacteriaTypes, bool>();
            foreach (AbstractBacteriaInstaller installer in _objects)
            {
                if (installer == null)
                {
                    Debug.LogError("A null bacteria was found! Remember to press Rebuild Enum in the BacteriaManifest.asset if you've removed bacterias!");
                }
                else
                {
                    BacteriaTypes type = (BacteriaTypes)installer.Id;
                    dictionary.Add(type, installer.ShowBuffOnSelf);
                }
            }
            return dictionary;
        }
        /// <summary>
        /// Same walk, collecting the modifier effect entry, which may also be null.
        /// </summary>
        public Dictionary<BacteriaTypes, ISpecialEffectEntry> GetAllModifierEffectEntries()
        {
            Dictionary<BacteriaTypes, ISpecialEffectEntry> dictionary = new Dictionary<BacteriaTypes, ISpecialEffectEntry>();
            foreach (AbstractBacteriaInstaller installer in _objects)
            {
                if (installer == null)
                {
                    Debug.LogError("A null bacteria was found! Remember to press Rebuild Enum in the BacteriaManifest.asset if you've removed bacterias!");
                }
                else
                {
                    BacteriaTypes type = (BacteriaTypes)installer.Id;
                    dictionary.Add(type, installer.GetBacteriaModifierEffectEntry());
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Unlike the other builders, this creates new provider objects on every call, one per
        /// non-null installer, each given the container and its type. BacteriaLookup calls it once,
        /// in its constructor.
        /// </summary>
        public Dictionary<BacteriaTypes, IBacteriaTooltipProvider> CreateAllTooltipProviders(DiContainer container)
        {
            Dictionary<BacteriaTypes, IBacteriaTooltipProvider> dictionary = new Dictionary<BacteriaTypes, IBacteriaTooltipProvider>();
            foreach (AbstractBacteriaInstaller installer in _objects)
            {
                if (installer == null)
                {
                    Debug.LogError("A null bacteria was found! Remember to press Rebuild Enum in the BacteriaManifest.asset if you've removed bacterias!");
                }
                else
                {
                    BacteriaTypes type = (BacteriaTypes)installer.Id;
                    dictionary.Add(type, installer.CreateTooltipProvider(container, type));
                }
            }
            return dictionary;
        }


    }
}

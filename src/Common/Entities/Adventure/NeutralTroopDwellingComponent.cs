/*
 * Configures a neutral troop dwelling by copying its own settings into the same entity's
 * TroopDwellingComponentOverridableData. The blueprint seeds per-entity data from its serialized
 * troop list. On Initialize, both the client and server components run CommonInitialize, which
 * copies the four multipliers, marks the dwelling neutral and replaces its troop settings. The
 * HasBeenInitialized flag limits this to one run per data instance.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class NeutralTroopDwellingComponent : AbstractMapEntityComponentBlueprint
    {
        /// <summary>
        /// ToList gives each created data object its own list, so edits made per entity do not
        /// reach this serialized array.
        /// </summary>
        [SerializeField] private TroopReference[] _troops;

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new NeutralTroopDwellingComponentOverridableData()
            {
                Troops = _troops.ToList(),
                HasBeenInitialized = false
            };
        }

        public override Type ServerComponentType => typeof(ServerNeutralTroopDwellingComponent);
        public override Type ClientComponentType => typeof(ClientNeutralTroopDwellingComponent);
    }

    [Serializable]
    public class NeutralTroopDwellingComponentOverridableData : IMapEntityComponentOverridableData
    {
        /// <summary>
        /// Marks that the settings have already been pushed into the dwelling data. This stops a
        /// second Initialize from overwriting dwelling state that has changed since.
        /// </summary>
        public bool HasBeenInitialized = false;

        [LevelEditor("LevelEditor/NeutralTroopDwellingComponentOverridableData/Troops", profileTypes: ContentProfileType.Adventure)]
        [TroopReference(ShowRandom = false, ShowSize = false)]
        [FactionReference(ShowRandom = false, ShowNone = false)]
        public List<TroopReference> Troops = new();

        /// <summary>
        /// These four multipliers are copied as they are into the troop dwelling data by
        /// CommonInitialize.
        /// </summary>
        [LevelEditor("LevelEditor/DwellingBasedOnFactionComponentOverridableData/SizeStartingMultiplier", profileTypes: ContentProfileType.Adventure)]
        public MapEntityMultiplier SizeStartingMultiplier = new(0.0f, 1.0f, 0.15f);
        [LevelEditor("LevelEditor/DwellingBasedOnFactionComponentOverridableData/SizeIncreaseMultiplier", profileTypes: ContentProfileType.Adventure)]
        public MapEntityMultiplier SizeIncreaseMultiplier = new(0.0f, 1.0f, 0.1f);
        [LevelEditor("LevelEditor/DwellingBasedOnFactionComponentOverridableData/SizeMaxMultiplier", profileTypes: ContentProfileType.Adventure)]
        public MapEntityMultiplier SizeMaxMultiplier = new(0.01f, 3, 1);
        [LevelEditor("LevelEditor/DwellingBasedOnFactionComponentOverridableData/CostMultiplier", profileTypes: ContentProfileType.Adventure)]
        public MapEntityMultiplier CostMultiplier = new(0.01f, 3, 1.5f);
    }

    public abstract class CommonNeutralTroopDwellingComponent
    : AbstractAdventureMapEntityComponent<NeutralTroopDwellingComponentOverridableData, EmptyMapEntityComponentStaticData, INeutralTroopDwellingComponent>,
    INeutralTroopDwellingComponent
    {
        protected void CommonInitialize()
        {
            if (OverridableData.HasBeenInitialized)
            {
                return;
            }
            // The flag is set before copying, so even a copy that throws part-way is not retried.
            OverridableData.HasBeenInitialized = true;

            // The entity must also carry TroopDwellingComponentOverridableData, which this method
            // writes into directly.
            var troopDwellingOverridableData = Entity.GetComponentOverridableData<TroopDwellingComponentOverridableData>();
            troopDwellingOverridableData.CostMultiplier = OverridableData.CostMultiplier;
            troopDwellingOverridableData.SizeStartingMultiplier = OverridableData.SizeStartingMultiplier;
            troopDwellingOverridableData.SizeIncreaseMultiplier = OverridableData.SizeIncreaseMultiplier;
            troopDwellingOverridableData.SizeMaxMultiplier = OverridableData.SizeMaxMultiplier;
            troopDwellingOverridableData.IsNeutral = true;

            // Replaces the dwelling's whole troop list. Every troop sits at level 0 without
            // research, and CurrentAmount, MaxAmount and IsProducing start at their defaults.
            troopDwellingOverridableData.Troops = OverridableData.Troops.Select(troopRef => new TroopDwellingComponent.TroopDwellingTroopSetting()
            {
                Level = 0,
                RequiresResearch = false,
                Reference = troopRef
            }).ToArray();
        }
    }

    [Serializable]
    public class ClientNeutralTroopDwellingComponent : CommonNeutralTroopDwellingComponent, IClientMapEntityComponent
    {
        public override void Initialize()
        {
            CommonInitialize();
        }
    }

    [Serializable]
    public class ServerNeutralTroopDwellingComponent : CommonNeutralTroopDwellingComponent, IServerMapEntityComponent
    {
        public override void Initialize()
        {
            CommonInitialize();
        }

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {

        }

        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {

        }
    }
}

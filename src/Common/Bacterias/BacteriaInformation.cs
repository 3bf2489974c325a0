/*
 * Data bundle that a tooltip provider returns from GetInformation: a modifier list, income, custom
 * effect data, aura settings, and whether using it adds another bacteria, which AddedBacteriaOnUse
 * describes.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Bacterias.Utilities;

namespace SongsOfConquest.Common.Bacterias
{
    public class BacteriaInformation
    {
        public List<BacteriaModifierData> ModifierData = new List<BacteriaModifierData>();
        public IncomeDefinition Income = null;
        public GenericBacteriaCustomEffectData CustomEffectData = default;
        public BacteriaAuraSettings AuraSettings = null;
        public bool AddsBacteriaOnUse = false;
        public SerializableBacteriaDef AddedBacteriaOnUse;
    }
}

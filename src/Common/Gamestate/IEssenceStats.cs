/*
 * Five essence kinds and the modifiable stats that hold each one. Each can be read as a property,
 * by EssenceType through GetValue, or all at once as a list of type and amount pairs.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Gamestate {

    /// <summary>
    /// Values start at 1, so a zero-initialised EssenceType matches none of them.
    /// </summary>
    public enum EssenceType {
        Order = 1,
        Creation = 2,
        Chaos = 3,
        Arcana = 4,
        Destruction = 5
    }
    
    public interface IEssenceStats : IPurgeModifiableStats
    {
        IModifiableStats<int> Order
        {
            get;
        } 

        IModifiableStats<int> Creation
        {
            get;
        } 

        IModifiableStats<int> Chaos
        {
            get;
        } 
        
        IModifiableStats<int> Arcana
        {
            get;
        } 

        IModifiableStats<int> Destruction
        {
            get;
        } 
        
        void CopyFrom(IEssenceStats other);

        int GetValue(EssenceType type);

        List<(EssenceType essenceType, int amount)> GetAllEssences();
        
        /// <summary>
        /// Determines whether this instance of IEssenceStats is intended for troops or not
        /// </summary>
        public bool IsForTroop { get; }
    }
}

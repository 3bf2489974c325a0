/*
 * Common base for state objects that own bacterias. In this code the commander, team, troop and
 * adventure states all extend it.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Common.Gamestate
{
    public interface IBacteriaOwner
    {
        int Id 
        {
            get;
        }

        /// <summary>
        /// All three lists have setters, so an implementation's list can be replaced outright as
        /// well as edited in place.
        /// </summary>
        IList<BacteriaReference> Bacterias 
        {
            get;
            set;
        }

        IList<BacteriaModifier> BacteriaModifiers 
        {
            get;
            set;
        }

        IList<BacteriaOwnerStatus> Statuses 
        {
            get;
            set;
        }

        public bool IsEnabled { get; }
        
        public Action<bool> OnEnableStateChanged { get; set; }

        public void PurgeBacteriaModifiers();
        int Level { get; }
    }
}

/*
 * One stat change carried by a bacteria: ids, owner reference, propagation, target stat,
 * application type and amount. It has Apply and Remove against an IBacteriaOwner, plus the filters
 * that limit propagation.
 */
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Bacterias
{
    public interface IBacteriaModifier
    {
        int UniqueId { get; }
        int BacteriaReferenceId { get; }
        int BacteriaReferenceOwnerId { get; }
        /// <summary>
        /// The owner is named by an id plus a System.Type, the same pair that
        /// ICommonBattleBacteriaFacade.GetOwner takes.
        /// </summary>
        Type BacteriaReferenceOwnerType { get; }

        BacteriaPropagation Propagation { get; }

        BacteriaModifierType Type { get; }

        BacteriaModifierApplicationType ApplicationType { get; }
        int AmountToAdd { get; }

        bool Apply(IBacteriaOwner owner);
        bool Remove(IBacteriaOwner owner);

        BacteriaPropagationFilterEvaluation FilterEvaluation { get; }
        IReadOnlyList<BacteriaPropagationFilter> Filters { get; }
        bool HasFilters { get; }
    }

}

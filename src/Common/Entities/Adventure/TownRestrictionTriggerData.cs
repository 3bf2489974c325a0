/*
 * Applies a town restriction to every town or settlement that matches Reference. Trigger queues
 * one TownRestrictionCommand request per matching map entity, and each request carries Target,
 * Restriction and Operator exactly as set in the level editor.
 */
using SongsOfConquest.Common.Gamestate;
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class TownRestrictionTriggerData
    {
        [LevelEditorAttribute("LevelEditor/TownReference")]
        public TownOrSettlementReference Reference;

        [LevelEditorAttribute("DataTypes/TownRestrictionTarget")]
        public TownRestrictionTarget Target;

        [LevelEditorAttribute("DataTypes/TownRestrictions")]
        public TownRestrictions Restriction;

        [LevelEditorAttribute("DataTypes/TownRestrictionOperator")]
        public TownRestrictionOperator Operator;

        public void Trigger(ICommonAdventureFacade adventureFacade, TriggeredCommandsContainer commandsContainer)
        {
            // If nothing matches, nothing is queued. A reference that matches several entities
            // queues one request for each of them.
            foreach (var entity in adventureFacade.MapEntities.GetTownsAndSettlementsByReference(Reference))
            {
                commandsContainer.QueueRequest(new TownRestrictionCommand.Request
                {
                    MapEntityId = entity.Id,
                    Target = Target,
                    Restriction = Restriction,
                    Operator = Operator
                });
            }
        }
    }
}

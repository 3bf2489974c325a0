namespace SongsOfConquest.Common.Entities
{
    using System.Collections.Generic;
    using System.Linq;
    using Fennelia.UtilityAI;

    // --------------------------------------------------------------------------------
    /// <summary>
    /// Component that provides an interactable functionality for child components of Adventure entities. 
    /// </summary>
    public class AIInteractableComponent : CommonInteractableComponent, IAIMapEntityComponent
    {
        /// <inheritdoc/>
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            // No interaction actions are offered to the AI for this component, so it never
            // contributes options to AI planning.
            return Enumerable.Empty<IAiAction>();
        }
    }
}

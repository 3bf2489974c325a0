namespace SongsOfConquest.Common.Entities
{
    using SongsOfConquest.Common.Battle;
    using UnityEngine;
    using Zenject;

    /// <summary>
    /// Provides a convenient base for all battle MapEntity components.
    /// </summary>
    /// <typeparam name="T">Overridable data type parameter.</typeparam>
    /// <typeparam name="T2">Static data type parameter.</typeparam>
    /// <typeparam name="T3">Component type the derived class implements.</typeparam>
    public abstract class AbstractBattleMapEntityComponent<T, T2, T3> : AbstractMapEntityComponent<T, T2, T3> where T : class, IMapEntityComponentOverridableData
                                                                      where T2 : class, IMapEntityComponentStaticData
                                                                      where T3 : IMapEntityComponent
    {
        /// <summary>
        /// The Battle facade for this instance.
        /// </summary>
        [Inject]
        private readonly ICommonBattleFacade _battleFacade;

        protected ICommonBattleFacade BattleFacade => this._battleFacade;

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractBattleMapEntityComponent{T,T2,T3}"/> class.
        /// </summary>
        protected AbstractBattleMapEntityComponent() { }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Send a message to the server with the interaction result and the interaction point.
        /// </summary>
        /// <param name="troopId">An object id that is interacting with this component (example: HeroId).</param>
        /// <param name="interactionPoint">The point that is being interacted with.</param>
        protected void SendInteractionResult(int troopId, Vector2Int interactionPoint)
        {
            // Interactions without a payload send an empty result rather than null.
            this.SendInteractionResult(troopId, interactionPoint, new EmptyMapEntityResult());
        }

        // --------------------------------------------------------------------------------
        /// <summary>
        /// Send a message to the server with the interaction result and the interaction point.
        /// </summary>
        /// <param name="troopId">An object id that is interacting with this component.</param>
        /// <param name="interactionPoint">The point that is being interacted with.</param>
        /// <param name="result">The interaction results for <see cref="InteractableComponent"/></param>
        protected void SendInteractionResult(int troopId, Vector2Int interactionPoint, IMapEntityResult result)
        {
            // CommonComponentType identifies the component on the server side, where the validator
            // checks that the target entity has it.
            this._battleFacade.Commands.SendInteractionResult(troopId, interactionPoint, this.CommonComponentType, result);
        }
    }
}

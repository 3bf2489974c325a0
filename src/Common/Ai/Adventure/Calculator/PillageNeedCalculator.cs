/*
 * Rates pillaging a map entity with one commander. Calculate scores VeryOften when the entity
 * reports that the commander can interact with it and AlmostNever otherwise. It sets no
 * multiplier.
 */
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class PillageNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState, IMapEntity>
    {
        private ICommanderState _commander;
        private IMapEntity _mapEntity;
        
        public override int InitialPoolCount => 1;
        
        public void Reinitialize(ICommanderState commander, IMapEntity mapEntity)
        {
            _commander = commander;
            _mapEntity = mapEntity;
        }

        public override void Calculate()
        {
            NeedScore = _mapEntity.CanInteract(_commander.Id)
                ? AiUtilityScore.VeryOften
                : AiUtilityScore.AlmostNever;
        }
    }
}

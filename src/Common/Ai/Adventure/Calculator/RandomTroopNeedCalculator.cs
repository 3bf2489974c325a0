/*
 * Scores a random troop reward by how many free slots remain out of a fixed nine, shaped by a
 * cubic ease-out curve and clamped. HasRoom separately compares the commander's troop count with
 * their actual slot count. Both query the facade on every call, so they reflect the army at that
 * moment.
 */
using System.Linq;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class RandomTroopNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState>
    {
        //----------------------
        // Injected
        //----------------------
        private ICommonAdventureFacade _adventureFacade;
        
        //---------------------------
        // Fields
        //---------------------------
        private ICommanderState _commander;

        public override int InitialPoolCount => 1;
        
        public RandomTroopNeedCalculator(ICommonAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }

        public void Reinitialize(ICommanderState commander)
        {
            _commander = commander;
        }

        public override void Calculate()
        {
            // Free slots are divided by 5. With 4 troops, 5 slots are free, giving 1.0 before the
            // curve; more than 5 free slots exceed 1 until Clamped limits the result.
            NeedScore = AiUtilityScore.Clamped(Fennelia.Utilities.Curves.CubicEaseOut.Evaluate(FreeSlots / 5f));
        }

        /// <summary>
        /// Returns true only while the troop count is strictly below the commander's slot count.
        /// </summary>
        public bool HasRoom()
        {
            int numTroops = _adventureFacade.Troops.GetForCommander(_commander.Id).Count();
            int numSlots = _commander.GetNumTroopSlots();
            return numTroops < numSlots;
        }

        private float FreeSlots
        {
            get
            {
                int numTroops = _adventureFacade.Troops.GetForCommander(_commander.Id).Count();
                // Free slots here count against a fixed 9, not against the commander's own slot
                // count used by HasRoom.
                return 9 - numTroops;
            }
        }
    }
}

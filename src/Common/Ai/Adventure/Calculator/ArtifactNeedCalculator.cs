/*
 * Gives an artifact a fixed need score chosen only by its tier, using the predefined artifact
 * scores. The commander and the artifact type are accepted but never read. _tier starts at High
 * and Reset returns it there, so a call to the overload that takes only an artifact type leaves
 * Calculate scoring whichever tier was set last.
 */
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;
using System;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class ArtifactNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState, ArtifactTypes, ArtifactTier>
    {
        //---------------------------
        // Properties
        //---------------------------
        public override int InitialPoolCount => 1;

        //---------------------------
        // Fields
        //---------------------------
        private ArtifactTier _tier = ArtifactTier.High;

        //---------------------------
        // Interface: IReinitializable
        //---------------------------
        public void Reinitialize(ICommanderState commander, ArtifactTypes artifact, ArtifactTier tier)
        {
            this._tier = tier; 
        }

        /// <summary>
        /// The tier is left untouched here. Calculate therefore uses the tier from an earlier
        /// Reinitialize call, or High after Reset.
        /// </summary>
        public void Reinitialize(ICommanderState commander, ArtifactTypes artifact)
        { }
        
        public void Reinitialize(ICommanderState commander, ArtifactTier tier)
        {
            this._tier = tier;
        }

        public override void Reset()
        {
            _tier = ArtifactTier.High;
        }

        public override void Calculate()
        {
            switch (_tier)
            {
                case ArtifactTier.Low:
                    NeedScore = AdventureAiDefines.Scores.PredefinedScores.ArtifactValueLow;
                    break;
                case ArtifactTier.Medium:
                // Random tier is scored the same as Medium.
                case ArtifactTier.Random:
                    NeedScore = (AdventureAiDefines.Scores.PredefinedScores.ArtifactValueMedium);
                    break;
                case ArtifactTier.High:
                    NeedScore = (AdventureAiDefines.Scores.PredefinedScores.ArtifactValueHigh);
                    break;
                default:
                    // Any tier value outside the four listed ones throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}

/*
 * Serializable pairing of one game phase with a list of candidate game-plan specifications for the
 * AI to choose from for that phase.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class AiSchemeEntry
    {
        [Tooltip("Which phase of the game this plan is valid for")]
        public AiGamePhase Phase;

        [Tooltip("Specifies behavior that will be fed to the AI for consideration. One of these will be selected for a given phase")]
        public List<AiGamePlanSpecification> PlanSuggestions;
    }
}

/*
 * Editor-serialized preference that becomes a runtime Preference. The building and behaviour
 * arrays are passed by reference, not copied. Build plans are unwrapped from their assets only for
 * the BuildPlans type; for every other type the list is left empty.
 */
using System;
using System.Linq;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class PreferenceSpecification
    {
        public Preference.PreferType Type;
        public Preference.Building[] Buildings;
        public Preference.Behavior[] Behaviors;
        public AiBuildPlanSpecification[] BuildPlans;

        public Preference CreatePreference()
        {
            return new Preference()
            {
                Type = Type,
                Buildings = Buildings,
                Behaviors = Behaviors,
                BuildPlans = Type == Preference.PreferType.BuildPlans ?
                    BuildPlans.Select(bp => bp.Plan).ToArray() :
                    Array.Empty<AiBuildPlan>()
            };
        }
    }
}

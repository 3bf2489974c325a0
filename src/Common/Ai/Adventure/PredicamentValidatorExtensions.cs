/*
 * Narrows AI selector entries to the preferences whose prioritize-if predicaments all validate for
 * the team, optionally also requiring a build plan that is suitable as a first build for the given
 * conversion type. When no entry qualifies, every entry's preference is returned so the caller
 * never loses its candidates.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure
{
  public static class PredicamentValidatorExtensions
  {
    public static IEnumerable<Preference> FilterByPriority(this IPredicamentValidator validator, IEnumerable<AiSelectorState.Entry> entries, ITeamState team, ConvertTownBuildingType convertType = ConvertTownBuildingType.Town, bool checkIsSuitableForStart = false)
    {
      var matchingEntries = entries.Where(e =>
      {
        var isSuitable = true;
        if (checkIsSuitableForStart)
        {
          // The two enum types are compared by their underlying integer values.
          isSuitable = e.Preference.BuildPlans.Any(bp => (int)bp.ApplicableFor == (int)convertType && bp.IsSuitableAsFirst);
        }

        // Entries with no prioritize-if predicaments never count as matches.
        return e.PrioritizeIf.Any() && e.PrioritizeIf.All(p => validator.Validate(p, team) && isSuitable);
      });

      // Both branches are lazy, so the validator runs again each time the result is enumerated.
      return !matchingEntries.Any() ? entries.Select(e => e.Preference) : matchingEntries.Select(e => e.Preference);
    }
  }
}

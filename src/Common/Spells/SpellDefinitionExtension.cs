/*
 * Finds a spell definition's tier by its Tier number, not by its position in the list.
 */
namespace SongsOfConquest.Common.Spells
{
	public static class SpellDefinitionExtension
	{
		public static SpellTier GetTier(this ISpellDefinition definition, int tier)
		{
			for (int i = 0; i < definition.Tiers.Count; i++)
			{
				SpellTier t = definition.Tiers[i];
				if (t.Tier == tier)
				{
					return t;
				}
			}

			// Null when no tier has that number; if several share it, the first one in the list
			// wins.
			return null;
		}
	}
}

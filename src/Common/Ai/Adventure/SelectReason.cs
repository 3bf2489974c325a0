namespace SongsOfConquest.Common.Ai.Adventure
{
	public enum SelectReason : int
	{
		None		= 0,
		/// <summary>
		/// Explore is the first real reason; None is zero and means no reason selected.
		/// </summary>
		Explore		= 1, // No army in sight (or very weak army in sight), not the reason for hunting rivals, search for resources.
		Offense		= 2, // Go at full speed to rival towns. Max 3 a exploration expansion outside own territory
		Recruit		= 3, // Max 2 a expansion added by design, inside own territory should favour recruitments/buildings, medium expansion if no resources
		Defend		= 4, // High value zone under siege, no expansion added by design
		Retreat		= 5, // Lost state. No movements or expansion added by design. Hunkers inside own territory
		Mule		= 6, // Outside own territory exploiting resources
		HunkerDown	= 7, // Deep in our territory keep a lower profile and don't expand much
	}
}

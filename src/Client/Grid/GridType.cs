namespace SongsOfConquest.Client.Grid
{
	/// <summary>
	/// Values are set out of order: LocalTurn is 4, Inspect restarts at 5, so Hover to
	/// ZoneOfControl run 6 to 11.
	/// </summary>
	public enum GridType 
	{
		MovementRange,
		AttackRange,
		Path,
		PathNonTraversable,
		LocalTurn,
		/// <summary>
		/// Set to 12 so it does not collide with ZoneOfControl at 11.
		/// </summary>
		OpponentTurn = 12,
		Inspect = 5,
		Hover,
		SpellArea,
		SpellTarget,
		SpellInvalid,
		InfoMode,
		ZoneOfControl,
		/// <summary>
		/// Set to 13, so SpellRange is 14 and InactiveRange is 22; adding a member here shifts all
		/// later values.
		/// </summary>
		HighlightedMovementRange = 13,
		SpellRange,
		SelectedSpellTarget,
		RandomNeighbour,
		BattleQueueHover,
		DeadlyRange,
		MeleeAttackRange,
		AbilityTarget,
		AbilityInvalidTarget,
		InactiveRange,
		/// <summary>
		/// No overlay: a point of this type draws nothing.
		/// </summary>
		None,
		/// <summary>
		/// The plain square grid over the terrain.
		/// </summary>
		Rectangle,
		AreaOfEffectAndCenter = HighlightedMovementRange,
		AreaOfEffectInactive = InactiveRange,
	}
}

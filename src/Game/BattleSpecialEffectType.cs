namespace SongsOfConquest
{
    /// <summary>
    /// Identifies a special effect played on the battle map.
    /// </summary>
    public enum BattleSpecialEffectType
    {
        None = 0,
        Normal = 1,
        Fire = 2,
        Game_BuildingSpawned = 3,
        Game_DestroyBuilding2 = 4,
        MouseTripFootstep = 5,
        PhaseEnter = 6,
        PhaseExit = 7,
        RiftArcher = 8,
        SquigDartAttack = 9,
        StampSpawnEffect = 10,
        Teleport = 11,
        VoidRealmReturn = 12,
    }
}

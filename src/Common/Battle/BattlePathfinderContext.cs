namespace SongsOfConquest.Common.Battle
{
    /// <summary>
    /// Flags for a single search. The Avoid flags only add cost, while the Forbid flags make tiles
    /// impassable except at an occupied end node.
    /// </summary>
    public class BattlePathfinderContext
    {
        /// <summary>
        /// This will make the pathfinder path around troops in ZoneOfControl. It will extend the path.
        /// </summary>
        public bool AvoidZoneOfControl;
        
        /// <summary>
        /// This will make the pathfinder path around dangerous map entities taking large amounts of time possibly extending the path.
        /// </summary>
        public bool AvoidDangerousMapEntities;

        /// <summary>
        /// If the end node is occupied, it will be allowed. This will make the pathfinder return NO path if there is at least one troop on the path.
        /// </summary>
        public bool ForbidTroops;

        /// <summary>
        /// If the end node is in a ZoneOfControl, it will be allowed. This will make the pathfinder return NO path if there is at least one troop in the ZoneOfControl on the path.
        /// </summary>
        public bool ForbidZoneOfControl;

        /// <summary>
        /// If the end node is occupied by an attackable map entity, it will be allowed. This will make the pathfinder return NO path if there is at least one attackable map entity on the path.
        /// </summary>
        public bool ForbidAttackableMapEntities;

        /// <summary>
        /// If the end node is occupied by a dangerous map entity, it will be allowed. This will make the pathfinder return NO path if there is at least one dangerous map entity on the path.
        /// </summary>
        public bool ForbidDangerousMapEntities;

        /// <summary>
        /// A shallow copy of all flags, so that changing the copy leaves the original unchanged.
        /// </summary>
        public BattlePathfinderContext CreateCopy()
        {
            return new BattlePathfinderContext
            {
                AvoidZoneOfControl = AvoidZoneOfControl,
                AvoidDangerousMapEntities = AvoidDangerousMapEntities,
                ForbidTroops = ForbidTroops,
                ForbidZoneOfControl = ForbidZoneOfControl,
                ForbidAttackableMapEntities = ForbidAttackableMapEntities,
                ForbidDangerousMapEntities = ForbidDangerousMapEntities
            };
        }
    }
}

/*
 * Plain data holder: commander and entity ids, new pillaged state, gold gained.
 */
namespace SongsOfConquest.Common.Events
{
    public class OnBuildingPillagedPayload
    {
        public int CommanderId;
        public int EntityId;
        public bool NewIsPillagedState;
        public int GoldGained;
    }
}

/*
 * Data only: a single music type that defaults to None.
 */
using Fennelia.Sound;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class MusicTriggerData
    {
        [Adventure] public MusicType Type = MusicType.None;
    }
}

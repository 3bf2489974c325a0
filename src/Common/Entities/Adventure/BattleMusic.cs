/*
 * Holds the music choices for a commander's battle: one for during the fight, one after a win and
 * one after a loss.
 */
using System;
using Fennelia.Sound;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class BattleMusic
    {
        [Battle]
        public MusicType DuringBattle = MusicType.None;

        [AdventureAttribute]
        public MusicType AfterVictory = MusicType.None;

        [AdventureAttribute]
        public MusicType AfterDefeat = MusicType.None;
    }
}

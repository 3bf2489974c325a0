/*
 * Entry in the battle turn queue, holding a troop id, the round it is queued for, whether it has
 * waited, and its starting position. Equality and hashing use only Id and Round, so entries that
 * differ only in HasWaited or StartingPosition are equal. IsInCurrentRound scans the facade's
 * queue instead of checking this entry's own Round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Server.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    [Serializable]
    public struct QueuedTroop : IEquatable<QueuedTroop>
    {
        public int Id;
        public int Round;
        public bool HasWaited;
        public Vector2Int StartingPosition;

        public QueuedTroop(int id, Vector2Int startingPosition, int round = 0, bool hasWaited = false)
        {
            Id = id;
            Round = round;
            HasWaited = hasWaited;
            this.StartingPosition = startingPosition;
        }
        
        /// <summary>
        /// True when any queue entry whose Round equals CurrentEndTurnRound has this Id, even if
        /// this copy's own Round differs.
        /// </summary>
        public bool IsInCurrentRound(IServerBattleFacade facade)
        {
            var roundTroops = facade.State.Queue.Where(x => x.Round == facade.State.CurrentEndTurnRound);
            foreach (var t in roundTroops)
            {
                if (t.Id == Id)
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            return $"{Id} ({Round}/{HasWaited}/{StartingPosition})";
        }
        
        /// <summary>
        /// HasWaited and StartingPosition are left out, so updating them does not change equality
        /// or the hash.
        /// </summary>
        public bool Equals(QueuedTroop other)
        {
            return Id == other.Id && Round == other.Round;
        }

        public override bool Equals(object obj)
        {
            return obj is QueuedTroop other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id, Round);
        }
    }
}

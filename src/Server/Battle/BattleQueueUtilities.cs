/*
 * Builds and maintains the battle turn queue, a flat list of QueuedTroop entries in which each
 * entry is one turn for one troop in one numbered round. CreateQueue seeds the current round and
 * the round after it, NextTurn pops the head and rebuilds the following rounds, Wait moves the
 * head later in its round, and RecreateQueueWithoutCurrentTroop rebuilds the queue while keeping
 * the acting troop first. Every ordering passes through SortQueueInSameRound and
 * SortSameInitiativeGroup: higher modified initiative first, troops that have not waited before
 * troops that have, and alternating teams on ties. The live queue and troop states are read from
 * the IServerBattleFacade, while each method works on and returns a separate list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using UnityEngine;

namespace SongsOfConquest.Server.Battle
{
    public static class BattleQueueUtilities
    {
        /// <summary>
        /// A fresh entry always starts with HasWaited false, so a troop's wait status never carries
        /// into a new round made through this method.
        /// </summary>
        public static QueuedTroop CreateQueuedTroop(int troopId, int roundNumber, Vector2Int startingPosition)
        {
            return new QueuedTroop()
            {
                Id = troopId,
                Round = roundNumber,
                HasWaited = false,
                StartingPosition = startingPosition
            };
        }

        /// <summary>
        /// Reports whether at least one entry in the queue has the given round number.
        /// </summary>
        private static bool RoundExist(List<QueuedTroop> queue, int roundNumber)
        {
            var result = false;

            for (var i = 0; i < queue.Count; i++)
            {
                if (queue[i].Round == roundNumber)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Counts the entries with the given round. NextTurn treats a count of 1 for the head's
        /// round as meaning the head is the round's last turn.
        /// </summary>
        public static int GetTurnsLeftInRound(List<QueuedTroop> fullQueue, int roundNumber)
        {
            if (fullQueue.Count == 0) return 0;

            var turns = 0;
            for (var i = 0; i < fullQueue.Count; i++)
            {
                if (fullQueue[i].Round == roundNumber) turns++;
            }

            return turns;
        }

        /// <summary>
        /// Finds the first entry with this id, then returns HasWaited of the first entry from that
        /// point on whose round equals the head's round. It returns false if no such entry follows,
        /// and it throws if the queue is empty or the id is absent.
        /// </summary>
        public static bool DidTroopWait(IServerBattleFacade facade, int id)
        {
            if (facade.Queue.Count == 0)
            {
                throw new InvalidOperationException("Cannot check if troop waited when the queue is empty");
            }

            var firstTroopRound = facade.Queue[0].Round;

            var foundTroopInFirstRound = false;
            for (var i = 0; i < facade.Queue.Count; ++i)
            {
                var troop = facade.Queue[i];
                if (troop.Id == id)
                {
                    foundTroopInFirstRound = true;
                }

                if (foundTroopInFirstRound && troop.Round == firstTroopRound)
                {
                    return troop.HasWaited;
                }
            }

            if (!foundTroopInFirstRound)
            {
                throw new InvalidOperationException($"uid: {id}. is not part of the queue. Cannot make lookups!");
            }

            return false;
        }

        /// <summary>
        /// Moves the head troop later in its round and marks it as waited. A troop that has already
        /// waited, or a queue with a single entry, comes back unchanged.
        /// </summary>
        public static List<QueuedTroop> Wait(IServerBattleFacade facade)
        {
            if (facade.Queue.Count == 0)
            {
                throw new InvalidOperationException("Cannot wait when the queue is empty");
            }

            var newQueue = facade.Queue.Copy().ToList();
            var currentTroop = newQueue[0];

            if (currentTroop.HasWaited) return newQueue;

            var currentRound = currentTroop.Round;

            for (var i = 1; i < newQueue.Count; ++i)
            {
                var nextQueuedTroop = newQueue[i];

                // The && binds first, so a move happens at the first waited entry, or at the first
                // later-round entry after index 1. Example: [A r1, B r1, C r1, D r2] becomes [B,
                // C, A, D]. With [A, B, W(waited)], A lands just ahead of W.
                if (nextQueuedTroop.HasWaited || nextQueuedTroop.Round > currentRound && i > 1)
                {
                    currentTroop.HasWaited = true;
                    newQueue.Insert(i, currentTroop);
                    newQueue.RemoveAt(0);
                    break;
                }

                // If no stopping point is found, the head goes to the very end of the list.
                if (i >= 1 && i == newQueue.Count - 1)
                {
                    currentTroop.HasWaited = true;
                    newQueue.RemoveAt(0);
                    newQueue.Add(currentTroop);
                }
            }

            return newQueue;
        }

        /// <summary>
        /// Ends the head's turn. It removes the head, rebuilds and sorts the next round and appends
        /// it, and drops dead troops. The result always holds the current round plus one later
        /// round.
        /// </summary>
        public static List<QueuedTroop> NextTurn(IServerBattleFacade facade, IBacteriaLookup bacteriaLookup)
        {
            var completeQueue = facade.Queue.Copy().ToList();

            if (completeQueue.Count > 0)
            {
                var firstEntry = completeQueue[0];
                var nextRoundToSplitOff = firstEntry.Round + 1;

                // This is measured before the head is removed. A count of 1 means the head's turn
                // finishes the round, so a second future round is needed as well.
                var isCurrentRoundDone = GetTurnsLeftInRound(completeQueue, firstEntry.Round) == 1;
                // If the next round already exists, its entries are pulled out of completeQueue so
                // that they can be re-sorted. Otherwise the next round is copied from the current
                // round, and that copy still includes the head.
                var newRoundTodo = SplitOrCreateRoundFromQueue(nextRoundToSplitOff, completeQueue);
                completeQueue.RemoveAt(0);

                // Tells the initiative calculation whether a troop still has a turn in the head's
                // round. The check looks at the facade's current troop and at the remaining
                // entries of that round. Entries appended later have a different round, so they
                // never match.
                Func<int, bool> isInCurrentRoundFunc = troopId =>
                {
                    var isInCurrentRound = false;
                    if (facade.Queue.CurrentTroopId == troopId)
                    {
                        isInCurrentRound = true;
                    }
                    else
                    {
                        foreach (var queueEntry in completeQueue)
                        {
                            if (queueEntry.Round != firstEntry.Round) continue;
                            if (queueEntry.Id != troopId) continue;

                            isInCurrentRound = true;
                            break;
                        }
                    }

                    return isInCurrentRound;
                };

                // Round step 1 marks the round directly after the current one when
                // CalculateModifiedInitiativeForRound runs.
                AddRoundToListAndSort(newRoundTodo, facade.Troops.All, completeQueue,
                    facade.Teams.AttackingTeam.Id,
                    facade.Teams.DefendingTeam.Id, bacteriaLookup, 1, facade, isInCurrentRoundFunc);

                // Example: [B r1] is the last turn of round 1. Round 2 is re-sorted and appended,
                // then round 3 is created from round 2 with step 2, which leaves rounds 2 and 3.
                if (isCurrentRoundDone)
                {
                    var turnsLeftRound = SplitOrCreateRoundFromQueue(nextRoundToSplitOff + 1, completeQueue);
                    AddRoundToListAndSort(turnsLeftRound,
                        facade.Troops.All, completeQueue, facade.Teams.AttackingTeam.Id,
                        facade.Teams.DefendingTeam.Id, bacteriaLookup, 2, facade, isInCurrentRoundFunc);

                }

                // This loop runs backwards, so RemoveAt does not shift entries that are still to
                // be checked.
                for (var i = completeQueue.Count - 1; i >= 0; i--)
                {
                    var troop = facade.Troops.Get(completeQueue[i].Id);
                    if (troop.GetIsAlive()) continue;
                    completeQueue.RemoveAt(i);
                }
            }

            return completeQueue;
        }

        /// <summary>
        /// Keeps the first living entry in front and sorts the rest by initiative, round by round.
        /// Lists of two or fewer living entries keep their order.
        /// </summary>
        public static List<QueuedTroop> InitiativeSortWithoutCurrentTroop(IServerBattleFacade facade, IList<QueuedTroop> queue, IBacteriaLookup bacteriaLookup, int currentRound, int lastEndTurnRound)
        {
            var sqes = CreateSortQueueEntries(facade.Troops.All, queue);
            if (sqes.Count <= 2)
            {
                return sqes.Select(sqe => sqe.QueuedTroop).ToList();
            }

            var currentTroopInRound = sqes[0].QueuedTroop;
            sqes.RemoveAt(0);

            List<QueuedTroop> initiativeSorted = null;
            if (sqes.Count > 0)
            {
                initiativeSorted = InitiativeSort(sqes, facade.Teams.AttackingTeam.Id, facade.Teams.DefendingTeam.Id,
                        bacteriaLookup, facade, currentRound, lastEndTurnRound);
                initiativeSorted.Insert(0, currentTroopInRound);
            }
            else
            {
                initiativeSorted = new List<QueuedTroop>() { currentTroopInRound };
            }

            return initiativeSorted;

        }

        /// <summary>
        /// Keeps the queue order and drops every entry whose troop is no longer alive.
        /// </summary>
        public static List<QueuedTroop> PurgeDeadTroopsFromQueue(IServerBattleFacade facade, IList<QueuedTroop> queue)
        {
            var result = new List<QueuedTroop>();

            foreach (var queuedTroop in queue)
            {
                if (facade.Troops.Get(queuedTroop.Id).GetIsAlive())
                {
                    result.Add(queuedTroop);
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the queue from all living troops for currentRound and currentRound + 1. Old
        /// entries, with their waited flags and starting positions, are reused where the id and
        /// round match. The current troop's old entry is kept at the head.
        /// </summary>
        public static List<QueuedTroop> RecreateQueueWithoutCurrentTroop(IServerBattleFacade facade, List<int> excludeFromRemovals, IBacteriaLookup bacteriaLookup, int currentRound, int lastEndTurnRound)
        {
            var newQueue = CreateQueue(facade, currentRound);
            var oldQueue = facade.Queue.Copy();

            // First throws if the current troop has no entry in the old queue.
            var currentTroopFromOldQueue = oldQueue.First(x => x.Id == facade.Troops.Current.Id);

            for (var i = newQueue.Count - 1; i >= 0; i--)
            {
                var newTroopQueuedTroop = newQueue[i];

                // The current troop's fresh current-round entry is dropped, because its old entry
                // is put back at index 0 below.
                if(newTroopQueuedTroop.Id == facade.Troops.Current.Id && newTroopQueuedTroop.Round == currentRound)
                {
                    newQueue.RemoveAt(i);
                    continue;
                }

                // A current-round entry survives only if the troop still had a current-round entry
                // in the old queue, or if its id is in excludeFromRemovals. Next-round entries are
                // never removed here.
                var shouldRemove = newTroopQueuedTroop.Round == currentRound;
                foreach (var oldTroopQueuedTroop in oldQueue)
                {
                    if (oldTroopQueuedTroop.Id == newTroopQueuedTroop.Id)
                    {
                        if (newTroopQueuedTroop.Round == oldTroopQueuedTroop.Round)
                        {
                            newQueue[i] = oldTroopQueuedTroop;
                        }

                        if (oldTroopQueuedTroop.Round == currentRound)
                        {
                            shouldRemove = false;
                        }
                    }
                }

                if (shouldRemove && !excludeFromRemovals.Contains(newTroopQueuedTroop.Id))
                {
                    newQueue.RemoveAt(i);
                }
            }

            // The head stays at index 0 because InitiativeSortWithoutCurrentTroop excludes it from
            // sorting.
            newQueue.Insert(0, currentTroopFromOldQueue);

            return InitiativeSortWithoutCurrentTroop(facade, newQueue, bacteriaLookup, currentRound, lastEndTurnRound);
        }

        public static List<QueuedTroop> InitiativeSort(IServerBattleFacade facade, IList<QueuedTroop> queue, IBacteriaLookup bacteriaLookup, int currentRound, int lastEndTurnRound)
        {
            return InitiativeSort(facade.Troops.All, queue, facade.Teams.AttackingTeam.Id, facade.Teams.DefendingTeam.Id,
                bacteriaLookup, facade, currentRound, lastEndTurnRound);
        }

        public static List<QueuedTroop> InitiativeSort(IEnumerable<IBattleTroopState> allTroops, IList<QueuedTroop> queue, int attackingTeamId, int defendingTeamId, IBacteriaLookup bacteriaLookup, IServerBattleFacade facade, int currentRound, int lastEndTurnRound)
        {
            return InitiativeSort(CreateSortQueueEntries(allTroops, queue.ToList()), attackingTeamId, defendingTeamId, bacteriaLookup, facade, currentRound, lastEndTurnRound);
        }

        /// <summary>
        /// GroupBy keeps the rounds in the order they first appear. Each round is sorted on its
        /// own, with a round step of its round number minus lastEndTurnRound, and the sorted rounds
        /// are joined back together.
        /// </summary>
        private static List<QueuedTroop> InitiativeSort(List<SortQueueEntry> queueToSort, int attackingTeamId,
            int defendingTeamId, IBacteriaLookup bacteriaLookup, IServerBattleFacade facade, int currentRound, int lastEndTurnRound)
        {
            var result = new List<SortQueueEntry>();

            var queueGroupedByRound = queueToSort.GroupBy(x => x.QueuedTroop.Round);
            foreach (var sameRoundGroup in queueGroupedByRound)
            {
                result.AddRange(SortQueueInSameRound(sameRoundGroup.ToList(), attackingTeamId, defendingTeamId, bacteriaLookup,
                    sameRoundGroup.First().QueuedTroop.Round - lastEndTurnRound, facade, troopId => facade.Queue.IsInRound(troopId, currentRound)));
            }

            return SortQueueEntriesToQueuedTroopList(result);
        }

        /// <summary>
        /// Pairs a queue entry with its troop's battle state, so that sorting can read team,
        /// initiative and position together.
        /// </summary>
        struct SortQueueEntry
        {
            public IBattleTroopState Troop;
            public QueuedTroop QueuedTroop;

            public SortQueueEntry(IBattleTroopState troop, QueuedTroop queuedTroop)
            {
                Troop = troop;
                QueuedTroop = queuedTroop;
            }
        }

        public static List<QueuedTroop> CreateQueue(IServerBattleFacade facade, int startingRoundNumber = 0)
        {
            if (facade == null) throw new ArgumentNullException($"{nameof(facade)}");
            return CreateQueue(facade.Troops.All, startingRoundNumber);
        }

        /// <summary>
        /// Gives one entry per living troop in enumeration order for the starting round, then a
        /// copy for the next round. For example, three living troops from round 0 give entries for
        /// rounds 0, 0, 0, 1, 1, 1, not yet sorted.
        /// </summary>
        public static List<QueuedTroop> CreateQueue(IEnumerable<IBattleTroopState> allTroops,
            int startingRoundNumber = 0)
        {
            var queue = new List<QueuedTroop>();

            var roundStep = startingRoundNumber;

            foreach (var troop in allTroops)
            {
                if (!troop.GetIsAlive()) continue;

                queue.Add(CreateQueuedTroop(troop.Id, roundStep, troop.Position));
            }

            queue.AddRange(CreateNewRoundFromPrevious(queue, roundStep));

            return queue;
        }

        /// <summary>
        /// Copies every entry of previousRound into round previousRound + 1 and keeps the id and
        /// starting position.
        /// </summary>
        private static List<QueuedTroop> CreateNewRoundFromPrevious(List<QueuedTroop> queue, int previousRound)
        {
            var result = new List<QueuedTroop>();

            for (var i = 0; i < queue.Count; i++)
            {
                var queuedTroop = queue[i];
                if (queuedTroop.Round == previousRound)
                {
                    result.Add(CreateQueuedTroop(queuedTroop.Id, previousRound + 1, queuedTroop.StartingPosition));
                }
            }

            return result;
        }

        private static List<SortQueueEntry> CreateSortQueueEntries(IEnumerable<IBattleTroopState> allTroops, IList<QueuedTroop> queueList)
        {
            var sortQueueEntries = new List<SortQueueEntry>();

            for (var i = 0; i < queueList.Count; i++)
            {
                var queueTroop = queueList[i];
                // First throws if a queued id has no matching troop. Dead troops are skipped, so
                // the returned list can be shorter than the queue.
                var serverTroop = allTroops.First(x => x.Id == queueTroop.Id);

                if (!serverTroop.GetIsAlive()) continue;

                sortQueueEntries.Add(new SortQueueEntry(serverTroop, queueTroop));
            }

            return sortQueueEntries;
        }

        private static List<QueuedTroop> SortQueueEntriesToQueuedTroopList(List<SortQueueEntry> sortQueueEntries)
        {
            var newQueue = new List<QueuedTroop>();

            for (var i = 0; i < sortQueueEntries.Count; i++)
            {
                newQueue.Add(sortQueueEntries[i].QueuedTroop);
            }

            return newQueue;
        }

        /// <summary>
        /// Orders one round by initiative, highest first. Troops that have not waited come first.
        /// Waited troops follow in reverse, lowest initiative first. Example: A 8, D 6, B 5 waited,
        /// C 3 waited gives A, D, C, B.
        /// </summary>
        private static List<SortQueueEntry> SortQueueInSameRound(List<SortQueueEntry> sameRoundList,
            int attackingTeamId, int defendingTeamId, IBacteriaLookup bacteriaLookup, int roundStep, IServerBattleFacade facade,
            Func<int, bool> isInCurrentRoundFunc)
        {
            var sortedList = new List<SortQueueEntry>();

            // ToDictionary throws if a troop id appears twice, so each troop may have only one
            // entry per round list.
            var initiatives = sameRoundList.ToDictionary(sqe => sqe.Troop.Id,
                sqe => sqe.Troop.CalculateModifiedInitiativeForRound(roundStep, bacteriaLookup, facade, isInCurrentRoundFunc));

            sameRoundList.Sort((a, b) => initiatives[b.Troop.Id].CompareTo(initiatives[a.Troop.Id]));

            // GroupBy keeps the descending initiative order. Passing true removes the waited
            // entries, so this pass emits only troops that have not waited.
            foreach (var equalInitiativeGroup in sameRoundList.GroupBy(x => initiatives[x.Troop.Id]))
            {
                sortedList.AddRange(SortSameInitiativeGroup(equalInitiativeGroup, true, attackingTeamId, defendingTeamId));
            }

            var buffer = new List<SortQueueEntry>();

            // Passing false keeps only waited entries. The not-waited group therefore adds
            // nothing, and the buffer ends up holding the waited troops in descending order.
            foreach (var hasWaitedGroup in sameRoundList.GroupBy(x => x.QueuedTroop.HasWaited))
            {
                foreach (var equalInitiativeGroup in hasWaitedGroup.GroupBy(x => initiatives[x.Troop.Id]))
                {
                    buffer.AddRange(SortSameInitiativeGroup(equalInitiativeGroup, false, attackingTeamId, defendingTeamId));
                }
            }

            // Reversing puts the lowest initiative first and also reverses the tie order inside
            // each initiative group.
            buffer.Reverse();
            sortedList.AddRange(buffer);

            return sortedList;
        }

        /// <summary>
        /// Breaks ties among troops with equal initiative. The highest starting y goes first, and
        /// after that the two teams alternate, each time taking the highest remaining troop of the
        /// team whose turn it is. If that team has none left, the next troop in y order is taken.
        /// </summary>
        private static List<SortQueueEntry> SortSameInitiativeGroup(IGrouping<int, SortQueueEntry> sameInitiativeGroup, bool filterOutWaited, int attackingTeamId, int defendingTeamId)
        {
            var sortedList = sameInitiativeGroup.ToList();
            // Removes every entry whose HasWaited equals the flag, so true keeps only the troops
            // that have not waited.
            sortedList.RemoveAll(x => x.QueuedTroop.HasWaited == filterOutWaited);
            sortedList.Sort((a, b) =>
            {
                var teamOrder = a.Troop.TeamId == attackingTeamId ? 0 : 1;
                var otherTeamOrder = b.Troop.TeamId == attackingTeamId ? 0 : 1;

                return teamOrder.CompareTo(otherTeamOrder);
            });

            // This second sort sets the order by y, highest first. List.Sort is not stable, so the
            // earlier team sort cannot be relied on to order troops with equal y.
            sortedList.Sort(SortByStartingPosition);

            var sortList = new List<SortQueueEntry>();

            var nextTeamIdToLookFor = -1;

            for (int count = sortedList.Count, i = 0; i < count; i++)
            {
                var indexToRemove = 0;

                // This check runs only before the first pick. If a defender and an attacker lead
                // with the same y, the attacker is taken first.
                if (nextTeamIdToLookFor == -1 && sortedList.Count > 1)
                {
                    var first = sortedList[0];
                    var second = sortedList[1];

                    if (first.Troop.TeamId == defendingTeamId && second.Troop.TeamId == attackingTeamId
                        && first.QueuedTroop.StartingPosition.y == second.QueuedTroop.StartingPosition.y)
                    {
                        nextTeamIdToLookFor = 1;
                    }
                }

                if (nextTeamIdToLookFor != -1)
                {
                    var teamToLookFor = nextTeamIdToLookFor == 0 ? defendingTeamId : attackingTeamId;

                    var indexToTake = sortedList.FindIndex(x => x.Troop.TeamId == teamToLookFor);
                    if(indexToTake > -1)
                    {
                        indexToRemove = indexToTake;
                    }
                }

                var sortQueueEntry = sortedList[indexToRemove];
                // 0 means a defender is sought next and 1 means an attacker. Example: A1 y5, D1
                // y4, A2 y2 give A1, D1, A2.
                nextTeamIdToLookFor = sortQueueEntry.Troop.TeamId == attackingTeamId ? 0 : 1;
                sortList.Add(sortQueueEntry);
                sortedList.RemoveAt(indexToRemove);
            }

            return sortList;
        }

        /// <summary>
        /// Orders entries by starting y, highest first.
        /// </summary>
        private static int SortByStartingPosition(SortQueueEntry a, SortQueueEntry b)
        {
            return b.QueuedTroop.StartingPosition.y.CompareTo(a.QueuedTroop.StartingPosition.y);
        }

        /// <summary>
        /// Empty rounds are skipped. Otherwise the round's living troops are sorted as one round
        /// and appended to the end of completeQueue.
        /// </summary>
        private static void AddRoundToListAndSort(List<QueuedTroop> round, IEnumerable<IBattleTroopState> allTroops, List<QueuedTroop> completeQueue, int attackingTeamId,
            int defendingTeamId, IBacteriaLookup bacteriaLookup, int roundStep, IServerBattleFacade facade,
            Func<int, bool> isInCurrentRoundFunc)
        {
            if (round.Count > 0)
            {
                var newSorted = SortQueueEntriesToQueuedTroopList(SortQueueInSameRound(CreateSortQueueEntries(allTroops, round), attackingTeamId, defendingTeamId,
                    bacteriaLookup, roundStep, facade, isInCurrentRoundFunc));
                completeQueue.AddRange(newSorted);
            }
        }

        /// <summary>
        /// Returns the entries of the given round. Existing entries are removed from completeQueue
        /// and collected in reverse order, and missing rounds are created from the round before.
        /// The order does not matter because callers re-sort the result.
        /// </summary>
        private static List<QueuedTroop> SplitOrCreateRoundFromQueue(int roundNumberToSplit, List<QueuedTroop> completeQueue)
        {
            List<QueuedTroop> splitted = null;

            if (!RoundExist(completeQueue, roundNumberToSplit))
            {
                splitted = CreateNewRoundFromPrevious(completeQueue, roundNumberToSplit - 1);
            }
            else
            {
                splitted = new List<QueuedTroop>();
                for (int i = completeQueue.Count - 1; i >= 0; i--)
                {
                    if (completeQueue[i].Round == roundNumberToSplit)
                    {
                        splitted.Add(completeQueue[i]);
                        completeQueue.RemoveAt(i);
                    }
                }
            }

            return splitted;
        }

        /// <summary>
        /// Writes the queue as a fixed-width table to the Unity log, one row per entry in queue
        /// order.
        /// </summary>
        public static void LogQueue(IServerBattleFacade facade, List<QueuedTroop> queue)
        {
            Debug.Log("====================== QUEUE ====================");
            Debug.Log("##|Name    |Size|HP  |Round|Has Waited|UsedAllAttacks|Did Retali|Moves Left|Attacks Left");

            for (int i = 0; i < queue.Count; i++)
            {
                var entry = queue[i];
                var troop = facade.Troops.Get(entry.Id);

                var id = GetClampedString(i.ToString(), 2);
                var size = GetClampedString(troop.Stats.Size.ToString(), 4);
                var maxHealth = GetClampedString(troop.Stats.MaxHealth.ToString(), 4);
                var round = GetClampedString(entry.Round.ToString(), 5);
                var waited = GetClampedString(entry.HasWaited.ToString(), 10);
                // This column prints true when the troop has no attacks left.
                var attacksLeft = GetClampedString((troop.AttacksLeft <= 0).ToString(), 14);
                var retaliationLeft = GetClampedString(troop.RetaliationsLeft.ToString(), 10);
                var moveLeft = GetClampedString(troop.MovesLeft.ToString(), 10);
                var attacksTotalLeft = GetClampedString(troop.AttacksLeft.ToString(), 12);

                Debug.Log($"{id}|{size}|{maxHealth}|{round}|{waited}|{attacksLeft}|{retaliationLeft}|{moveLeft}|{attacksTotalLeft}");
            }

            Debug.Log("##|Name    |Size|UsedAllAttacks|Did Retali|Moves Left|Attacks Left");
        }

        /// <summary>
        /// Pads on the right with spaces or truncates to exactly length characters. For example,
        /// "7" at 4 becomes "7   " and "12345" at 4 becomes "1234".
        /// </summary>
        private static string GetClampedString(string str, int length)
        {
            if (str.Length == length) return str;

            if (str.Length > length) return str.Substring(0, length);

            var diff = length - str.Length;
            return str + GetFill(diff);
        }

        /// <summary>
        /// Builds a string of length spaces. A length of zero or less gives an empty string.
        /// </summary>
        private static string GetFill(int length)
        {
            var result = "";
            for (int i = 0; i < length; i++)
            {
                result += " ";
            }

            return result;
        }
    }
}

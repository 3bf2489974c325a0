/*
 * Holds an editable army, made of a faction, a commander and a troop array, and raises OnChanged
 * after most edits so listeners can refresh. Replace loads a whole ArmyReference, the setters
 * change single parts, and Build returns a copy of the current state.
 */
using System;

namespace SongsOfConquest.Common.Army
{
    public class ArmyReferenceBuilder
    {
        public Action OnChanged;
        
        private readonly IWielderLookup _wielderLookup;
        
        private CommanderReference _commander;
        private TroopReference[] _troops;

        private int _faction = 1;

        public ArmyReferenceBuilder(IWielderLookup wielderLookup, int maxTroops = 9)
        {
            _wielderLookup = wielderLookup;
            // The array always starts with nine slots.
            _troops = new TroopReference[9];
        }

        /// <summary>
        /// Troops with a faction index below 1 are swapped, in place, for an empty stack of the
        /// commander's faction, so the troop count and slot order stay the same. The commander must
        /// resolve through the wielder lookup, because its definition supplies that faction.
        /// </summary>
        public void Replace(ArmyReference reference)
        {
            _faction = reference.Faction;
            _commander = reference.Commander;
            var definition = _wielderLookup.Get(_commander);

            var converted = new System.Collections.Generic.List<TroopReference>(reference.Troops);
            
            // Don't allow battlelords
            for (var i = converted.Count - 1; i >= 0; i--)
            {
                if (converted[i].FactionIndex < 1)
                {
                    // Remove the invalid troop, then re-insert it with a valid blank troop
                    converted.RemoveAt(i);
                    converted.Insert(i, new TroopReference(definition.FactionIndex, 0, 0, TroopUpgradeType.Vanilla));
                }
            }
            _troops = converted.ToArray();
            OnChanged.SafeInvoke();
        }

        public ArmyReference Build()
        {
            // The troops are copied so later edits to the builder do not reach armies that were
            // already built.
            var troopsCopy = new TroopReference[_troops.Length];
            Array.Copy(_troops, troopsCopy, _troops.Length);
            return new ArmyReference
            {
                Faction = _faction,
                Commander = _commander,
                Troops = troopsCopy,
            };
        }

        /// <summary>
        /// Only sizes are set to zero; each slot keeps its faction, unit and upgrade type.
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i < _troops.Length; i++)
            {
                _troops[i].Size = 0;
            }
            OnChanged.SafeInvoke();
        }
        
        public int GetFaction()
        {
            return _faction;
        }
        
        public void SetFaction(int faction)
        {
            _faction = faction;
        }

        public CommanderReference GetCommander()
        {
            return _commander;
        }

        public void SetCommander(CommanderReference reference)
        {
            _commander = reference;
            // Setting a commander also switches the army to that commander's faction.
            _faction = _wielderLookup.Get(reference).FactionIndex;
            OnChanged.SafeInvoke();
        }

        public TroopReference GetTroop(int index)
        {
            return _troops[index];
        }

        public int TroopCount => _troops.Length; 

        public void SetTroop(int index, TroopReference reference)
        {
            _troops[index] = reference;
            OnChanged.SafeInvoke();
        }
    }
}

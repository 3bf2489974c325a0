/*
 * Holds balances for five essence types as serialized integers, with add, reduce, clear and lookup
 * methods keyed by EssenceType. The spell helpers work on a spell definition's cost entries:
 * CanAffordToCast compares each entry against Amount, and PayForSpell passes each entry to Reduce.
 * A wallet built with alwaysEmpty ignores every Add, while Reduce and Clear still work on it.
 */
using System;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public class EssenceWallet : IEssenceWallet
    {
        [SerializeField] private int _order;
        [SerializeField] private int _creation;
        [SerializeField] private int _chaos;
        [SerializeField] private int _arcana;
        [SerializeField] private int _destruction;
        /// <summary>
        /// Serialized together with the balances, so a stored wallet keeps its always-empty
        /// behaviour after loading.
        /// </summary>
        [SerializeField] private bool _alwaysEmpty;

        public EssenceWallet(bool alwaysEmpty = false)
        {
            _alwaysEmpty = alwaysEmpty;
        }

        public bool AlwaysEmpty => _alwaysEmpty;

        public void Add(EssenceType type, int amount)
        {
            // Zero and negative amounts are ignored, so Add never lowers a balance. For example,
            // Add(Order, -3) changes nothing.
            if (_alwaysEmpty || amount < 1)
            {
                return;
            }

            switch (type)
            {
                case EssenceType.Order:
                    _order += amount;
                    break;
                case EssenceType.Creation:
                    _creation += amount;
                    break;
                case EssenceType.Chaos:
                    _chaos += amount;
                    break;
                case EssenceType.Arcana:
                    _arcana += amount;
                    break;
                case EssenceType.Destruction:
                    _destruction += amount;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type,
                        "Unsupported essence type, contact your programming team representative");
            }
        }

        public void Reduce(EssenceType type, int amount)
        {
            // As in Add, non-positive amounts do nothing, so Reduce never raises a balance.
            if (amount < 1)
            {
                return;
            }

            switch (type)
            {
                case EssenceType.Order:
                    // The subtraction is clamped to the current balance. With _order at 5,
                    // Reduce(Order, 8) subtracts min(5, 8) = 5 and leaves 0, so no balance goes
                    // below zero.
                    _order -= Math.Min(_order, amount);
                    break;
                case EssenceType.Creation:
                    _creation -= Math.Min(_creation, amount);
                    break;
                case EssenceType.Chaos:
                    _chaos -= Math.Min(_chaos, amount);
                    break;
                case EssenceType.Arcana:
                    _arcana -= Math.Min(_arcana, amount);
                    break;
                case EssenceType.Destruction:
                    _destruction -= Math.Min(_destruction, amount);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type,
                        "Unsupported essence type, contact your programming team representative");
            }
        }

        /// <summary>
        /// Only the balances are reset. The always-empty flag keeps its value.
        /// </summary>
        public void Clear()
        {
            _order = 0;
            _creation = 0;
            _chaos = 0;
            _arcana = 0;
            _destruction = 0;
        }

        public int Amount(EssenceType type)
        {
            int amount;
            switch (type)
            {
                case EssenceType.Order:
                    amount = _order;
                    break;
                case EssenceType.Creation:
                    amount = _creation;
                    break;
                case EssenceType.Chaos:
                    amount = _chaos;
                    break;
                case EssenceType.Arcana:
                    amount = _arcana;
                    break;
                case EssenceType.Destruction:
                    amount = _destruction;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type,
                        "Unsupported essence type, contact your programming team representative");
            }

            return amount;
        }

        /// <summary>
        /// Each cost entry is multiplied by numberOfCasts. An entry of 4 Chaos with three casts
        /// needs at least 12 Chaos. A cost with no entries returns true.
        /// </summary>
        public bool CanAffordToCast(SongsOfConquest.Common.Spells.ISpellDefinition spellDefinition, int numberOfCasts = 1)
        {
            return spellDefinition.Cost.All(sce => Amount(sce.Type) >= sce.Amount * numberOfCasts);
        }

        public void PayForSpell(SongsOfConquest.Common.Spells.ISpellDefinition spellDefinition)
        {
            // Pays for one cast without checking affordability here. If a balance is short, Reduce
            // clamps it to zero instead of failing.
            spellDefinition.Cost.ForEach(sce => Reduce(sce.Type, sce.Amount));
        }
    }
}

/*
 * Holds an editor-serialized condition on resources, income or map entities and turns it into a
 * runtime Predicament by copying each field. The private Show...If methods decide whether the
 * resource type and map entity fields apply to the current condition type. The extension methods
 * compare a value against a predicament's operator and amount.
 */
using System;
using SongsOfConquest.Common.Economy;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class PredicamentSpecification : IPredicament
    {
        [SerializeField]
        private Predicament.PredicamentType _type;
        [SerializeField]
        private ResourceType _resourceType;
        [SerializeField]
        private AdventureMapEntities _mapEntity;
        [SerializeField]
        private Predicament.ComparisonOperator _if;
        [SerializeField]
        private int _amount;

        public Predicament.PredicamentType Type
        {
            get => _type;
            set => _type = value;
        }

        public ResourceType ResourceType
        {
            get => _resourceType;
            set => _resourceType = value;
        }

        public AdventureMapEntities MapEntity
        {
            get => _mapEntity;
            set => _mapEntity = value;
        }

        public Predicament.ComparisonOperator If
        {
            get => _if;
            set => _if = value;
        }

        public int Amount
        {
            get => _amount;
            set => _amount = value;
        }

        /// <summary>
        /// Every type except MapEntityOnMap counts as using the resource type, including types not
        /// listed in ShowMapEntityTypeIf.
        /// </summary>
        private bool ShowResourceTypeIf()
        {
            if (Type == Predicament.PredicamentType.MapEntityOnMap)
                return false;
            return true;
        }

        /// <summary>
        /// Shows the map entity field only for map-entity conditions; the resource-based types and
        /// unknown types hide it.
        /// </summary>
        private bool ShowMapEntityTypeIf()
        {
            switch (Type)
            {
                case Predicament.PredicamentType.ResourceOnMap:
                case Predicament.PredicamentType.ResourceIncome:
                case Predicament.PredicamentType.TroopIncomeInResourceCost:
                case Predicament.PredicamentType.ResourceIncomeLeftIfTroopsAreBoughtEachTurn:
                    return false;
                case Predicament.PredicamentType.MapEntityOnMap:
                    return true;
                default:
                    return false;
            }
        }

        public Predicament CreatePredicament()
        {
            Predicament predicament = new Predicament()
            {
                Type = Type,
                ResourceType = ResourceType,
                MapEntity = MapEntity,
                Amount = Amount,
                If = If,
            };
            return predicament;
        }
    }

    public static class PredicamentSpecificationExtensions
    {
        /// <summary>
        /// The tested value is the left operand and Amount the right: with If = IsLessThan and
        /// Amount 5, a value of 3 is valid and 5 is not.
        /// </summary>
        public static bool IsValid(this IPredicament predicament, int value)
        {
            return ValidateOperation(predicament.If, value, predicament.Amount);
        }
        
        /// <summary>
        /// Only strict less-than and greater-than are handled, so equal operands never pass. Any
        /// other operator throws InvalidOperationException.
        /// </summary>
        public static bool ValidateOperation(this Predicament.ComparisonOperator operation, int lhs, int rhs)
        {
            switch (operation)
            {
                case Predicament.ComparisonOperator.IsLessThan:
                    return lhs < rhs;
                case Predicament.ComparisonOperator.IsGreaterThan:
                    return lhs > rhs;
                default:
                    throw new InvalidOperationException($"Unsupported operator {operation}");
            } 
        }
    }
}

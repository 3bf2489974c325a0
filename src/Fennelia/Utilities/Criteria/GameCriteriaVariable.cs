/*
 * Serializable integer counter keyed by an identifier, a type and a type identifier. The three
 * keys are set only in the constructor and exposed read-only, while the value stays public.
 */
using System;
using UnityEngine;

namespace Fennelia.Utilities.Criteria
{
    [Serializable]
    public class GameCriteriaVariable
    {
        [SerializeField] 
        private string _identifier;
        [SerializeField] 
        private GameCriteriaVariableType _type;
        [SerializeField] 
        private string _typeIdentifier;
        
        /// <summary>
        /// The command executor changes this value in place on the instance the manager stores, so
        /// every holder of that instance sees the change.
        /// </summary>
        public int value;

        public GameCriteriaVariable(string identifier, GameCriteriaVariableType type, string typeIdentifier, int defaultValue = 0)
        {
            _identifier = identifier;
            _type = type;
            _typeIdentifier = typeIdentifier;
            value = defaultValue;
        }

        public string identifier => _identifier;
        public GameCriteriaVariableType type => _type;
        public string typeIdentifier => _typeIdentifier;
    }
}

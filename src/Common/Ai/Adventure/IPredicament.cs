/*
 * Read-only AI predicament condition: a type, resource type, map entity, comparison operator, and
 * integer amount to compare against.
 */
using SongsOfConquest.Common.Economy;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public interface IPredicament
    {
        Predicament.PredicamentType Type { get;  }
        ResourceType ResourceType { get;  }
        AdventureMapEntities MapEntity { get;  }
        Predicament.ComparisonOperator If { get;  }
        int Amount { get;  }
    }
}

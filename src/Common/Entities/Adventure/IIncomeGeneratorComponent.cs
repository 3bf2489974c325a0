/*
 * Map entity component that generates income, with definitions per level and the income it
 * currently produces.
 */
using System;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IIncomeGeneratorComponent : IMapEntityComponent, IDisposable
    {
        IncomeGeneratorLevelDefinition[] IncomePerLevel { get; }

        IncomeDefinition GetCurrentIncome();
    }
}

/*
 * Recruitment pool for towns that adds all incomes as troop references.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ITownRecruitmentPoolComponent : IRecruitmentPoolComponent
    {
        TroopReference[] AllIncomes { get; }
    }
}

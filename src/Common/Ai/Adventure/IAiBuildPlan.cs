/*
 * An AI build plan exposes its entries as an array.
 */
namespace SongsOfConquest.Common.Ai.Adventure
{
    public interface IAiBuildPlan
    {
        AiBuildPlanEntry[] Entries { get; }
    }
}

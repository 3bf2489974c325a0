/*
 * Analytics contract for a map-of-the-week action on a named map.
 */
namespace Analytics.Events
{
    public interface IModEvents
    {
        void MapOfTheWeek(string map, string action);
    }
}

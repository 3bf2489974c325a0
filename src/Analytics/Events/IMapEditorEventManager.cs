/*
 * Analytics contract for the map editor: opening it, creating empty or random maps, and saving.
 */
using SongsOfConquest.Common.Map;

namespace Analytics.Events
{
    public interface IMapEditorEventManager
    {
        void MapEditorStarted();
        void NewEmptyMapCreated(MapSize size);
        void NewRandomMapCreated(string layoutName);
        void MapSaved(MapFormat map);
    }
}

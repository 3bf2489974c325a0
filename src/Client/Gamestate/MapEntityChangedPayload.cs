/*
 * Carries a map entity selection change: its source, the newly selected entity, and the previous
 * one, which defaults to null.
 */
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Client.Gamestate
{
    public class MapEntityChangedPayload
    {
        public SelectionSource SelectionSource { get; }

        public IMapEntity SelectedMapEntity { get; }

        public IMapEntity DeselectedMapEntity { get; }

        public MapEntityChangedPayload(SelectionSource source, IMapEntity selectedMapEntity, IMapEntity deselectedMapEntity = null)
        {
            SelectionSource = source;
            SelectedMapEntity = selectedMapEntity;
            DeselectedMapEntity = deselectedMapEntity;
        }
    }
}

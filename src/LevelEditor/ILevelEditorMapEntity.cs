/*
 * Level-editor view of a placed entity: id, settable position, format, blueprint, child entities,
 * and OnEntityChanged as a change callback. Blocking and interaction points come as local point
 * arrays. Component fields are addressed by component and field identifiers, and setting and
 * getting a field go through an IObjectSerializer. A separate flag records whether a field is
 * overridden.
 */
using System;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.LevelEditor
{
    public interface ILevelEditorMapEntity : ILevelEditorInjectable
    {
        Action? OnEntityChanged { get; set; }
        int Id { get; }
        Vector2Int Position { get; set; }
        MapEntityFormat Format { get; }
        IMapEntityBlueprint Blueprint { get; }
        ILevelEditorMapEntity[] ChildEntities { get; }
        Vector2Int[] GetLocalBlockingPoints();
        Vector2Int[] GetLocalInteractionPoints();
        MapEntityFormat[] GetAllFormats();

        void SetField(string componentIdentifier, string fieldIdentifier, object value, IObjectSerializer objectSerializer);
        object GetFieldValue(string componentIdentifier, string fieldIdentifier, IObjectSerializer objectSerializer);
        bool GetFieldOverridden(string componentIdentifier, string fieldIdentifier);
        void SetFieldOverridden(string componentIdentifier, string fieldIdentifier, bool value);

        
    }
}

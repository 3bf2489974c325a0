/*
 * Keeps a map entity in step with the system clipboard as JSON. CopyEntity serializes an entity
 * and writes it to the clipboard. RefreshClipboard parses the clipboard back only when its text is
 * non-empty and differs from the last stored text. CopiedMapEntity refreshes on every read and
 * returns the last entity that parsed, which may be older than the current clipboard text.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest
{
    public class ClipboardEntityCache
    {
        private IJsonSerializer _jsonSerializer;
        /// <summary>
        /// Null until the first CopyEntity call or successful parse.
        /// </summary>
        private MapEntityFormat _cachedEntity;

        public ClipboardEntityCache(IJsonSerializer jsonSerializer)
        {
            _jsonSerializer = jsonSerializer;
        }

        public string CopiedEntityString { get; private set; }
        public MapEntityFormat CopiedMapEntity
        {
            get
            {
                RefreshClipboard();

                return _cachedEntity;
            }
        }

        public bool RefreshClipboard()
        {
            bool result = false;
            // Comparing with CopiedEntityString avoids reparsing text this cache already wrote or
            // parsed.
            if (CopiedEntityString != GUIUtility.systemCopyBuffer && !string.IsNullOrEmpty(GUIUtility.systemCopyBuffer))
            {
                try
                {
                    string copiedEntity = GUIUtility.systemCopyBuffer;
                    MapEntityFormat deserializedEntity = this._jsonSerializer.FromJson<MapEntityFormat>(copiedEntity);
                    // A null result is turned into an exception so it takes the same path as
                    // invalid JSON and leaves the old cache in place.
                    _cachedEntity = deserializedEntity ?? throw new System.InvalidOperationException();
                    // Stored only after a successful parse, so the same non-entity text is parsed
                    // again on every later refresh.
                    CopiedEntityString = copiedEntity;
                    result = true;
                }
                catch (System.Exception)
                {
                    // Ignore, simply means the clipboard buffer does not contain a map-entity format
                }
            }

            // True only when a new entity was parsed; an unchanged or empty clipboard also gives
            // false.
            return result;
        }

        public void CopyEntity(MapEntityFormat entity)
        {
            this._cachedEntity = entity;
            // The clipboard then holds exactly CopiedEntityString, so the next refresh sees no
            // change and skips parsing.
            CopiedEntityString = this._jsonSerializer.ToJson(entity);
            GUIUtility.systemCopyBuffer = CopiedEntityString;
        }
    }
}

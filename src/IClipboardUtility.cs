/*
 * Clipboard for map entities, lists and arbitrary objects, with a change callback; getters take
 * createNewCopy, defaulting to false, to ask for a fresh copy.
 */
using System;
using System.Collections;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest
{
    public interface IClipboardUtility
    {
        Action OnClipboardChanged { get; set; }
        MapEntityFormat CopiedMapEntity { get; }
        string ClipboardEntityString { get; }
        void CopyEntity(MapEntityFormat entity);
        IList GetCopiedList(bool createNewCopy = false);
        void CopyList(IList list);
        void CopyObject(object objectToCopy);
        object GetCopiedGenericObject(bool createNewCopy = false);
    }
}

/*
 * Keeps three clipboard caches in step with the system clipboard text in
 * GUIUtility.systemCopyBuffer: one for map entities, one for lists and one for arbitrary objects.
 * Copying serializes a value, stores both the live value and its text, and writes the text to the
 * system clipboard. Reading refreshes first: new clipboard text is deserialized, and the last
 * value that parsed is kept. ClipboardUtility owns the three caches and polls the clipboard every
 * half second from Tick. It raises OnClipboardChanged when a refresh or an entity copy changes a
 * cache.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Map;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Scripting;
using Zenject;

namespace SongsOfConquest
{
    /// <summary>
    /// Pairs one live object with the clipboard text it was copied as or parsed from, so repeated
    /// reads skip deserializing when the clipboard has not changed.
    /// </summary>
    public class ClipboardGenericObjectCache
    {
        private IObjectSerializer _jsonSerializer;
        /// <summary>
        /// Last object copied here or parsed from the clipboard; it is kept when a later parse
        /// fails.
        /// </summary>
        private object _cachedObject;
        private IObjectSerializer _objectSerializer;

        public ClipboardGenericObjectCache(IObjectSerializer objectSerializer)
        {
            _objectSerializer = objectSerializer;
        }

        /// <summary>
        /// Text matching _cachedObject; refreshing compares it with the system clipboard to decide
        /// whether to parse again.
        /// </summary>
        public string CopiedObjectString { get; private set; }

        /// <summary>
        /// With createNewCopy, CopiedObjectString is deserialized again, so the caller gets its own
        /// instance instead of the shared cached one; the result is null if that parse fails.
        /// </summary>
        public object GetCopiedObject(bool createNewCopy)
        {
            RefreshClipboard();
            if (createNewCopy)
            {
                return GenerateNewCopyOfObject(CopiedObjectString);
            }

            return _cachedObject;
        }

        public bool RefreshClipboard()
        {
            bool updatedCache = false;
            // Only clipboard text that is non-empty and differs from the last accepted text is
            // parsed. CopiedObjectString changes only on success, so text that fails to parse is
            // tried again on every refresh.
            if (CopiedObjectString != GUIUtility.systemCopyBuffer &&
                !string.IsNullOrEmpty(GUIUtility.systemCopyBuffer))
            {
                try
                {
                    // Try deserializing the new object
                    string actualClipboardString = GUIUtility.systemCopyBuffer;
                    object newCachedObject = GenerateNewCopyOfObject(actualClipboardString);
                    // GenerateNewCopyOfObject reports failure as null; throwing here jumps to the
                    // catch, which keeps both the previous object and its string.
                    _cachedObject = newCachedObject ?? throw new InvalidOperationException();

                    CopiedObjectString = actualClipboardString;

                    updatedCache = true;
                }
                catch (Exception)
                {
                }
            }

            return updatedCache;
        }

        public void CopyObject(object objectToCopy)
        {
            // The string is stored before the clipboard write, so the next refresh sees equal text
            // and keeps this exact instance rather than a deserialized copy.
            _cachedObject = objectToCopy;
            CopiedObjectString = _objectSerializer.Serialize(objectToCopy);
            GUIUtility.systemCopyBuffer = CopiedObjectString;
        }


        /// <summary>
        /// Any exception and any null result both come back as null, so callers only need to check
        /// for null.
        /// </summary>
        private object GenerateNewCopyOfObject(string clipboardString)
        {
            object generatedObjectCopy = null;
            try
            {
                // Try deserializing the new object
                generatedObjectCopy = _objectSerializer.Deserialize<object>(clipboardString);
                generatedObjectCopy = generatedObjectCopy ?? throw new InvalidOperationException();
            }
            catch (Exception)
            {
            }

            return generatedObjectCopy;
        }
    }

    /// <summary>
    /// Same scheme as ClipboardGenericObjectCache, except the clipboard text must deserialize to an
    /// IList.
    /// </summary>
    public class ClipboardListCache
    {
        private IObjectSerializer _jsonSerializer;
        private IList _cachedList;
        private IObjectSerializer _objectSerializer;

        public ClipboardListCache(IObjectSerializer objectSerializer)
        {
            _objectSerializer = objectSerializer;
        }

        public string CopiedListString { get; private set; }

        /// <summary>
        /// createNewCopy returns a freshly deserialized list that the caller may modify without
        /// touching the cached one.
        /// </summary>
        public IList GetCopiedList(bool createNewCopy)
        {
            RefreshClipboard();
            if (createNewCopy)
            {
                return GenerateNewCopyOfList(CopiedListString);
            }

            return _cachedList;
        }

        public bool RefreshClipboard()
        {
            bool updatedCache = false;
            if (CopiedListString != GUIUtility.systemCopyBuffer &&
                !string.IsNullOrEmpty(GUIUtility.systemCopyBuffer))
            {
                try
                {
                    // Try deserializing the new list
                    string actualClipboardString = GUIUtility.systemCopyBuffer;
                    IList newCachedLiset = GenerateNewCopyOfList(actualClipboardString);
                    // A null from GenerateNewCopyOfList becomes an exception so the catch keeps
                    // the previous list and CopiedListString.
                    _cachedList = newCachedLiset ?? throw new InvalidOperationException();

                    CopiedListString = actualClipboardString;

                    updatedCache = true;
                }
                catch (Exception)
                {
                }
            }

            return updatedCache;
        }

        public void CopyList(IList list)
        {
            _cachedList = list;
            CopiedListString = _objectSerializer.Serialize(list);
            GUIUtility.systemCopyBuffer = CopiedListString;
        }


        private IList GenerateNewCopyOfList(string clipboardString)
        {
            IList generatedListCopy = null;
            try
            {
                // Try deserializing the new list
                IList listObject = _objectSerializer.Deserialize<IList>(clipboardString);
                generatedListCopy = listObject ?? throw new InvalidOperationException();
            }
            catch (Exception)
            {
            }

            return generatedListCopy;
        }
    }

    /// <summary>
    /// Single entry point over the entity, list and object caches; it also owns the clipboard
    /// polling.
    /// </summary>
    public class ClipboardUtility : IClipboardUtility, ITickable
    {
        public Action OnClipboardChanged { get; set; }

        public MapEntityFormat CopiedMapEntity
        {
            get
            {
                // Reading the property runs a refresh first, which may raise OnClipboardChanged
                // before the value is returned.
                RefreshClipboard();
                return _mapEntityCache.CopiedMapEntity;
            }
        }

        private void RefreshClipboard()
        {
            // The || short-circuits: once one cache reports an update, the caches after it are not
            // refreshed in this call. The event fires at most once per call.
            bool updatedCache = _mapEntityCache.RefreshClipboard() || _clipboardListCache.RefreshClipboard() || _clipboardGenericObjectCache.RefreshClipboard();
      
            if (updatedCache)
            {
                OnClipboardChanged.SafeInvoke();
            }
        }

        /// <summary>
        /// Returns the entity cache's text without refreshing.
        /// </summary>
        public string ClipboardEntityString => _mapEntityCache.CopiedEntityString;

        private ClipboardEntityCache _mapEntityCache;

        [PreserveAttribute]
        public ClipboardUtility(IJsonSerializer jsonSerializer, IObjectSerializer objectSerializer)
        {
            _mapEntityCache = new ClipboardEntityCache(jsonSerializer);
            _clipboardListCache = new ClipboardListCache(objectSerializer);
            _clipboardGenericObjectCache = new ClipboardGenericObjectCache(objectSerializer);
        }

        public void CopyEntity(MapEntityFormat entity)
        {
            _mapEntityCache.CopyEntity(entity);
            // Raised here because copying changes the entity cache without passing through
            // RefreshClipboard.
            OnClipboardChanged.SafeInvoke();
        }

        public IList GetCopiedList(bool createNewCopy = false)
        {
            return _clipboardListCache.GetCopiedList(createNewCopy);
        }

        public string ClipboardListString => _clipboardListCache.CopiedListString;

        public void CopyList(IList list)
        {
            _clipboardListCache.CopyList(list);
        }

        public void CopyObject(object objectToCopy)
        {
            _clipboardGenericObjectCache.CopyObject(objectToCopy);
        }

        public object GetCopiedGenericObject(bool createNewCopy = false)
        {
            return _clipboardGenericObjectCache.GetCopiedObject(createNewCopy);
        }

        /// <summary>
        /// Polls at most once per _timeBetweenRefreshChecks seconds and refreshes only when the
        /// clipboard text differs from the last polled text. The timer is reset to the full
        /// interval rather than carried over, so a long frame does not cause catch-up checks.
        /// </summary>
        public void Tick()
        {
            _refreshTimer -= Time.deltaTime;
            if (_refreshTimer <= 0f)
            {
                string actualClipboardString = GUIUtility.systemCopyBuffer;
                if (actualClipboardString != _previousActualClipboardString)
                {
                    _previousActualClipboardString = actualClipboardString;
                    RefreshClipboard();
                }

                _refreshTimer = _timeBetweenRefreshChecks;
            }
        }

        const float _timeBetweenRefreshChecks = 0.5f;
        private string _previousActualClipboardString;
        /// <summary>
        /// Starts at the full interval, so the first poll happens half a second after ticking
        /// begins.
        /// </summary>
        private float _refreshTimer = _timeBetweenRefreshChecks;
        private ClipboardListCache _clipboardListCache;
        private ClipboardGenericObjectCache _clipboardGenericObjectCache;
    }
}

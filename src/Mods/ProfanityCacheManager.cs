/*
 * Masks profanity in user-made map text and mod language files through the platform manager, and
 * keeps the masked results as small cache files so later loads can swap text in without asking the
 * platform again. Map filtering is queued by QueueForProfanityFiltering and run one map at a time
 * by a loop started in Initialize. That run collects metadata strings, flagged component fields
 * and random-event keys, sends them for masking and writes only the changed pairs to a cache named
 * by a hash of the map path. ApplyProfanityFilter later reads that cache and overwrites the loaded
 * map's text in place. Language files are filtered lazily on apply, and their cache is rebuilt
 * when its language code or mod version no longer matches. The filtering and checking methods skip
 * their work, or report a map as filtered, on platforms where filtering is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Dialogue;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;using UnityEngine.Pool;
using Zenject;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Mods
{
    /// <summary>
    /// Initialize must run before queued maps are processed, since it creates the cancellation
    /// source and starts the polling loop; Dispose stops that loop.
    /// </summary>
    public class ProfanityCacheManager : IProfanityCacheManager, IInitializable, IDisposable
    {
        /// <summary>
        /// Serialized form of a map's cache file. Text fields stay null unless masking changed
        /// them, and ApplyProfanityFilter reads null or blank as keeping the map's own text.
        /// </summary>
        [Serializable]
        private class FilteredMapData
        {
            /// <summary>
            /// Truncated to ModVersionMaxLength before storing, and compared with an equally
            /// truncated version in IsMapFiltered.
            /// </summary>
            public string ModVersion;
            
            public string Name;
            public string Description;
            public string CustomWinText;
            public string CustomLoseText;
            /// <summary>
            /// Indexed by team number, so slot 3 holds the masked forced name of team 3; teams
            /// outside 0 to 7 are not stored.
            /// </summary>
            public string[] ForcedTeamNames = new string[8];
            /// <summary>
            /// Ids of map entities that own at least one masked field value; applying skips every
            /// entity whose Id is absent.
            /// </summary>
            public ushort[] FilteredMETypes = Array.Empty<ushort>();
            /// <summary>
            /// Pairs of original and masked text found in entity fields, applied as substring
            /// replacements.
            /// </summary>
            public FilteredValue[] FilteredFieldValues = Array.Empty<FilteredValue>();
            /// <summary>
            /// Pairs for random-event keys, applied only on exact key matches.
            /// </summary>
            public FilteredValue[] RandomEvents = Array.Empty<FilteredValue>();
        }

        [Serializable]
        private class FilteredValue
        {
            /// <summary>
            /// OV holds the text as it was sent for masking, FV the text the platform returned.
            /// </summary>
            public string OV;
            public string FV;
        }

        /// <summary>
        /// Cache file for one language file of a mod; it stores only the keys whose text was
        /// changed.
        /// </summary>
        [Serializable]
        private class FilteredLanguageFile
        {
            public string ModVersion;
            public string LangCode;
            public FilteredLanguageKey[] FilteredKeys = Array.Empty<FilteredLanguageKey>();
        }

        [Serializable]
        private class FilteredLanguageKey
        {
            /// <summary>
            /// K is the language key, FV its masked value.
            /// </summary>
            public string K;
            public string FV;
        }

        /// <summary>
        /// Cache files live under these folders and are named by a hash of the source path plus the
        /// pfc ending, for example Profanity/Maps/&lt;hash&gt;.pfc.
        /// </summary>
        private const string FolderForMapCaches = "Profanity/Maps";
        private const string FolderForLanguageFiles = "Profanity/Languages";
        private const string CacheEntryFileEnding = "pfc";
        /// <summary>
        /// Example: version "1.2.3-beta-build-0042" (21 characters) is stored and compared as
        /// "1.2.3-beta-build".
        /// </summary>
        private const int ModVersionMaxLength = 16;
        
        [Inject] private IFileSystemManager _fileSystemManager;
        [Inject] private IObjectSerializer _objectSerializer;
        [Inject] private IPlatformManager _platformManager;
        [Inject] private PlatformInformation _platformInformation;
        
        /// <summary>
        /// Maps waiting for filtering; filled by QueueForProfanityFiltering and drained one entry
        /// per loop pass.
        /// </summary>
        private Queue<(FileSystemPath mapPath, MapFormat map, string modVersion)> _filterMapQueue = new();
        private CancellationTokenSource _ctsOnDispose;
        /// <summary>
        /// Cached so ShouldFieldBeFiltered can compare attribute types against it for each field.
        /// </summary>
        private Type _profanityFilterAttributeType;

        public void Initialize()
        {
            _profanityFilterAttributeType = typeof(ProfanityFilteredAttribute);
            _ctsOnDispose = new CancellationTokenSource();
            // Forget runs the loop without awaiting it; the loop keeps going until Dispose cancels
            // the token.
            EndlesslyCheckWorkQueue(_ctsOnDispose.Token).Forget();
        }

        public void Dispose()
        {
            // Null-conditional, so Dispose before Initialize does not throw.
            _ctsOnDispose?.Cancel();
        }

        /// <summary>
        /// Filtering runs only on Windows, Linux or Mac, and only when the platform manager also
        /// reports the GenerationAssist feature; both must hold.
        /// </summary>
        public bool ShouldFilterProfanitiesOnThisPlatform()
        {
            return (PlatformMask.Windows | PlatformMask.Linux | PlatformMask.Mac).Includes(_platformInformation.Platform) 
                   && _platformManager.SupportsFeature(PlatformFeature.GenerationAssist);
        }
        
        /// <summary>
        /// Waits one frame per pass, then takes at most one queued map and awaits its full
        /// filtering before the next pass, so maps are filtered strictly one after another.
        /// Cancellation ends the loop.
        /// </summary>
        private async UniTaskVoid EndlesslyCheckWorkQueue(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await UniTask.NextFrame(_ctsOnDispose.Token);
                if (_filterMapQueue.TryDequeue(out var data))
                    await FilterMap(data.mapPath, data.map, data.modVersion, cancellationToken);
            }   
        }

        /// <summary>
        /// Resolves an absolute path into the file system's own path type and throws
        /// ArgumentException when that fails, before the platform check runs.
        /// </summary>
        public UniTask<bool> IsMapFiltered(string absolutePath, CancellationToken cancellationToken)
        {
            if (!_fileSystemManager.TryGetFileSystemPath(absolutePath, out var mapPath))
                throw new ArgumentException($"Failed to map absolute path {absolutePath} to a file system path");
            return IsMapFiltered(mapPath, cancellationToken);
        }

        /// <summary>
        /// Checks only that a cache file exists, not which mod version produced it. Where filtering
        /// is off it returns true without any file access, so callers treat such maps as ready.
        /// </summary>
        public UniTask<bool> IsMapFiltered(FileSystemPath mapPath, CancellationToken cancellationToken)
        {
            if (!ShouldFilterProfanitiesOnThisPlatform())
                return UniTask.FromResult(true);
            
            var cachePath = GetFilteredMapDataPath(mapPath);
            return _fileSystemManager.Exists(cachePath, cancellationToken);
        }

        /// <summary>
        /// Stricter check: the cache must load and its stored version must equal modVersion after
        /// the same 16-character truncation that FilterMap uses. A missing, empty or unreadable
        /// cache gives false.
        /// </summary>
        public async UniTask<bool> IsMapFiltered(FileSystemPath mapPath, string modVersion, CancellationToken cancellationToken)
        {
            if (!ShouldFilterProfanitiesOnThisPlatform())
                return true;

            var profanityFilterCache = await GetProfanityFilterCache(mapPath, cancellationToken);
            if (modVersion.Length > ModVersionMaxLength)
                modVersion = modVersion.Substring(0, ModVersionMaxLength);
            return profanityFilterCache != null && profanityFilterCache.ModVersion == modVersion;
        }

        /// <summary>
        /// Returns null when no cache exists. An empty or unreadable cache file is deleted before
        /// returning null, so it is not read again.
        /// </summary>
        private async UniTask<FilteredMapData> GetProfanityFilterCache(FileSystemPath mapPath, CancellationToken cancellationToken)
        {
            var cachePath = GetFilteredMapDataPath(mapPath);
            if (!await _fileSystemManager.Exists(cachePath, cancellationToken))
                return null;

            try
            {
                var fileContent = await _fileSystemManager.LoadText(cachePath, cancellationToken: cancellationToken);
                if (string.IsNullOrWhiteSpace(fileContent))
                {
                    Debug.LogError($"Loaded cache for profanity filtererd map {mapPath} was empty, will be deleted");
                    await DeleteProfanityFilterCache(mapPath);
                    return null;
                }

                return _objectSerializer.Deserialize<FilteredMapData>(fileContent);
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception when trying to load cache for profanity filtered map {mapPath}, will try to delete existing file: {e.Message}");
                await DeleteProfanityFilterCache(mapPath);
                return null;
            }
        }

        /// <summary>
        /// Overwrites the loaded map's text in place from its cache; with no cache the map is left
        /// untouched. Blank cached strings are skipped, so only texts that masking changed are
        /// replaced.
        /// </summary>
        public async UniTask ApplyProfanityFilter(FileSystemPath mapPath, MapFormat map, CancellationToken cancellationToken)
        {
            if (!ShouldFilterProfanitiesOnThisPlatform())
                return;
            var cachedLanguageEntries = await GetProfanityFilterCache(mapPath, cancellationToken);
            if (cachedLanguageEntries == null)
                return;

            if (!string.IsNullOrWhiteSpace(cachedLanguageEntries.Name))
                map.Metadata.Name = cachedLanguageEntries.Name;
            if (!string.IsNullOrWhiteSpace(cachedLanguageEntries.Description))
                map.Metadata.Description = cachedLanguageEntries.Description;
            if (!string.IsNullOrWhiteSpace(cachedLanguageEntries.CustomWinText))
                map.Metadata.CustomWinText = cachedLanguageEntries.CustomWinText;
            if (!string.IsNullOrWhiteSpace(cachedLanguageEntries.CustomLoseText))
                map.Metadata.CustomLoseText = cachedLanguageEntries.CustomLoseText;
            // For each team slot with a cached name, the first forced name of that team gets it.
            // Example: with ForcedTeamNames[2] set and team 2 at index 5 of ForcedNames, only the
            // name at index 5 is replaced.
            for (int i = 0; i < 8; i++)
            {
                if (!string.IsNullOrWhiteSpace(cachedLanguageEntries.ForcedTeamNames[i]))
                {
                    for (int index = 0; index < map.Metadata.ForcedNames.Length; index++)
                    {
                        if (map.Metadata.ForcedNames[index].Team == i)
                        {
                            map.Metadata.ForcedNames[index].Name = cachedLanguageEntries.ForcedTeamNames[i];
                            break;
                        }
                    }
                }
            }
            
            ApplyProfanityFilterToMapEntities(map, cachedLanguageEntries);
            ApplyProfanityFilterToRandomEvents(map, cachedLanguageEntries);
        }

        /// <summary>
        /// Finds flagged fields on entities listed in FilteredMETypes and rewrites their stored
        /// text by replacing each original substring with its masked form. Every cached pair is
        /// tried on every such field in cache order, so a value cached for one entity is also
        /// replaced where it appears on another listed entity.
        /// </summary>
        private void ApplyProfanityFilterToMapEntities(MapFormat map, FilteredMapData cache)
        {
            if (cache.FilteredFieldValues.Length == 0)
                return; // no filtered entries

            foreach (var mapEntity in map.Contents.MapEntities)
            {
                bool includeEntity = false;
                // Linear search over the cached Ids; an entity is patched only when its Id was
                // recorded when the cache was built.
                for (int i = 0; i < cache.FilteredMETypes.Length; i++)
                {
                    if (mapEntity.Id == cache.FilteredMETypes[i])
                    {
                        includeEntity = true;
                        break;
                    }
                }
                
                if (!includeEntity)
                    continue; // map entity doesn't have no filtered values
                
                foreach (var component in mapEntity.Components)
                {
                    // Components whose identifier does not resolve to a loaded type are skipped,
                    // the same rule FilterMapEntityFields used when collecting.
                    var type = Type.GetType(component.Identifier);
                    if (type == null)
                        continue;
                    
                    foreach (var field in component.Fields)
                    {
                        if (ShouldFieldBeFiltered(field, type))
                        {
                            for (int i = 0; i < cache.FilteredFieldValues.Length; i++)
                            {
                                var fieldValueToFilter = cache.FilteredFieldValues[i];
                                // The replacement runs on the raw stored field value, not on the
                                // deserialized string, so the masked text lands inside whatever
                                // serialized form the field holds. Both texts are escaped as the
                                // serialized form escapes them, without their enclosing quotes.
                                var originalValue = JsonConvert.ToString(fieldValueToFilter.OV);
                                var filteredValue = JsonConvert.ToString(fieldValueToFilter.FV);
                                // Example: for OV equal to say "hi", JsonConvert.ToString returns
                                // "say \"hi\"" with outer quotes; Substring(1, Length - 2) drops
                                // those two characters and leaves say \"hi\", which is how the
                                // text appears inside the stored field.
                                field.Value = field.Value.Replace(originalValue.Substring(1, originalValue.Length - 2), filteredValue.Substring(1, filteredValue.Length - 2));
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Compares each random event's three keys with every cached pair and replaces exact
        /// matches only, leaving partial matches alone. Returns early when either side is empty.
        /// </summary>
        private void ApplyProfanityFilterToRandomEvents(MapFormat map, FilteredMapData cache)
        {
            if (map.Metadata.CustomRandomEvents.Count == 0 || cache.RandomEvents.Length == 0)
                return; // no need to filter

            foreach (var randomEvent in map.Metadata.CustomRandomEvents)
            {
                foreach (var filteredValue in cache.RandomEvents)
                {
                    if (randomEvent.NameKey == filteredValue.OV)
                        randomEvent.NameKey = filteredValue.FV;
                    if (randomEvent.DescriptionKey == filteredValue.OV)
                        randomEvent.DescriptionKey = filteredValue.FV;
                    if (randomEvent.EventChainNameKey == filteredValue.OV)
                        randomEvent.EventChainNameKey = filteredValue.FV;
                }
            }
        }

        /// <summary>
        /// Only enqueues; the map is read when it is dequeued on a later frame, not now, so edits
        /// made in between are what gets filtered. Nothing is queued where filtering is off.
        /// </summary>
        public void QueueForProfanityFiltering(FileSystemPath mapPath, MapFormat map, string modVersion)
        {
            if (ShouldFilterProfanitiesOnThisPlatform())
                _filterMapQueue.Enqueue((mapPath, map, modVersion));
        }

        /// <summary>
        /// Deletes the old cache first, so if masking fails partway no stale cache remains and
        /// IsMapFiltered reports false. Builds one FilteredMapData from three masking passes
        /// (metadata, entity fields, random events) and writes it only when all of them succeed. A
        /// platform error in any pass is logged and leaves no cache, and a failed write is logged
        /// rather than rethrown.
        /// </summary>
        private async UniTask FilterMap(FileSystemPath mapPath, MapFormat map, string modVersion, CancellationToken cancellationToken)
        {
            Debug.Log($"Starting to filter {mapPath} version {modVersion} for profanities");
            await DeleteProfanityFilterCache(mapPath);
            
            if (modVersion.Length > ModVersionMaxLength)
                modVersion = modVersion.Substring(0, ModVersionMaxLength);
            
            var filteredData = new FilteredMapData { ModVersion = modVersion };
            // Pooled lists are cleared and returned when each using block ends, so results are
            // copied into filteredData before leaving them.
            using (var scope = CollectionPool<List<MaskProfanityResult>, MaskProfanityResult>.Get(out var filteredStrings))
            {
                using (var _ = CollectionPool<List<string>, string>.Get(out var valuesForFiltering))
                {
                    // Blank, integer-only and excluded strings are not sent, and their slots in
                    // filteredData stay null.
                    if (ShouldValueBeFiltered(map.Metadata.Name))
                        valuesForFiltering.Add(map.Metadata.Name);
                    if (ShouldValueBeFiltered(map.Metadata.Description))
                        valuesForFiltering.Add(map.Metadata.Description);
                    if (ShouldValueBeFiltered(map.Metadata.CustomWinText))
                        valuesForFiltering.Add(map.Metadata.CustomWinText);
                    if (ShouldValueBeFiltered(map.Metadata.CustomLoseText))
                        valuesForFiltering.Add(map.Metadata.CustomLoseText);
                    foreach (var forcedMapName in map.Metadata.ForcedNames)
                    {
                        if (ShouldValueBeFiltered(forcedMapName.Name))
                            valuesForFiltering.Add(forcedMapName.Name);
                    }

                    try
                    {
                        await _platformManager.MaskProfanity(valuesForFiltering, new MaskProfanityParameters(), filteredStrings, cancellationToken);
                    }
                    catch (PlatformErrorException exception)
                    {
                        Debug.LogError($"Exception when trying to mask metadata of map {map.Metadata.Name} for profanities: {exception.Error}");
                        return;
                    }

                    // Results are matched back to their source by comparing the original text with
                    // each field in turn: name, description, win text, lose text, then forced
                    // names. Results that were not changed are ignored.
                    foreach (var filteredString in filteredStrings)
                    {
                        if (filteredString.WasFiltered)
                        {
                            if (filteredString.OriginalString == map.Metadata.Name)
                                filteredData.Name = filteredString.ResultString;
                            else if (filteredString.OriginalString == map.Metadata.Description)
                                filteredData.Description = filteredString.ResultString;
                            else if (filteredString.OriginalString == map.Metadata.CustomWinText)
                                filteredData.CustomWinText = filteredString.ResultString;
                            else if (filteredString.OriginalString == map.Metadata.CustomLoseText)
                                filteredData.CustomLoseText = filteredString.ResultString;
                            else
                            {
                                // Forced names are stored by team number, the same way applying
                                // reads the array.
                                for (int f = 0; f < map.Metadata.ForcedNames.Length; f++)
                                {
                                    // The first forced name with this text decides the team slot;
                                    // teams outside the 8-slot array are dropped.
                                    if (filteredString.OriginalString == map.Metadata.ForcedNames[f].Name)
                                    {
                                        var team = map.Metadata.ForcedNames[f].Team;
                                        if (team >= 0 && team < filteredData.ForcedTeamNames.Length)
                                            filteredData.ForcedTeamNames[team] = filteredString.ResultString;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                } // valuesForFiltering returned to pool

                // Both calls can throw PlatformErrorException from the platform manager, and
                // either one aborts the whole run without writing a cache.
                try
                {
                    var filteredFieldValues = await FilterMapEntityFields(map, cancellationToken);
                    filteredData.FilteredFieldValues = filteredFieldValues.filteredValues;
                    filteredData.FilteredMETypes = filteredFieldValues.affectedTypes;
                    filteredData.RandomEvents = await FilterRandomEvents(map, cancellationToken);
                }
                catch (PlatformErrorException exception)
                {
                    Debug.LogError($"Exception when trying to mask map {map.Metadata.Name} for profanities: {exception.Error}");
                    return;
                }
                
                var serializedFilteredData = _objectSerializer.Serialize(filteredData);

                try
                {
                    await _fileSystemManager.WriteText(GetFilteredMapDataPath(mapPath), serializedFilteredData, cancellationToken: cancellationToken);
                }
                catch (PlatformErrorException exception)
                {
                    Debug.LogError($"Platform error when trying to store profanity cache for {map.Metadata.Name}: {exception.Error}");
                }
            }
        }

        /// <summary>
        /// Collects the text inside every flagged, overridden field of every entity, tagged with
        /// the entity's Id, and masks the distinct texts in one call. Returns the changed pairs
        /// plus the set of entity Ids whose text changed. When nothing qualifies it returns two
        /// empty arrays without a platform call.
        /// </summary>
        private async UniTask<(FilteredValue[] filteredValues, ushort[] affectedTypes)> FilterMapEntityFields(MapFormat map, CancellationToken cancellationToken)
        {
            using (var _ = CollectionPool<List<ValueToFilter>, ValueToFilter>.Get(out var valuesToFilter))
            {
                foreach (var mapEntity in map.Contents.MapEntities)
                {
                    foreach (var component in mapEntity.Components)
                    {
                        var type = Type.GetType(component.Identifier);
                        if (type == null)
                            continue;
                        
                        foreach (var field in component.Fields)
                        {
                            if (ShouldFieldBeFiltered(field, type))
                            {
                                // The stored value is tried as a plain string, then a list of
                                // TriggerData, one CommanderTriggerData and a list of
                                // CommanderTriggerData, in that order. The first non-null result
                                // decides how texts are pulled out, and the remaining forms are
                                // not tried.
                                var fieldValueAsString = _objectSerializer.Deserialize<string>(field.Value);
                                if (fieldValueAsString != null)
                                {
                                    MaybeAddForFiltering(fieldValueAsString, mapEntity.Id, valuesToFilter);
                                    continue;
                                }
                                
                                var fieldValueAsTriggerData = _objectSerializer.Deserialize<List<TriggerData>>(field.Value);
                                if (fieldValueAsTriggerData != null)
                                {
                                    FindFieldsForFilteringInTriggerData(fieldValueAsTriggerData, mapEntity.Id, valuesToFilter);
                                    continue;
                                }
                                
                                var fieldValueAsCommanderTriggerData = _objectSerializer.Deserialize<CommanderTriggerData>(field.Value);
                                if (fieldValueAsCommanderTriggerData != null)
                                {
                                    FindFieldsForFilteringInTriggerData(fieldValueAsCommanderTriggerData.TriggerData, mapEntity.Id, valuesToFilter);
                                    continue;
                                }
                                
                                var fieldValueAsCommanderTriggerDatas = _objectSerializer.Deserialize<List<CommanderTriggerData>>(field.Value);
                                if (fieldValueAsCommanderTriggerDatas != null)
                                {
                                    foreach (var ctd in fieldValueAsCommanderTriggerDatas)
                                        FindFieldsForFilteringInTriggerData(ctd?.TriggerData, mapEntity.Id, valuesToFilter);
                                    continue;
                                }
                            }
                        }
                    }
                }

                if (valuesToFilter.Count == 0)
                    return (Array.Empty<FilteredValue>(), Array.Empty<ushort>());

                using (var scope = CollectionPool<List<MaskProfanityResult>, MaskProfanityResult>.Get(out var filteredStrings))
                {
                    // Distinct sends each text once even when several entities share it; the
                    // per-entity tagging stays in valuesToFilter for the Id lookup below.
                    var valuesForFiltering = valuesToFilter.Select(stf => stf.Value).Distinct();
                    await _platformManager.MaskProfanity(valuesForFiltering, new MaskProfanityParameters(), filteredStrings, cancellationToken);

                    using (var scope2 = CollectionPool<List<FilteredValue>, FilteredValue>.Get(out var filteredValues))
                    {
                        var filteredValueTypes = new HashSet<ushort>();
                        
                        for (int i = 0; i < filteredStrings.Count; i++)
                        {
                            var filteredString = filteredStrings[i];
                            
                            if (filteredString.WasFiltered)
                            {
                                filteredValues.Add(
                                    new FilteredValue
                                    {
                                        OV = filteredString.OriginalString,
                                        FV = filteredString.ResultString
                                    });

                                // Every entry with this original text adds its entity Id, so a
                                // shared text marks all entities that hold it, and the HashSet
                                // keeps each Id once. Example: the same masked text on entities 4
                                // and 9 yields affectedTypes {4, 9}.
                                for (int j = 0; j < valuesToFilter.Count; j++)
                                {
                                    if (valuesToFilter[j].Value == filteredString.OriginalString)
                                    {
                                        filteredValueTypes.Add(valuesToFilter[j].MapEntityType);
                                    }
                                }
                            }
                        }
                        // Arrays are copied out here because the pooled lists are cleared once
                        // their using blocks end.
                        return (filteredValues.ToArray(), filteredValueTypes.ToArray());
                    } // filteredValues returned to pool
                }
            } // value to filter returned to pool
        }

        /// <summary>
        /// Accepts null, since a deserialized CommanderTriggerData may carry no trigger data.
        /// </summary>
        private void FindFieldsForFilteringInTriggerData(IEnumerable<TriggerData> triggerData, ushort mapEntityId, List<ValueToFilter> valuesForFiltering)
        {
            if (triggerData == null)
                return;

            foreach (var td in triggerData)
                FindFieldsForFilteringInTriggerData(td, mapEntityId, valuesForFiltering);
        }
        
        /// <summary>
        /// Gathers the texts of one trigger: message header and body, game-over text, story
        /// objective name, each dialogue entry's header and message, and the story objective names
        /// of its rewards. Null parts at any level are skipped through the null-conditional chains
        /// and the blank check in MaybeAddForFiltering.
        /// </summary>
        private void FindFieldsForFilteringInTriggerData(TriggerData triggerData, ushort mapEntityId, List<ValueToFilter> valuesForFiltering)
        {
            if (triggerData == null)
                return;
            
            MaybeAddForFiltering(triggerData.MessageData?.Header, mapEntityId, valuesForFiltering);
            MaybeAddForFiltering(triggerData.MessageData?.Message, mapEntityId, valuesForFiltering);
            MaybeAddForFiltering(triggerData.GameOver?.text, mapEntityId, valuesForFiltering);
            MaybeAddForFiltering(triggerData.StoryObjective?.DisplayName, mapEntityId, valuesForFiltering);
            
            var dialogueEntries = triggerData.DialogueDefinition?.Entries;
            if (dialogueEntries != null)
            {
                foreach (var de in dialogueEntries)
                {
                    MaybeAddForFiltering(de?.Header, mapEntityId, valuesForFiltering);
                    MaybeAddForFiltering(de?.Message, mapEntityId, valuesForFiltering); 
                }
            }

            var rewardDataList = triggerData.Reward?.RewardDataList;
            if (rewardDataList != null)
            {
                foreach (RuntimeRewardData rd in rewardDataList)
                {
                    MaybeAddForFiltering(rd?.StoryObjective?.DisplayName, mapEntityId, valuesForFiltering);
                }
            }
        }
        
        /// <summary>
        /// Masks the distinct name, description and chain-name keys of all custom random events and
        /// returns only the changed pairs. With no events or no qualifying keys it returns an empty
        /// array without a platform call. No entity Ids are tracked, because applying matches keys
        /// across all events.
        /// </summary>
        private async UniTask<FilteredValue[]> FilterRandomEvents(MapFormat map, CancellationToken cancellationToken)
        {
            var customRandomEvents = map.Metadata.CustomRandomEvents;
            if (customRandomEvents == null || customRandomEvents.Count == 0)
                return Array.Empty<FilteredValue>();
            
            using (var _ = CollectionPool<List<string>, string>.Get(out var valuesForFiltering))
            {
                foreach (var randomEvent in map.Metadata.CustomRandomEvents)
                {
                    MaybeAddForFiltering(randomEvent.NameKey, valuesForFiltering);
                    MaybeAddForFiltering(randomEvent.DescriptionKey, valuesForFiltering);
                    MaybeAddForFiltering(randomEvent.EventChainNameKey, valuesForFiltering);
                }
                
                if (valuesForFiltering.Count == 0)
                    return Array.Empty<FilteredValue>();
                
                using (var scope = CollectionPool<List<MaskProfanityResult>, MaskProfanityResult>.Get(out var filteredStrings))
                {
                    await _platformManager.MaskProfanity(valuesForFiltering.Distinct(), new MaskProfanityParameters(), filteredStrings, cancellationToken);
                    // ToArray runs inside the pool scope, before filteredStrings is released.
                    return filteredStrings.Where(r => r.WasFiltered)
                                          .Select(r => new FilteredValue { OV = r.OriginalString, FV = r.ResultString })
                                          .ToArray();
                }
            } // valuesForFiltering returned to pool
        }
        
        /// <summary>
        /// Adds the text with the Id of the entity it came from; that Id later enters
        /// FilteredMETypes if the text is masked.
        /// </summary>
        private void MaybeAddForFiltering(string originalValue, ushort mapEntityId, List<ValueToFilter> valuesForFiltering)
        {
            if (ShouldValueBeFiltered(originalValue))
            {
                valuesForFiltering.Add(new ValueToFilter
                {
                    Value = originalValue,
                    MapEntityType = mapEntityId
                });
            }
        }
        
        private void MaybeAddForFiltering(string originalValue, List<string> valuesForFiltering)
        {
            if (ShouldValueBeFiltered(originalValue))
            {
                valuesForFiltering.Add(originalValue);
            }
        }
        
        /// <summary>
        /// One collected text with the Id of its entity; the same text may appear in several
        /// entries with different Ids.
        /// </summary>
        private struct ValueToFilter
        {
            public string Value;
            public ushort MapEntityType;
        }

        /// <summary>
        /// Uses the mod's cached language file when its language code and truncated mod version
        /// both match; otherwise it masks the entries again, writes a fresh cache and uses the new
        /// result. It then replaces, in place, the value of every cached key still present in
        /// languageEntries. A platform error while masking leaves the entries unchanged, while a
        /// failed cache write is logged and the masked values are still applied.
        /// </summary>
        public async UniTask ApplyProfanityFilter(string languageCode, Dictionary<string, string> languageEntries, FileSystemPath modPath, string fileName, string modVersion, CancellationToken cancellationToken)
        {
            if (!ShouldFilterProfanitiesOnThisPlatform())
                return;
            
            if (modVersion.Length > ModVersionMaxLength)
                modVersion = modVersion.Substring(0, ModVersionMaxLength);
            
            var filtered = await GetFilteredLanguageFile(modPath, fileName, cancellationToken);
            // Example: a cache written for version "1.0" with code "en" is discarded when "1.1" or
            // "de" is loaded, and is rebuilt below.
            if (filtered != null && (filtered.LangCode != languageCode || filtered.ModVersion != modVersion))
                filtered = null;
                
            if (filtered == null)
            {
                Debug.Log($"Filtering {modPath}/{fileName} for profanities");
                try
                {
                    filtered = await FilterLanguageFile(languageCode, languageEntries, cancellationToken);
                    filtered.ModVersion = modVersion;
                }
                catch (PlatformErrorException exception)
                {
                    Debug.LogError($"Exception when trying to mask language file {modPath}/{fileName} for profanities: {exception.Error}");
                    return;
                }

                var serialized = _objectSerializer.Serialize(filtered);
                try
                {
                    await _fileSystemManager.WriteText(GetFilteredLanguageFilePath(modPath, fileName), serialized, cancellationToken: cancellationToken);
                }
                catch (PlatformErrorException exception)
                {
                    Debug.LogError($"Platform error when trying to store profanity cache for language file {modPath}/{fileName}: {exception.Error}");
                }
            }

            // Cached keys that no longer exist in the file are ignored rather than added.
            foreach (var filteredLanguageKey in filtered.FilteredKeys)
            {
                if (languageEntries.ContainsKey(filteredLanguageKey.K))
                    languageEntries[filteredLanguageKey.K] = filteredLanguageKey.FV;
            }
        }

        /// <summary>
        /// Sends the distinct qualifying values, with the source language parsed from the code, and
        /// drops results that were not changed. Each entry is then mapped back by value: every key
        /// whose text equals a changed original gets that masked text, so two keys with the same
        /// value both receive it.
        /// </summary>
        private async UniTask<FilteredLanguageFile> FilterLanguageFile(string languageCode, Dictionary<string, string> originalEntries, CancellationToken cancellationToken)
        {
            using (var scope = CollectionPool<List<MaskProfanityResult>, MaskProfanityResult>.Get(out var filteredStrings))
            {
                await _platformManager.MaskProfanity(originalEntries.Values.Where(ShouldValueBeFiltered).Distinct(), new MaskProfanityParameters { SourceLanguage = PlatformLanguageUtility.TryParseFromISOCode(languageCode) }, filteredStrings, cancellationToken);
                filteredStrings.RemoveAll(r => r.WasFiltered == false);
                using (var _ = CollectionPool<List<FilteredLanguageKey>, FilteredLanguageKey>.Get(out var limitedFilteredResults))
                {
                    foreach (var kvp in originalEntries)
                    {
                        foreach (var filteredString in filteredStrings)
                        {
                            if (kvp.Value == filteredString.OriginalString)
                            {
                                limitedFilteredResults.Add(new FilteredLanguageKey
                                {
                                    K = kvp.Key,
                                    FV = filteredString.ResultString
                                });
                                // Stops at the first matching result for this key, so a key gets
                                // at most one masked value.
                                break;
                            }
                        }
                    }

                    return new FilteredLanguageFile
                    {
                        LangCode = languageCode,
                        FilteredKeys = limitedFilteredResults.ToArray()
                    };
                }
            }
        }

        /// <summary>
        /// Rejects null or whitespace, text that parses as an int such as "42" or "-7", and one
        /// exact greeting string; such values are never sent for masking.
        /// </summary>
        private bool ShouldValueBeFiltered(string value)
        {
            return !string.IsNullOrWhiteSpace(value) 
                   && !int.TryParse(value, out _) 
                   && value != "Hey there, stranger!";
        }

        /// <summary>
        /// Returns null for a missing, empty or unreadable cache without deleting it; the caller
        /// then rebuilds the cache and overwrites the file.
        /// </summary>
        private async UniTask<FilteredLanguageFile> GetFilteredLanguageFile(FileSystemPath modPath, string fileName, CancellationToken cancellationToken)
        {
            var cachePath = GetFilteredLanguageFilePath(modPath, fileName);
            if (!await _fileSystemManager.Exists(cachePath, cancellationToken))
                return null;

            try
            {
                var content = await _fileSystemManager.LoadText(cachePath, cancellationToken: cancellationToken);
                if (string.IsNullOrWhiteSpace(content))
                {
                    Debug.LogError($"Loaded cache for profanity filtered language file {modPath.Path}/{fileName} was null or empty");
                    return null;
                }

                return _objectSerializer.Deserialize<FilteredLanguageFile>(content);
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception when trying to load cache for profanity filtered language file {modPath.Path}/{fileName}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// A field qualifies only when the map overrides it and the component type has a field of
        /// that name carrying ProfanityFilteredAttribute. GetField with only a name finds public
        /// fields, so non-public fields never qualify.
        /// </summary>
        private bool ShouldFieldBeFiltered(MapEntityFormatComponentField field, Type parentComponentType)
        {
            if (!field.IsOverridden)
                return false;

            var fieldInfo = parentComponentType.GetField(field.Identifier);
            if (fieldInfo == null)
                return false;

            return fieldInfo.CustomAttributes.Any(a => a.AttributeType == _profanityFilterAttributeType);
        }

        /// <summary>
        /// Deletes by the hashed cache path. This has no platform check, so it runs on any
        /// platform.
        /// </summary>
        public UniTask<bool> DeleteProfanityFilterCache(FileSystemPath mapPath)
        {
            return _fileSystemManager.Delete(GetFilteredMapDataPath(mapPath), default);
        }
        
        private FileSystemPath GetFilteredMapDataPath(FileSystemPath mapPath)
        {
            // Example: a map at path p is cached as Profanity/Maps/<decimal hash of p>.pfc, and
            // the same path always gives the same file.
            return new FileSystemPath($"{FolderForMapCaches}/{GetIdentifierHash(mapPath.Path)}.{CacheEntryFileEnding}");
        }
        
        private FileSystemPath GetFilteredLanguageFilePath(FileSystemPath modPath, string fileName)
        {
            // The mod path and file name are joined with no separator before hashing.
            return new FileSystemPath($"{FolderForLanguageFiles}/{GetIdentifierHash(modPath.Path + fileName)}.{CacheEntryFileEnding}");
        }

        /// <summary>
        /// Adds each UTF-16 character code to the running value and multiplies by the prime, with
        /// ulong arithmetic that wraps on overflow in an unchecked context, then writes the result
        /// as a decimal string. Equal strings always give equal names, so the cache file can be
        /// found again from the path alone.
        /// </summary>
        private static string GetIdentifierHash(string identifier)
        {
            ulong fnvOffsetBasis = 3074457345618258791;
            ulong fnvPrime = 3074457345618258799;
            
            var hash = fnvOffsetBasis;
            foreach (var chunk in identifier)
            {
                hash += chunk;
                hash *= fnvPrime;
            }
            return hash.ToString();
        }
    }
}

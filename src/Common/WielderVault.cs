/*
 * Keeps commanders saved between adventures as compressed JSON files in a per-user WielderVault
 * folder, mirrored in an in-memory dictionary keyed by file name. Initialize starts a background
 * read of every .wdr file into that dictionary, and Save and TryLoad are allowed only after that
 * read finishes. Before then they throw, except TryLoad in the editor, which returns false. Save
 * writes the file and updates the dictionary, so later loads in the same session read from memory.
 * Dispose cancels pending file work and marks the cache unloaded.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using UnityEngine.Pool;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.Campaign;
using SongsOfConquest.Client.View;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Skills;
using System.IO;
using System.Threading;
using Bitwave.Platform;
using Zenject;

namespace SongsOfConquest.Common
{
    public class WielderVault : IWielderVault, IInitializable, IDisposable
    {
        const string FOLDER = "WielderVault";
        const string FILE_ENDING = "wdr";



        readonly IJsonSerializer _jsonSerializer;
        readonly ICompressionUtility _compressionUtility;
        readonly ISkillLookup _skillLookup;
        readonly IWielderLookup _wielderLookup;
        readonly IFileSystemManager _fileSystemManager;

        /// <summary>
        /// Created in Initialize and cancelled in Dispose; Save passes its token to the write, so
        /// Save needs Initialize to have run.
        /// </summary>
        CancellationTokenSource _ctsOnDispose;

        bool _cacheLoaded;
        /// <summary>
        /// Maps file name to commander; it is filled from disk after Initialize and by each Save.
        /// </summary>
        Dictionary<string, TransferredCommander> _cachedWielders = new Dictionary<string, TransferredCommander>();

        public WielderVault(IJsonSerializer jsonSerializer,
                            ICompressionUtility compressionUtility,
                            ISkillLookup skillLookup,
                            IWielderLookup wielderLookup,
                            IFileSystemManager fileSystemManager)
        {
            _jsonSerializer = jsonSerializer;
            _compressionUtility = compressionUtility;
            _skillLookup = skillLookup;
            _wielderLookup = wielderLookup;
            _fileSystemManager = fileSystemManager;
        }

        public void Initialize()
        {
            _ctsOnDispose = new CancellationTokenSource();
            EnsureFolderExists(_ctsOnDispose.Token).Forget();
        }

        public void Dispose()
        {
            _ctsOnDispose.Cancel();
            _ctsOnDispose = null;
            
            // The dictionary keeps its entries, but clearing the flag makes Save and TryLoad
            // refuse until a new load finishes.
            _cacheLoaded = false;
        }
        
        static string GenerateFileName(CommanderReference reference, string identifier)
        {
            // For example, a reference named Knight with identifier slot1 gives
            // "Knight-slot1.wdr"; Save and TryLoad must build the same name for a lookup to hit.
            return $"{reference.Name}-{identifier}.{FILE_ENDING}";
        }

        public void Save(IClientAdventureFacade adventureFacade, ICommanderState state, WielderVaultSettings settings)
        {
            if (!settings.save)
            {
                UnityEngine.Debug.LogWarning($"Tried to save {state.Reference.Name} to wielder vault but settings do nothave saving enabled.");
                return;
            }

            if (!_cacheLoaded)
            {
                throw new InvalidOperationException("Tried to save to Wielder Vault before cache was loaded.");
            }
            
            // The settings flags choose whether artifacts, troops and bacterias go into the
            // transferred record.
            TransferredCommander commander = AdventureCampaignSaver.ConvertToTransferCommander(_skillLookup,
                                                                                               state,
                                                                                               _wielderLookup.Get(state.Reference),
                                                                                               adventureFacade,
                                                                                               settings.saveArtifacts,
                                                                                               settings.saveTroops,
                                                                                               settings.saveBacterias);
            
            var json = _jsonSerializer.ToJson(commander);
            var compressedData = _compressionUtility.Compress(json);

            var fileName = GenerateFileName(state.Reference, settings.saveAs);
            _fileSystemManager.WriteBytes(FileSystemPath.ForPrimaryUser(Path.Join(FOLDER, fileName)), compressedData, _ctsOnDispose.Token);

            // Updating the cache keeps TryLoad consistent with the file just written without
            // reading it again; saving again under the same name replaces the entry.
            _cachedWielders[fileName] = commander;
        }

        public bool TryLoad(CommanderReference reference, WielderVaultSettings settings, out TransferredCommander result)
        {
            result = null;
            if (!settings.load)
            {
                return false;
            }

            if (!_cacheLoaded)
            {
                if (UnityEngine.Application.isEditor)
                {
                    UnityEngine.Debug.LogWarning("Tried to load from Wielder Vault before cache was loaded. This will throw in a build but is allowed in the editor to enable starting straight in the adventure scene.");
                    return false;
                }
                throw new InvalidOperationException("Tried to load from Wielder Vault before cache was loaded.");
            }

            var fileName = GenerateFileName(reference, settings.loadAs);
            // Returns false, with result null, when nothing was saved under this commander and
            // loadAs name.
            return _cachedWielders.TryGetValue(fileName, out result);
        }

        async UniTask EnsureFolderExists(CancellationToken cancellationToken)
        {
            var path = FileSystemPath.ForPrimaryUser(FOLDER);
            // When the folder is absent, nothing is read and the cache is still marked loaded,
            // though empty.
            if (await _fileSystemManager.Exists(path, cancellationToken))
            {
                using (ListPool<FileSystemPath>.Get(out var files))
                {
                    await _fileSystemManager.GetFiles(path, files, $"*.{FILE_ENDING}", SearchOption.TopDirectoryOnly, cancellationToken);

                    foreach (var file in files)
                    {
                        var fileName = Path.GetFileName(file.Path);
                        var bytes = await _fileSystemManager.LoadBytes(file, cancellationToken);
                        var json = _compressionUtility.Decompress(bytes);
                        // Entries are keyed by the bare file name, so they match the names
                        // GenerateFileName builds.
                        _cachedWielders[fileName] = _jsonSerializer.FromJson<TransferredCommander>(json);
                    }
                }
            }

            // Reached only after every file has loaded; if an await throws, for example on
            // cancellation, the cache stays marked unloaded.
            _cacheLoaded = true;
        }
    }
}

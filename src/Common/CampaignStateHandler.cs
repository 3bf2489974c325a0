/*
 * Loads, creates, saves and deletes per-faction campaign progress files through the local file
 * serializer. Each campaign identifier gets its own folder under the main campaign folder. The
 * file name is chosen once in the constructor from the platform and user, so every faction's file
 * shares that name. Loads go through GetState, which uses the shared _loading flag to let only one
 * load run at a time, while Get and Save wrap the UniTask work in the Async type.
 * ValidateAllFilesTask walks every faction and deletes files that are outdated or reported as
 * corrupt, together with that faction's stats.
 */
using System;
using System.IO;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
    public class CampaignStateHandler : ICampaignStateHandler
    {
        private const string MainFolderName = "Campaign";
        private const string CampaignFileEnding = "cmpsav";

        private readonly IJsonSerializer _jsonSerializer;
        private readonly ILocalFileSerializer _localFileSerializer;
        private readonly ICampaignManifest _manifest;
        private readonly IPlayerStatsWriter _playerStatsWriter;
        private readonly string _fileName;
        /// <summary>
        /// Set while a load is in progress, so that a second GetState waits until the first one has
        /// finished before it starts its own load.
        /// </summary>
        private bool _loading;

        public CampaignStateHandler(IJsonSerializer jsonSerializer, PlatformInformation platformInformation, IPlatformManager platformManager, ILocalFileSerializer localFileSerializer, ICampaignManifest manifest, IPlayerStatsWriter playerStatsWriter)
        {
            _jsonSerializer = jsonSerializer;
            _localFileSerializer = localFileSerializer;
            _manifest = manifest;
            _playerStatsWriter = playerStatsWriter;

            // The platforms in this mask all share one fixed file name. Elsewhere the name comes
            // from the primary user: its native ID if it has one, otherwise a label built from its
            // local ID, so different users on one device keep separate files.
            if ((PlatformMask.Epic | PlatformMask.Steam | PlatformMask.Common).Includes(platformInformation.Platform))
            {
                _fileName = "CmpSav";
            }
            else
            {
                var nativeUser = platformManager.PrimaryUser as INativeLocalUser;
                
                _fileName = nativeUser is not null ? nativeUser.NativeID.StringValue : $"Local Player {platformManager.PrimaryUser.LocalID.StringValue}";
            }
        }

        public async UniTask ValidateAllFilesTask(CancellationToken cancellationToken = default)
        {
            for (int i = 0; i < EnumUtility<FactionTypes>.Count; i++)
            {
                var factionName = EnumUtility<FactionTypes>.Names[i];
                
                if (await _localFileSerializer.Exists(GetFolderName(factionName), GetFileName(), CampaignFileEnding, cancellationToken))
                {
                    try
                    {
                        var state = await GetState(factionName, false, cancellationToken);

                        // A null state matches this pattern and is kept. Only a loaded state whose
                        // Version is below 2, for example 1, falls through to deletion; Create
                        // writes Version 2.
                        if (state is not { Version: < 2 })
                        {
                            continue;
                        }

                        Debug.LogWarning($"The campaign state of {factionName} was not up do date and got deleted");
                    }
                    catch (PlatformErrorException exception)
                    {
                        // Only a corrupted-content error leads to deleting the file. Any other
                        // platform error is rethrown, which stops the scan of the remaining
                        // factions.
                        if (!exception.Error.Is(FileSystemErrorCode.ContentCorrupted))
                        {
                            throw;
                        }
                        Debug.LogWarning($"The campaign state of {factionName} was corrupt and got deleted");
                    }
                    DeleteCampaignProgress(factionName);
                }
            }
        }

        public Async<CampaignState> Get(string identifier, bool createIfNotExist = false)
        {
            return Async.FromUniTask(GetState(identifier, createIfNotExist));
        }

        private async UniTask<CampaignState> GetState(string identifier, bool createIfNotExist, CancellationToken cancellationToken = default)
        {
            // Wait for other to finish
            await UniTask.WaitWhile(() => _loading, PlayerLoopTiming.Update, cancellationToken);
            // The flag is set right after the wait and cleared in finally, so a failing load
            // doesn't leave later loads waiting forever. The wait polls once per Update frame and
            // honours cancellation.
            _loading = true;
            CampaignState state;
            try
            {
                state = await _localFileSerializer.Load<CampaignState>(GetFolderName(identifier), GetFileName(), CampaignFileEnding, cancellationToken);
            }
            finally
            {
                _loading = false;
            }

            // A fresh state is built only when nothing was loaded and the caller asked for one. It
            // is not saved here, so callers must call Save to persist it.
            if (state == null && createIfNotExist)
            {
                state = Create(identifier);
            }

            return state;
        }

        public CampaignState Create(string identifier)
        {
            var campaign = _manifest.GetCampaign(identifier);
            // Identifiers unknown to the manifest yield null, which GetState returns unchanged.
            if (campaign == null) return null;

            var state = new CampaignState
            {
                Version = 2,
                Identifier = identifier,
                Difficulty = CampaignDifficulty.Easy,
            };
            
            // Only the first map starts unlocked: with three maps the levels are unlocked, locked,
            // locked.
            for (int i = 0; i < campaign.Maps.Count; i++)
            {
                var map = campaign.Maps[i];
                state.Levels.Add(new CampaignLevelState
                {
                    Identifier = map.Identifier,
                    IsLocked = i > 0
                });
            }

            return state;
        }
        
        public Async Save(CampaignState state)
        {
            // The state is turned into JSON here and written to the same folder, name and ending
            // that GetState loads from, with the folder keyed by state.Identifier.
            return Async.FromUniTask(_localFileSerializer.Save(
                _jsonSerializer.ToJson(state), 
                GetFolderName(state.Identifier), 
                GetFileName(), 
                CampaignFileEnding
            ));
        }

        public void ResetCampaignProgress()
        {
            DeleteCampaignProgress(FactionTypes.Alliance.ToString());
            DeleteCampaignProgress(FactionTypes.Volkar.ToString());
            DeleteCampaignProgress(FactionTypes.Cult.ToString());
            DeleteCampaignProgress(FactionTypes.Tronos.ToString());
        }

        void DeleteCampaignProgress(string identifier)
        {
            // The file delete is started but not awaited, so the stats are cleared and the method
            // returns before the file is actually gone.
            _localFileSerializer.Delete(GetFolderName(identifier), GetFileName(), CampaignFileEnding).Forget();

            _playerStatsWriter.Stats.Campaigns.DeleteCampaignStats(identifier);
        }

        private static string GetFolderName(string identifier)
        {
            // For example, the identifier Alliance gives Campaign joined to Alliance with the
            // platform's path separator.
            return Path.Combine(MainFolderName, identifier);
        }

        private string GetFileName()
        {
            return _fileName;
        }
    }
}

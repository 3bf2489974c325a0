/*
 * Finds saved games on local storage for a game mode and appends one LoadGameDefinition per save
 * file to a list the caller supplies. Each public method maps the mode to a relative folder, with
 * Skirmish and Campaign sharing the same folders, then hands off to ListDirectory, which asks the
 * file serializer for sav entries and reads each file's info. The list is never cleared here, so
 * calling several methods with one list collects manual, auto and quick saves together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Bitwave.Platform;
using Bitwave.Platform.ModIO.Interface;
using Cysharp.Threading.Tasks;
using SongsOfConquest.Common.Gamestate;
using UnityEngine.Pool;

namespace SongsOfConquest.Common
{
    public static class GameSaverUtilities
    {
        public static async UniTask ListCustomSaves(ILocalFileSerializer fileSerializer, AdventureGameMode gameMode, List<LoadGameDefinition> definitions, CancellationToken cancellationToken)
        {
            // Modes outside these four throw ArgumentOutOfRangeException before any file access.
            var directoryName = gameMode switch
            {
                AdventureGameMode.Skirmish => "Savegames",
                AdventureGameMode.Campaign => "Savegames",
                AdventureGameMode.Online => "Savegames/Online",
                AdventureGameMode.SkirmishHotseat => "Savegames/Hotseat",
                _ => throw new ArgumentOutOfRangeException($"Unsupported game mode {gameMode} for listing savegames")
            };

            await ListDirectory(fileSerializer, directoryName, definitions, cancellationToken);
        }

        public static async UniTask ListAutoSaves(ILocalFileSerializer fileSerializer, AdventureGameMode gameMode, List<LoadGameDefinition> definitions, CancellationToken cancellationToken)
        {
            var directoryName = gameMode switch
            {
                AdventureGameMode.Skirmish => "Savegames/Autosaves",
                AdventureGameMode.Campaign => "Savegames/Autosaves",
                AdventureGameMode.Online => "Savegames/Online/Autosaves",
                AdventureGameMode.SkirmishHotseat => "Savegames/Hotseat/Autosaves",
                _ => throw new ArgumentOutOfRangeException($"Unsupported network location {gameMode} for listing autosaves")
            };

            await ListDirectory(fileSerializer, directoryName, definitions, cancellationToken);
        }

        public static async UniTask ListQuickSaves(ILocalFileSerializer fileSerializer, AdventureGameMode gameMode, List<LoadGameDefinition> definitions, CancellationToken cancellationToken)
        {
            // Online has no quicksave folder; null marks that case so the method returns without
            // adding anything.
            var directoryName = gameMode switch
            {
                AdventureGameMode.Skirmish => "Savegames/Quicksaves",
                AdventureGameMode.Campaign => "Savegames/Quicksaves",
                AdventureGameMode.SkirmishHotseat => "Savegames/Hotseat/Quicksaves",
                AdventureGameMode.Online => null,
                _ => throw new ArgumentOutOfRangeException($"Unsupported game mode {gameMode} for listing quicksaves")
            };

            if (directoryName == null)
            {
                return;
            }

            await ListDirectory(fileSerializer, directoryName, definitions, cancellationToken);
        }

        private static async UniTask ListDirectory(ILocalFileSerializer fileSerializer, string folderName, List<LoadGameDefinition> definitions, CancellationToken cancellationToken)
        {
            // The pooled list goes back to the pool when the using scope ends, so it must not be
            // kept after this method.
            using var spoolPooled = CollectionPool<List<FileSystemPath>, FileSystemPath>.Get(out var spool);

            await fileSerializer.List(folderName, spool, "sav", cancellationToken);

            foreach (var filePath in spool)
            {
                // Defaults kept when the file info cannot be read: the entry still appears, dated
                // DateTime.MinValue.
                var lastWriteTime = DateTime.MinValue;
                var corrupt = false;

                try
                {
                    // Files are queried one at a time, each awaited before the next.
                    var fileInfo = await fileSerializer.GetFileInfo(filePath, cancellationToken);

                    lastWriteTime = fileInfo.LastWriteTime;
                }
                catch (PlatformErrorException e)
                {
                    // Only a DoesNotExist error is tolerated and turns the entry into a corrupt
                    // one; any other platform error propagates and ends the listing, leaving
                    // earlier entries already added.
                    if (!e.Error.Is(FileSystemErrorCode.DoesNotExist))
                    {
                        throw;
                    }

                    corrupt = true;
                }

                // SaveName drops folder and extension, so a path ending in Hotseat/turn3.sav
                // yields turn3, while SavePath keeps the full path.
                definitions.Add(new LoadGameDefinition
                {
                    SavePath = filePath.Path,
                    DirectoryName = folderName,
                    LastWriteTime = lastWriteTime,
                    SaveName = Path.GetFileNameWithoutExtension(filePath.Path),
                    Corrupt = corrupt,
                });
            }
        }
    }
}

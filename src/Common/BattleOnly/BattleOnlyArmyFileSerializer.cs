using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using UnityEngine.Pool;
using Zenject;
using IJsonSerializer = Fennelia.Utilities.IJsonSerializer;

namespace SongsOfConquest.Common.BattleOnly
{
    /// <summary>
    /// Stores custom armies as "army" files in the CustomArmies folder, each named from its
    /// commander and army name, with a JSON metadata block beside the army JSON.
    /// </summary>
    public class BattleOnlyArmyFileSerializer : IBattleOnlyArmyFileSerializer
    {
        private const int ArmyFileNameMaxLength = 50;

        private readonly ILocalFileSerializer _fileSerializer;
        private readonly IJsonSerializer _jsonSerializer;
        private readonly ILocalUser _localUser;

        [Inject]
        public BattleOnlyArmyFileSerializer(ILocalFileSerializer fileSerializer, IJsonSerializer jsonSerializer, ILocalUser localUser)
        {
            _fileSerializer = fileSerializer;
            _jsonSerializer = jsonSerializer;
            _localUser = localUser;
        }

        /// <returns>All saved armies on the local device as an async.</returns>
        public Async<IEnumerable<BattleOnlyArmyDefinition>> LoadCustomArmies()
        {
            return Async.FromUniTask(LoadAllArmyFiles());
        }

        /// <summary>
        /// Saves the given army file to the local device.
        /// </summary>
        /// <param name="armyDefinition">Definition of the army to save.</param>
        /// <returns>Async for when the save operation completes.</returns>
        public Async SaveArmy(BattleOnlyArmyDefinition armyDefinition)
        {
            string definitionJson = _jsonSerializer.ToJson(armyDefinition);
            return Async.FromUniTask(_fileSerializer.SaveUncompressed(
                definitionJson,
                "CustomArmies",
                FileNameForArmy(armyDefinition.Commander.Name, armyDefinition.ArmyName),
                "army",
                CreateMetadata(armyDefinition)));
        }

        /// <summary>
        /// Deletes the given army file on the local device
        /// </summary>
        /// <param name="armyDefinition">Definition of the army to delete.</param>
        /// <returns>Async which resolves to whether the delete operation was successful.</returns>
        public Async<bool> DeleteArmy(BattleOnlyArmyDefinition armyDefinition)
        {
            return Async.FromUniTask(_fileSerializer.Delete("CustomArmies", FileNameForArmy(armyDefinition.Commander.Name, armyDefinition.ArmyName), "army"));
        }

        /// <summary>
        /// Renames the given army file by deleting the old file and saving one with a new name.
        /// </summary>
        /// <param name="existingArmy">The existing army definition.</param>
        /// <param name="newName">The new name to use.</param>
        /// <returns>Async for if the rename operation succeeded.</returns>
        public Async<bool> RenameArmy(BattleOnlyArmyDefinition existingArmy, string newName)
        {
            // Completed by hand because the result depends on two chained operations, the delete
            // and then the save.
            Async<bool> result = new ();
            
            // Delete runs first since the file name is derived from the army name; saving first
            // would leave the old file behind under its old name.
            DeleteArmy(existingArmy).Wait(success =>
            {
                if (success)
                {
                    // The definition passed in is changed in place, so the caller's object carries
                    // the new name even before the save completes.
                    existingArmy.ArmyName = newName;
                    // Reports true once the save completes; a rename only reports false when the
                    // delete fails.
                    SaveArmy(existingArmy).Wait(() => result.Complete(true));
                }
                else
                {
                    result.Complete(false);
                }
            });

            return result;
        }

        /// <summary>
        /// Checks to see if a given army with the given name exists in file form
        /// </summary>
        /// <param name="armyDefinition">Army to check, with commander name and army name set.</param>
        /// <param name="armyName">Optional (defaults to name within armyDefinition): Name of the army to check.</param>
        /// <returns>Whether the file exists.</returns>
        public Async<bool> Exists(BattleOnlyArmyDefinition armyDefinition, string armyName = null)
        {
            string nameToCheck = armyName ?? armyDefinition.ArmyName;
            return Async.FromUniTask(_fileSerializer.Exists("CustomArmies", FileNameForArmy(armyDefinition.Commander.Name, nameToCheck), "army"));
        }

        /// <summary>
        /// Generates a (reasonably) unique filename given a commander and army name
        /// </summary>
        public string FileNameForArmy(string commanderName, string armyName)
        {
            // Example: commander "Ser Ada", army "Iron Guard?" becomes "Ser_Ada_Iron_Guard" once
            // spaces are replaced and the invalid characters are dropped.
            string result = commanderName + "_" + armyName;

            // Filenames can't have spaces
            result = result.Replace(' ', '_');

            // Remove any remaining characters not allowed
            char[] invalids = Path.GetInvalidFileNameChars();
            // Splitting on the invalid characters and joining the pieces removes them; trailing
            // dots are also trimmed.
            result = string.Join("", result.Split(invalids, StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');

            // Truncate if it is too long
            if (result.Length > ArmyFileNameMaxLength)
            {
                result = result.Substring(0, ArmyFileNameMaxLength);
            }

            return result;
        }

        private string CreateMetadata(BattleOnlyArmyDefinition armyDefinition)
        {
            DateTime now = DateTime.Now;
            
            // The creator and creation time are kept from existing metadata, so re-saving an
            // edited army only updates the last-editor fields.
            string creatorName = armyDefinition.MyMetadata?.CreatorName ?? _localUser.Name;
            long creationTicks = armyDefinition.MyMetadata?.CreationTicks ?? now.Ticks;
            
            BattleOnlyArmyDefinition.Metadata metadata = new()
            {
                FileVersion = 1,
                CreatorName = creatorName,
                CreationTicks = creationTicks,
                LastEditorName = _localUser.Name,
                LastChangedTicks = now.Ticks,
            };
            
            return _jsonSerializer.ToJson(metadata);
        }

        private async UniTask<IEnumerable<BattleOnlyArmyDefinition>> LoadAllArmyFiles(CancellationToken cancellationToken = default)
        {
            using PooledObject<List<FileSystemPath>> pooledPaths = ListPool<FileSystemPath>.Get(out List<FileSystemPath> allArmiesToLoad);
            await _fileSerializer.List("CustomArmies", allArmiesToLoad, "army", cancellationToken);
            // Returns early on an empty folder so no result list is allocated.
            if (allArmiesToLoad.Count == 0)
            {
                return Array.Empty<BattleOnlyArmyDefinition>();
            }

            List<BattleOnlyArmyDefinition> result = new List<BattleOnlyArmyDefinition>(allArmiesToLoad.Count);
            foreach (FileSystemPath armyPath in allArmiesToLoad)
            {
                LocalFileSerializer.FileContainer fileContainer = await _fileSerializer.LoadRaw(armyPath, cancellationToken);
                
                BattleOnlyArmyDefinition.Metadata metadata = (BattleOnlyArmyDefinition.Metadata)_jsonSerializer.FromJson(fileContainer.Metadata, typeof(BattleOnlyArmyDefinition.Metadata));
                BattleOnlyArmyDefinition definition;
                // Only version 1 is read; any other version gives an empty definition instead of
                // throwing, so a single bad file doesn't block the list.
                if (metadata.FileVersion == 1)
                {
                    definition = (BattleOnlyArmyDefinition)_jsonSerializer.FromJson(fileContainer.File, typeof(BattleOnlyArmyDefinition));
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"File version of army definition {armyPath} does not match latest file version");
                    definition = new BattleOnlyArmyDefinition();
                }

                definition.MyMetadata = metadata;
                // Armies loaded from disk are always marked as non-developer armies, whatever
                // their JSON holds.
                definition.DeveloperArmy = false;
                result.Add(definition);
            }

            return result;
        }
    }
}

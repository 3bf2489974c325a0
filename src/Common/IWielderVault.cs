/*
 * Saves a commander to a vault and loads one back by reference. WielderVaultSettings controls both
 * directions. Save reads from the client adventure facade and a commander state. TryLoad follows
 * the Try pattern and returns a TransferredCommander.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    public interface IWielderVault
    {
        void Save(IClientAdventureFacade adventureFacade, ICommanderState state, WielderVaultSettings settings);
        bool TryLoad(CommanderReference reference, WielderVaultSettings settings, out TransferredCommander result);
    }

    /// <summary>
    /// Level editor settings. Each LevelEditorShowIf uses nameof on load or save, so a field is
    /// shown only while that flag is true. nameof keeps each link valid if a flag is renamed.
    /// </summary>
    [Serializable]
    public struct WielderVaultSettings
    {
        [LevelEditor("LevelEditor/WielderVaultSettings/Load", false, ContentProfileType.None)]
        public bool load;
		
        /// <summary>
        /// loadAs is shown only when load is true.
        /// </summary>
        [LevelEditorShowIf(nameof(load), true)]
        [LevelEditor("LevelEditor/WielderVaultSettings/LoadIdentifier", false, ContentProfileType.None)]
        public string loadAs;
		
        [LevelEditor("LevelEditor/WielderVaultSettings/Save", false, ContentProfileType.None)]
        public bool save;
		
        /// <summary>
        /// saveAs and the three include flags below are shown only when save is true.
        /// </summary>
        [LevelEditorShowIf(nameof(save), true)]
        [LevelEditor("LevelEditor/WielderVaultSettings/SaveIdentifier", false, ContentProfileType.None)]
        public string saveAs;
		
        /// <summary>
        /// Artifacts, troops and bacterias each have their own opt-in flag for saving.
        /// </summary>
        [LevelEditorShowIf(nameof(save), true)]
        [LevelEditor("LevelEditor/WielderVaultSettings/SaveArtifacts", false, ContentProfileType.None)]
        public bool saveArtifacts;
		
        [LevelEditorShowIf(nameof(save), true)]
        [LevelEditor("LevelEditor/WielderVaultSettings/SaveTroops", false, ContentProfileType.None)]
        public bool saveTroops;

		[LevelEditorShowIf(nameof(save), true)]
		[LevelEditor("LevelEditor/WielderVaultSettings/SaveBacterias", false, ContentProfileType.None)]
		public bool saveBacterias;
    }
}

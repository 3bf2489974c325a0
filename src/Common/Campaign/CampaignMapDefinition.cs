/*
 * Serializable data for one map in a built-in campaign. It holds the map's marker position and
 * display name, its file path for each difficulty, its intro and outro videos, and the maps it
 * unlocks. It also holds what carries over into it: the commander, artifacts, troops, game
 * variables, wallet and bacterias. FormerlySerializedAs lets data saved under the earlier field
 * names load into these private fields. Some interface members are constants rather than data:
 * CustomPortrait is empty, FrameLevel is 0 and Type is always Internal.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Campaign
{
    [Serializable]
    public class CampaignMapDefinition : ICampaignMapDefinition
    {
        [SerializeField]
        [FormerlySerializedAs("MapLocation")]
        private float2 _mapLocation;

        [SerializeField]
        [FormerlySerializedAs("DisplayName")]
        private string _displayName;

        [SerializeField]
        [FormerlySerializedAs("Identifier")]
        private string _identifier;

        /// <summary>
        /// A new map starts with three empty paths. CampaignMapExtensions counts an empty path as a
        /// missing difficulty, so GetEntry throws until at least one path is set.
        /// </summary>
        [SerializeField]
        private CampaignMapPath _paths = new CampaignMapPath(
            new CampaignMapPathEntry(""),
            new CampaignMapPathEntry(""),
            new CampaignMapPathEntry(""));

        [SerializeField]
        [FormerlySerializedAs("IntroVideo")]
        private string _introVideo;

        [SerializeField]
        [FormerlySerializedAs("OutroVideo")]
        private string _outroVideo;

        [SerializeField]
        [FormerlySerializedAs("UnlocksMaps")]
        private string[] _unlocksMaps;

        [SerializeField]
        [FormerlySerializedAs("TransferWielder")]
        private CampaignWielderTransferType _transferWielder;

        [SerializeField]
        [FormerlySerializedAs("SpecificCommandersToTransfer")]
        private List<string> _specificCommandersToTransfer;

        [SerializeField]
        private CampaignArtifactTransferType _transferArtifact;

        [SerializeField]
        private CampaignTroopTransferType _transferTroops;

        [SerializeField]
        private string _wielderIdentifier;

        [SerializeField]
        private bool _transferGameVariables;

        [SerializeField]
        private bool _transferWallet;

        /// <summary>
        /// Bacterias carry over by default, while the other transfer flags default to false.
        /// </summary>
        [SerializeField]
        private bool _transferBacterias = true;

        /// <summary>
        /// Maps default to the Off profile; CampaignMapExtensions.GetProviderData takes its content
        /// profile from the campaign, not from this field.
        /// </summary>
        [SerializeField]
        private ContentProfileType _contentProfile = ContentProfileType.Off;

        [SerializeField]
        private string _psActivitySubtaskId;

        /// <summary>
        /// The stored float2 is converted to a Vector2 on each read.
        /// </summary>
        public Vector2 MapLocation => _mapLocation;

        public string DisplayName => _displayName;

        public string Identifier => _identifier;

        public ICampaignMapPath Paths => _paths;

        public string IntroVideo => _introVideo;

        public string OutroVideo => _outroVideo;

        public string[] UnlocksMaps => _unlocksMaps;

        public string CustomPortrait => string.Empty;

        public string WielderIdentifier => _wielderIdentifier;

        public int FrameLevel => 0;

        public CampaignWielderTransferType TransferWielder => _transferWielder;

        /// <summary>
        /// Returns the serialized list itself, so changes to it change the stored data.
        /// </summary>
        public List<string> SpecificCommandersToTransfer => _specificCommandersToTransfer;

        public CampaignArtifactTransferType TransferArtifacts => _transferArtifact;

        public CampaignTroopTransferType TransferTroops => _transferTroops;

        public bool TransferBacterias => _transferBacterias;

        /// <summary>
        /// Fixed at Internal; GetProviderData copies this into the map loading data.
        /// </summary>
        public MapProviderType Type => MapProviderType.Internal;

        public ContentProfileType ContentProfile => _contentProfile;

        public bool TransferGameVariables => _transferGameVariables;

        public bool TransferWallet => _transferWallet;
    }
}

/*
 * Describes one built-in campaign keyed by its faction. The identifier and the title, subtitle,
 * description and callout localization keys are all derived from the faction name. Maps, intro
 * video and background come from serialized fields. The background loads asynchronously from an
 * addressable reference. The icon completes at once with null. Credits are read synchronously from
 * a Resources text asset and wrapped in an already completed handle. GetMod returns null.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;
using ModManagement;
using UnityEngine.AddressableAssets;

namespace SongsOfConquest.Common.Campaign
{
    [CreateAssetMenu(fileName = "InternalCampaignDefinition", menuName = "Commanders/Campaigns/Internal Campaign Definition")]
    public class InternalCampaignDefinition : ScriptableObject, ICampaignDefinition
    {
        [SerializeField]
        private FactionTypes _faction;

        [SerializeField]
        private List<CampaignMapDefinition> _maps = new List<CampaignMapDefinition>();

        [SerializeField]
        private string _introVideo;

        [SerializeField]
        private AssetReferenceTexture2D _background;

        [SerializeField]
        private ContentProfileType _contentProfile = ContentProfileType.Met_CloseBeta;

        [SerializeField]
        private string _psActivityId;

        public CampaignType Type => CampaignType.Internal;
        
        /// <summary>
        /// CampaignManifest.GetCampaign finds built-in campaigns by comparing against this same
        /// faction name.
        /// </summary>
        public string Identifier => _faction.ToString();
            
        public FactionTypes Faction => _faction;

        /// <summary>
        /// Example: a faction whose enum name is X gives "Campaign/X/Title"; the next three keys
        /// follow the same pattern.
        /// </summary>
        public string Title => $"Campaign/{Faction.ToString()}/Title";

        public string SubTitle => $"Campaign/{Faction.ToString()}/SubTitle";

        public string Description => $"Campaign/{Faction.ToString()}/Description";

        public string Callout => $"Campaign/{Faction.ToString()}/Callout";

        public bool HasCredits => true;

        /// <summary>
        /// Builds a new list on each read, so adding to or removing from it does not change the
        /// asset, though the map objects inside are the stored ones.
        /// </summary>
        public List<ICampaignMapDefinition> Maps => new List<ICampaignMapDefinition>(_maps);

        public string IntroVideo => _introVideo;

        public Async<IRefCountedAsset<Texture2D>> LoadBackground()
        {
            return Async.LoadAssetReference<Texture2D>(_background, true);
        }

        public Async<IRefCountedAsset<Texture2D>> LoadProfile()
        {
            throw new System.NotImplementedException();
        }

        public Async<IRefCountedAsset<Texture2D>> LoadIcon()
        {
            return Async<IRefCountedAsset<Texture2D>>.MakePrecompleted(null);
        }

        public ContentProfileType ContentProfile => _contentProfile;

        public Async<IRefCountedAsset<Texture2D>> LoadTexture(string fileName)
        {
            throw new System.NotImplementedException();
        }

        public Async<IRefCountedAsset<Sprite>> LoadSprite(string fileName)
        {
            throw new System.NotImplementedException();
        }

        public Async<string> LoadCreditsJson()
        {
            // If no TextAsset named "Credits" exists, Resources.Load returns null and reading
            // .text throws before any handle is returned.
            return Async<string>.MakePrecompleted(Resources.Load<TextAsset>("Credits").text);
        }

        public IMod GetMod()
        {
            return null;
        }
    }
}

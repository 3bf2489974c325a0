/*
 * An editor asset holding a faction's drawing and sound data, read through
 * IVisualFactionDefinition. It covers the banner sprite and prefabs, two colour collections, the
 * wielder frame sprites, and sound banks for adventure and battle. Each property returns its
 * serialized field itself, not a copy.
 */
using UnityEngine;

namespace SongsOfConquest.Client.View.VisualDefinitions
{
    /// <summary>The drawing data of a faction, set in the editor and loaded by path.</summary>
    [CreateAssetMenu(menuName = "Definitions/VisualFactionDefinition")]
    public class VisualFactionDefinition : ScriptableObject, IVisualFactionDefinition
    {
        [SerializeField] private Sprite _bannerSprite;
        /// <summary>
        /// Both collections start as new instances, so a fresh asset never returns null for them.
        /// </summary>
        [SerializeField] private ColorCollection _colors = new ColorCollection();
        [SerializeField] private ColorCollection _complementaryColors = new ColorCollection();
        [SerializeField] private GameObject _bannerPrefab;
        [SerializeField] private GameObject _siegeBannerPrefab;
        [SerializeField] private FramesSprites _wielderFrames = new FramesSprites();

        public Sprite BannerSprite => _bannerSprite;
        public ColorCollection Colors => _colors;
        public ColorCollection ComplementaryColors => _complementaryColors;
        public GameObject BannerPrefab => _bannerPrefab;
        public GameObject SiegeBannerPrefab => _siegeBannerPrefab;
        public FramesSprites WielderFrames => _wielderFrames;

        /// <summary>
        /// Both default to empty arrays, not null.
        /// </summary>
        [SerializeField] private Fennelia.Sound.SoundBankType[] _adventureSoundBanks = new Fennelia.Sound.SoundBankType[0];
        [SerializeField] private Fennelia.Sound.SoundBankType[] _battleSoundBanks = new Fennelia.Sound.SoundBankType[0];

        public Fennelia.Sound.SoundBankType[] AdventureSoundBanks => _adventureSoundBanks;
        public Fennelia.Sound.SoundBankType[] BattleSoundBanks => _battleSoundBanks;
    }
}

/*
 * Serialized outline thickness and colors for hover, active, target, spell-target, ability-target
 * and friendly or enemy highlights in battle, stored as an asset created from the
 * Commanders/Battle/Client Color Manifest menu.
 */
using Fennelia.Selection;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    [CreateAssetMenu(menuName = "Commanders/Battle/Client Color Manifest")]
    public class ClientBattleColors : ScriptableObject, IOutlineUpdaterProvider
    {
        /// <summary>
        /// Read-only, so code cannot change the value, while the serialized private field below can
        /// still be set on the asset.
        /// </summary>
        public float OutlineThickness => _outlineThickness;
        
        [SerializeField]
        private float _outlineThickness = 0.3f;
        
        public Color HoverOutlineColor = new Color(0.64f, 0.647f, 0.58f, 1f);

        public Color ActiveOutlineColor = new Color(0.84f, 0.84f, 0.77f, 1f);

        public Color ActiveTargetOutlineColor = new Color(0.73f, 0.12f, 0.12f, 1f);

        public Color HoverTargetOutlineColor = new Color(0.545f, 0.22f, 0.22f, 1f);

        public Color FriendlySpellTargetColor = new Color(0.05f, 0.75f, 0.7f, 1f);

        public Color EnemySpellTargetColor = new Color(0.82f, 0.27f, 0.04f, 1f);

        /// <summary>
        /// Invalid spell targets are shown in plain gray rather than in a friendly or enemy color.
        /// </summary>
        public Color InvalidSpellTargetColor = Color.gray;

        public Color EnemyColor = new Color(0.65f, 0f, 0f, 1f);

        public Color FriendlyColor = new Color(0f, 0.65f, 0f, 1f);

        public Color AbilityTargetColor = new Color(0.05f, 0.75f, 0.7f, 1f);
        
        public Color AbilityInvalidTargetColor = Color.gray;
    }
}

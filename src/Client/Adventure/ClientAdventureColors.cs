/*
 * Asset holding the outline thickness and hover outline colors for the adventure map. The friendly
 * hover color comes from a shared constant, while the neutral, enemy and flash colors are public
 * fields that can be edited on the asset.
 */
using Fennelia.Selection;
using SongsOfConquest.Common;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    [CreateAssetMenu(menuName = "Commanders/Adventure/Adventure Client Color Manifest")]
    public class ClientAdventureColors : ScriptableObject, IOutlineUpdaterProvider
    {
        [SerializeField]
        private float _outlineThickness = 0.15f;
        
        public float OutlineThickness => _outlineThickness;

        public Color HoverFriendlyOutlineColor => Constants.Adventure.SelectionAndPathActiveColor;
        public Color HoverNeutralOutlineColor = new Color(0.64f, 0.647f, 0.58f, 1f);
        public Color HoverEnemyOutlineColor = new Color(0.545f, 0.22f, 0.22f, 1f);
        
        public Color HoverFlashOutlineColor = new Color(0.8f, 0.647f, 0.58f, 1f);
    }
}

/*
 * Asset type, creatable from the editor's Create menu, holding a frame sprite and a highlight
 * color.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Common
{
    [CreateAssetMenu(fileName = "CastableFrame", menuName = "Commanders/Castables/Frame")]
    public class CastableFrame : ScriptableObject
    {
        public Sprite Sprite;
        public Color HighlightColor;
    }
}

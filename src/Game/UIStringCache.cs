using System.Collections.Generic;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest
{
    /// <summary>
    /// Rich text tags the UI builds often, made once and kept: the opening colour tag of a named
    /// colour, the inline icon of an input action, and the essence icons.
    /// </summary>
    public static class UIStringCache
    {
        private const string ColorClose = "</color>";

        private static readonly Dictionary<FontColor, string> _colorTags = new Dictionary<FontColor, string>();
        private static readonly Dictionary<ActionReference, string> _inputActionTags = new Dictionary<ActionReference, string>();
        private static readonly Dictionary<string, string> _spriteTags = new Dictionary<string, string>();

        /// <summary>The opening tag of the named colour, e.g. "&lt;color=#FF0000FF&gt;".</summary>
        public static string GetColorTag(FontColor color)
        {
            if (!_colorTags.TryGetValue(color, out var tag))
            {
                string wrapped = string.Empty.Color(color);
                tag = wrapped.EndsWith(ColorClose) ? wrapped.Substring(0, wrapped.Length - ColorClose.Length) : wrapped;
                _colorTags[color] = tag;
            }
            return tag;
        }

        /// <summary>The inline icon of the input bound to the action, e.g. "&lt;sprite name="UI/Confirm"&gt;".</summary>
        public static string GetInputActionTag(ActionReference action)
        {
            if (!_inputActionTags.TryGetValue(action, out var tag))
            {
                tag = string.Empty.AppendSprite(action.Identifier);
                _inputActionTags[action] = tag;
            }
            return tag;
        }

        public static string GetEssenceOrder() => GetSpriteTag("EssenceOrder");
        public static string GetEssenceCreation() => GetSpriteTag("EssenceCreation");
        public static string GetEssenceChaos() => GetSpriteTag("EssenceChaos");
        public static string GetEssenceArcana() => GetSpriteTag("EssenceArcana");
        public static string GetEssenceDestruction() => GetSpriteTag("EssenceDestruction");

        private static string GetSpriteTag(string spriteName)
        {
            if (!_spriteTags.TryGetValue(spriteName, out var tag))
            {
                tag = string.Empty.AppendSprite(spriteName);
                _spriteTags[spriteName] = tag;
            }
            return tag;
        }
    }
}

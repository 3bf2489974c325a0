/*
 * Holds the data for one row that the drawer builds: its kind, its order, how deep it sits in
 * horizontal groups, and what it shows. Text and Color forward to the attached text mesh when
 * there is one, and otherwise use private backing fields. Once TextMesh is assigned, reads come
 * from the mesh, and any value held earlier in _text or _color is no longer returned.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// One row of a built details panel: its kind, its position and what it shows.
    /// </summary>
    public class DetailsEntry
    {
        public DetailsEntryKind Kind;
        public int Order;

        /// <summary>
        /// How many horizontal groups the row is inside (0: a row of its own).
        /// </summary>
        public int HorizontalDepth;

        /// <summary>
        /// When this is not null, the Text and Color properties read and write this mesh instead of
        /// _text and _color.
        /// </summary>
        public UITextMesh TextMesh;
        private string _text;
        private FontColor _color;

        public string SecondaryText;
        public FontType Font = FontType.Normal;
        public FontType SecondaryFont = FontType.Normal;
        public HorizontalAlignment HorizontalAlignment = HorizontalAlignment.Center;
        public VerticalAlignment VerticalAlignment = VerticalAlignment.Middle;
        public Sprite Icon;
        public Color Tint;
        public bool Alternate;
        public bool ForceHorizontalLayout;
        public InputType Input;
        public List<(string Text, InputType Input)> Labels;
        public int Height;
        public int Level;
        public int MaxLevel;

        public string Text
        {
            get => TextMesh != null ? TextMesh.Text : _text;
            set
            {
                if (TextMesh != null)
                {
                    TextMesh.Text = value;
                }
                else
                {
                    _text = value;
                }
            }
        }

        public FontColor Color
        {
            get => TextMesh != null ? TextMesh.FontColor : _color;
            set
            {
                if (TextMesh != null)
                {
                    TextMesh.FontColor = value;
                }
                else
                {
                    _color = value;
                }
            }
        }

        public override string ToString()
        {
            // Example: a Text entry with text "Gold" and secondary text "15" gives "Text: Gold |
            // 15", and with no secondary text it gives "Text: Gold". An empty secondary string is
            // not null, so it still adds the separator.
            return SecondaryText == null ? $"{Kind}: {Text}" : $"{Kind}: {Text} | {SecondaryText}";
        }
    }
}

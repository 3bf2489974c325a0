/*
 * Collects a details panel as an ordered list of DetailsEntry records for a renderer to lay out,
 * together with side panel descriptions and a key-to-sprite icon table. Every public Add method
 * appends one entry through Add, which stamps the entry's place in the list and the current
 * horizontal nesting depth. AddTexts sets the main and secondary text and fonts on top of that.
 * BeginHorizontal and EndHorizontal raise and lower the depth, so they must be called in matching
 * pairs for entries to get the depth expected. The icon getters look keys up in Icons and return
 * null for any key never filled.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// Builds a details panel as a list of entries for the UI to show.
    /// </summary>
    public class DetailsDrawer : IDetailsDrawer
    {
        /// <summary>
        /// These keys are what the icon getters look up; Icons must hold sprites under these exact
        /// strings for the getters to find them.
        /// </summary>
        public const string TroopIconKey = "Troop";
        public const string DefenceIconKey = "Defence";
        public const string PillageIconKey = "Pillage";
        public const string BuildingInProgressIconKey = "BuildingInProgress";
        public const string UpgradeIconKey = "Upgrade";

        /// <summary>
        /// Entries stay in call order, and each entry's Order equals its index at the moment it was
        /// appended.
        /// </summary>
        private readonly List<DetailsEntry> _entries = new List<DetailsEntry>();
        private readonly List<DetailsSidePanelDescription> _sidePanelDescriptions = new List<DetailsSidePanelDescription>();
        /// <summary>
        /// This depth never goes below zero, because EndHorizontal only lowers it while it is above
        /// zero.
        /// </summary>
        private int _horizontalDepth;

        /// <summary>
        /// Icons is filled from outside. The getters read it without throwing, so a missing key
        /// yields a null sprite.
        /// </summary>
        public Dictionary<string, Sprite> Icons { get; } = new Dictionary<string, Sprite>();

        /// <summary>
        /// The icon key of a resource type, e.g. "Resource/0" or "Resource/0/Large".
        /// </summary>
        public static string GetResourceIconKey(int resourceType, bool large) => large ? $"Resource/{resourceType}/Large" : $"Resource/{resourceType}";

        /// <summary>
        /// The text mesh is returned so the caller can change its text or colour after queuing; the
        /// entry holds that same instance. The colour goes on the mesh, and the entry's Color field
        /// is left unset.
        /// </summary>
        public UITextMesh AddText(string text, FontType font = FontType.Normal, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment verticalAlignment = VerticalAlignment.Middle, FontColor color = FontColor.Default)
        {
            var textMesh = new UITextMesh();
            textMesh.Text = text;
            textMesh.FontColor = color;
            DetailsEntry entry = Add(DetailsEntryKind.Text);
            entry.TextMesh = textMesh;
            entry.Font = font;
            entry.HorizontalAlignment = horizontalAlignment;
            entry.VerticalAlignment = verticalAlignment;
            return textMesh;
        }

        /// <summary>
        /// This overload keeps the centre and middle alignment of the main overload.
        /// </summary>
        public UITextMesh AddText(string text, FontType font, FontColor color)
        {
            return AddText(text, font, HorizontalAlignment.Center, VerticalAlignment.Middle, color);
        }

        /// <summary>
        /// The arguments come in a different order here, alignment first and font after; they are
        /// passed on in the main overload's order.
        /// </summary>
        public UITextMesh AddText(string text, HorizontalAlignment alignment, VerticalAlignment textAlignment, FontType fontType, FontColor color)
        {
            return AddText(text, fontType, alignment, textAlignment, color);
        }

        public void AddTextWithBackground(string label, string value)
        {
            // The label uses the normal font and the value medium bold, both aligned left.
            DetailsEntry entry = AddTexts(DetailsEntryKind.TextWithBackground, label, value, FontType.Normal, FontType.MediumBold);
            entry.HorizontalAlignment = HorizontalAlignment.Left;
        }

        public void AddSingleTextWithBackground(string text)
        {
            // There is no secondary text, so both font slots are the same.
            AddTexts(DetailsEntryKind.SingleTextWithBackground, text, null, FontType.Normal, FontType.Normal);
        }

        public void AddTextWithHeader(string header, string text)
        {
            DetailsEntry entry = AddTexts(DetailsEntryKind.TextWithHeader, header, text, FontType.MediumBold, FontType.Normal);
            entry.HorizontalAlignment = HorizontalAlignment.Left;
        }

        public void AddTextLeftRight(string left, string right)
        {
            AddTexts(DetailsEntryKind.TextLeftRight, left, right, FontType.MediumBold, FontType.Normal);
        }

        public void AddTextWithDivider(string title, string value)
        {
            AddTexts(DetailsEntryKind.TextWithDivider, title, value, FontType.MediumBold, FontType.Normal);
        }

        public void AddEntry(Sprite icon, string label, string value = null, bool alternate = false, bool forceHorizontalLayout = false)
        {
            // The value may be null, which gives a label-only entry. The alternate flag and the
            // forced horizontal layout are stored for the renderer.
            DetailsEntry entry = AddTexts(DetailsEntryKind.Entry, label, value, FontType.Normal, FontType.Normal);
            entry.Icon = icon;
            entry.Alternate = alternate;
            entry.ForceHorizontalLayout = forceHorizontalLayout;
            entry.HorizontalAlignment = HorizontalAlignment.Left;
        }

        public void AddLabelWithImage(string text, InputType inputType = default)
        {
            // Both fonts are small; InputType keeps its default when no input type is given.
            DetailsEntry entry = AddTexts(DetailsEntryKind.LabelWithImage, text, null, FontType.Small, FontType.Small);
            entry.Input = inputType;
        }

        /// <summary>
        /// Labels with an empty text are left out.
        /// </summary>
        public void AddLabelsWithInputTypes(string firstText, InputType firstInput, string secondText, InputType secondInput,
            string thirdText, InputType thirdInput)
        {
            DetailsEntry entry = Add(DetailsEntryKind.LabelsWithInputTypes);
            entry.Font = FontType.Small;
            // Each entry gets its own list, so the labels of separate calls are never shared.
            // Texts "A", "" and "C" give two labels, A and C, each with its own input type.
            entry.Labels = new List<(string Text, InputType Input)>();
            AddLabel(entry, firstText, firstInput);
            AddLabel(entry, secondText, secondInput);
            AddLabel(entry, thirdText, thirdInput);
        }

        public void AddSpace(DetailsEmptySpace.DetailsSpaceSize size)
        {
            // The height is the numeric value of the size enum.
            Add(DetailsEntryKind.Space).Height = (int)size;
        }

        public void AddImageDivider()
        {
            Add(DetailsEntryKind.ImageDivider);
        }

        public void AddHeaderDivider(string header, string subHeader, Color color = default, FontType headerFont = FontType.Header,
            FontType subHeaderFont = FontType.Medium, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment verticalAlignment = VerticalAlignment.Middle)
        {
            // The header and sub-header fill the main and secondary text slots; the colour is
            // stored as the entry's tint.
            DetailsEntry entry = AddTexts(DetailsEntryKind.HeaderDivider, header, subHeader, headerFont, subHeaderFont);
            entry.Tint = color;
            entry.HorizontalAlignment = horizontalAlignment;
            entry.VerticalAlignment = verticalAlignment;
        }

        public void AddSpellHeader(string name, string subHeader)
        {
            AddTexts(DetailsEntryKind.SpellHeader, name, subHeader, FontType.Header, FontType.Medium);
        }

        public void AddFrameTopHex(Sprite icon)
        {
            Add(DetailsEntryKind.FrameTopHex).Icon = icon;
        }

        public void AddFrameTopCircle(Sprite icon)
        {
            Add(DetailsEntryKind.FrameTopCircle).Icon = icon;
        }

        public void AddBottomFade(Color color)
        {
            Add(DetailsEntryKind.BottomFade).Tint = color;
        }

        public void AddUpgradeLevel(string label, int level, int maxLevel)
        {
            // The value is shown as level over max: a level of 2 and a max of 5 give "2/5". Both
            // numbers are also stored separately for the renderer.
            DetailsEntry entry = AddTexts(DetailsEntryKind.UpgradeLevel, label, $"{level}/{maxLevel}", FontType.Normal, FontType.MediumBold);
            entry.Level = level;
            entry.MaxLevel = maxLevel;
        }

        public void AddImage(Sprite image)
        {
            Add(DetailsEntryKind.Image).Icon = image;
        }

        public void BeginHorizontal()
        {
            // The Begin entry is recorded at the outer depth before the depth is raised. Starting
            // at depth 0, the Begin is at depth 0 and the entries inside it are at depth 1.
            Add(DetailsEntryKind.BeginHorizontal);
            _horizontalDepth++;
        }

        /// <summary>
        /// An End without a Begin closes nothing.
        /// </summary>
        public void EndHorizontal()
        {
            // The depth is lowered before the End entry is added, so the End matches its Begin's
            // depth. An unmatched End is still appended, at depth 0.
            if (_horizontalDepth > 0)
            {
                _horizontalDepth--;
            }
            Add(DetailsEntryKind.EndHorizontal);
        }

        public void RegisterSidePanelDescription(DetailsSidePanelDescription description)
        {
            // Descriptions are kept in registration order, and the same one may be added more than
            // once.
            _sidePanelDescriptions.Add(description);
        }

        /// <summary>
        /// Resource type 2 with large set looks up the key "Resource/2/Large".
        /// </summary>
        public Sprite GetResourceIcon(int resourceType, bool large = false) => GetIcon(GetResourceIconKey(resourceType, large));
        public Sprite GetTroopIcon() => GetIcon(TroopIconKey);
        public Sprite GetDefenceIcon() => GetIcon(DefenceIconKey);
        public Sprite GetPillageIcon() => GetIcon(PillageIconKey);
        public Sprite GetBuildingInProgressIcon() => GetIcon(BuildingInProgressIconKey);
        public Sprite GetUpgradeIcon() => GetIcon(UpgradeIconKey);

        private Sprite GetIcon(string key)
        {
            // TryGetValue makes a missing key give null instead of throwing.
            return Icons.TryGetValue(key, out Sprite sprite) ? sprite : null;
        }

        private DetailsEntry Add(DetailsEntryKind kind)
        {
            // Order is the count before the add, so the first entry gets 0 and the next gets 1.
            var entry = new DetailsEntry
            {
                Kind = kind,
                Order = _entries.Count,
                HorizontalDepth = _horizontalDepth,
            };
            _entries.Add(entry);
            return entry;
        }

        private DetailsEntry AddTexts(DetailsEntryKind kind, string text, string secondaryText, FontType font, FontType secondaryFont)
        {
            DetailsEntry entry = Add(kind);
            entry.Text = text;
            entry.SecondaryText = secondaryText;
            entry.Font = font;
            entry.SecondaryFont = secondaryFont;
            // Every text entry built here starts with the default colour; AddText sets its colour
            // on the text mesh instead.
            entry.Color = FontColor.Default;
            return entry;
        }

        private static void AddLabel(DetailsEntry entry, string text, InputType input)
        {
            // Null and empty texts are both skipped, but whitespace-only text is kept as a label.
            if (!string.IsNullOrEmpty(text))
            {
                entry.Labels.Add((text, input));
            }
        }
    }
}

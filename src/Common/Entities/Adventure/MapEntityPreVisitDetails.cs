/*
 * Describes a map entity before it is visited: its name, an optional hint about what it offers,
 * ally ownership, guard and pillage warnings, and the interaction prompt. Draw calls the protected
 * helpers in a fixed order. Because Draw and HasExpandedContent are virtual, subclasses can reuse
 * those helpers for their own layout. The frame is large only when ShowInteraction is set.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class MapEntityPreVisitDetails : IDetails
    {
        public string NameKey;

        public PreVisitHint Hint;

        public bool IsGuarded;
        public bool IsPillaged;
        public bool ShowInteraction;
        public bool IsCurrentLocal = true;

        public AdventureInteractionType InteractionType;
        public bool BelongsToPartner;
        public bool BattlefieldIsOccupied;

        public DetailsFrame Frame => ShowInteraction ? DetailsFrame.Large : DetailsFrame.Small;
        public bool IsSecondary { get; set; }

        /// <summary>
        /// Always false in this type; overriding types can return true.
        /// </summary>
        public virtual bool HasExpandedContent => false;

        /// <summary>
        /// Member names are inserted into localization keys by DrawPrevisitHint, so renaming a
        /// member changes the key that is looked up.
        /// </summary>
        public enum PreVisitHint
        {
            None,
            SourceOfPower,
            SourceOfRiches,
            SourceOfKnowledge
        }

        public virtual void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawName(drawer, loc);
            DrawPrevisitHint(drawer, loc);
            
            if (BelongsToPartner)
            {
                drawer.AddText("<coop> " + loc.GetText("Adventure/Tooltips/BelongsToAlly"),
                    FontType.Normal, HorizontalAlignment.Center, VerticalAlignment.Top, FontColor.Positive);
            }

            DrawIsGuarded(drawer, loc);
            DrawIsPillaged(drawer, loc);

            // The prompt key is Adventure/TooltipInstruction/ followed by the InteractionType
            // member name. A value of None suppresses the prompt, and so does a false
            // ShowInteraction or IsCurrentLocal.
            if (ShowInteraction && InteractionType != AdventureInteractionType.None && IsCurrentLocal)
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.x8);
                drawer.AddLabelWithImage(loc.GetText($"Adventure/TooltipInstruction/{InteractionType}"),
                    InputType.RightMouseClickOrCursorConfirm);
            }
        }

        /// <summary>
        /// Large name line followed by a divider with equal x8 spacing above and below it.
        /// </summary>
        protected void DrawName(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddText(loc.GetText(NameKey), FontType.Large, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Default);
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.x8);
            drawer.AddImageDivider();
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.x8);
        }

        protected void DrawPrevisitHint(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (Hint != PreVisitHint.None)
            {
                // The color is set on the returned node after creation, so the hint ends up
                // Positive despite the Default argument.
                var text = drawer.AddText(loc.GetText(
                    $"Adventure/Tooltips/PreVisitHint/{Hint}"), FontType.NormalItalic, HorizontalAlignment.Center, 
                    VerticalAlignment.Center, FontColor.Default);
                text.FontColor = FontColor.Positive;
            }
        }

        protected void DrawIsGuarded(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (IsGuarded)
            {
                var textNode = drawer.AddText(loc.GetText(
                    "Adventure/Tooltips/PreVisitGuarded"), FontType.NormalItalic, HorizontalAlignment.Center, 
                    VerticalAlignment.Center, FontColor.Default);
                textNode.FontColor = FontColor.WarningSecondary;

                // The occupied-battlefield note is nested inside the guarded check, so it appears
                // only for guarded entities.
                if (BattlefieldIsOccupied)
                {
                    var textNodeOccupied = drawer.AddText(loc.GetText(
                        "Adventure/Tooltips/BattlefieldIsOccupied"), FontType.NormalItalic, HorizontalAlignment.Center, 
                        VerticalAlignment.Center, FontColor.Default);
                    textNodeOccupied.FontColor = FontColor.WarningSecondary;
                }
            }
        }

        protected void DrawIsPillaged(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (IsPillaged)
            {
                var textNode = drawer.AddText(loc.GetText(
                    "Adventure/Tooltips/PreVisitPillaged"), FontType.NormalItalic, HorizontalAlignment.Center, 
                    VerticalAlignment.Center, FontColor.Default);
                textNode.FontColor = FontColor.Untradable;
            }
        }
    }
}

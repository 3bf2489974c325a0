/*
 * Builds the pre-visit tooltip for an artifact pickup on the adventure map, with more detail at
 * closer scouting levels. Draw picks one layout per ScoutingDetailLevel. It then adds the scouting
 * source when the player uses keyboard and mouse or has expanded tooltips on, and finally a pickup
 * hint for the local player. The same keyboard-or-expanded flag decides whether several artifact
 * names show at the Close level.
 */
#nullable enable
using Fennelia.Networking;
using ModestTree;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.InputManagement;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ArtifactPreVisitDetails : MapEntityPreVisitDetails
    {
        /// <summary>
        /// Selects the layout in Draw; VeryFar and any unlisted value share the minimal default
        /// layout.
        /// </summary>
        public ScoutingDetailLevel ScoutingDetailLevel;

        /// <summary>
        /// Localization key naming what provides the scouting; null or empty means there is no
        /// scouting info to show.
        /// </summary>
        public string? ScoutingProviderKey;

        public ArtifactDetails[]? Artifacts;

        /// <summary>
        /// Extra content exists when a scouting source can be shown or when several artifact names
        /// can be listed.
        /// </summary>
        public override bool HasExpandedContent => HasScoutingInfo || Artifacts is {Length: > 1};

        bool HasScoutingInfo => !string.IsNullOrEmpty(ScoutingProviderKey);

        public override void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // Expanded state comes from the gamepad hotkeys, but keyboardOrExpanded below is also
            // true whenever the input mode is keyboard and mouse.
            var isExpanded = GamepadGlobalHotkeysStaticAccessUnsafe.Current.ExpandedTooltipsActive;
            var keyboardOrExpanded = isExpanded || (InputManagerStaticAccessUnsafe.Current is { CurrentInputMode: InputMode.KeyboardMouse });
            switch (ScoutingDetailLevel)
            {
                case ScoutingDetailLevel.Far:
                    DrawName(drawer, loc);
                    DrawPrevisitHint(drawer, loc);
                    DrawScoutingProvider(drawer, loc, keyboardOrExpanded);
                    DrawIsGuarded(drawer, loc);
                    break;
                case ScoutingDetailLevel.Close:
                    // Close level: with no artifacts the generic name stands in; with exactly one,
                    // its name is shown in its power-level colour.
                    if (Artifacts == null || Artifacts.IsEmpty())
                    {
                        DrawName(drawer, loc);
                    }
                    else if (Artifacts.Length == 1)
                    {
                        drawer.AddText(loc.GetText(Artifacts[0].NameKey).Color(Artifacts[0].PowerLevelColor), FontType.NotoSerifUi_med, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                        drawer.AddImageDivider();
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                    }
                    else if (keyboardOrExpanded)
                    {
                        foreach (var artifact in Artifacts)
                        {
                            drawer.AddText(loc.GetText(artifact.NameKey).Color(artifact.PowerLevelColor), FontType.NotoSerifUi_med, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
                        }

                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                        drawer.AddImageDivider();
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                    }

                    DrawScoutingProvider(drawer, loc, keyboardOrExpanded);
                    DrawIsGuarded(drawer, loc);
                    break;
                case ScoutingDetailLevel.Complete:
                    // Complete level: a single artifact draws its full details, while several show
                    // only coloured names in a smaller font, each followed by a divider.
                    if (Artifacts == null || Artifacts.IsEmpty())
                    {
                        DrawName(drawer, loc);
                    }
                    else if (Artifacts.Length == 1)
                    {
                        Artifacts[0].Draw(drawer, loc);
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                        drawer.AddImageDivider();
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                    }
                    else
                    {
                        foreach (var artifact in Artifacts)
                        {
                            drawer.AddText(loc.GetText(artifact.NameKey).Color(artifact.PowerLevelColor), FontType.NotoSerifUi_small, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
                            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                            drawer.AddImageDivider();
                            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                        }
                    }

                    DrawScoutingProvider(drawer, loc, keyboardOrExpanded);
                    DrawIsGuarded(drawer, loc);
                    break;
                case ScoutingDetailLevel.VeryFar:
                default:
                    // At the lowest detail only a generic label is shown: the no-scouting hint for
                    // exactly one artifact, the battle-loot label for any other count.
                    drawer.AddText(loc.GetText(Artifacts!.Length == 1 ? "Adventure/Tooltips/PreVisitHint/ArtifactNoScouting" : "Adventure/AdventurePostBattleMenu/BattleLoot"), FontType.NotoSerifUi_med, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
                    break;
            }

            // ShowInteraction and IsCurrentLocal come from the base pre-visit details and gate the
            // right-click or confirm pickup hint.
            if (ShowInteraction && IsCurrentLocal)
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Pickup"), InputType.RightMouseClickOrCursorConfirm);
            }
        }

        void DrawScoutingProvider(IDetailsDrawer drawer, ILocalizationHandler loc, bool keyboardOrExpanded)
        {
            // Both the scouting source and the keyboard-or-expanded flag are needed; the localized
            // provider name is inserted into the "providing source" text.
            if (HasScoutingInfo & keyboardOrExpanded)
            {
                drawer.AddText(loc.GetText("Adventure/Scouting/ProvidingSource", loc.GetText(ScoutingProviderKey!)), FontType.PragmataPro_med, HorizontalAlignment.left, VerticalAlignment.top, FontColor.promptMuted);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            }
        }
    }
}

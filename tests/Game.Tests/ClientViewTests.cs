/*
 * Checks client views as the scenes bind them: the cursor text, the cost tooltip drawn into a
 * details drawer, and the system popups. Where the interfaces expose nothing to assert on, private
 * fields (_textMesh, _entries) are read by reflection, so renaming either field makes GetField
 * return null and the test fail with a null reference. The cursor and popup tests feed input
 * through a fresh InputSource.Current. Their "ClientInput" collection keeps them from running in
 * parallel with the camera tests, which also replace that static source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SongsOfConquest;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The client views as the scenes bind them: the cursor text of the HUD, a details tooltip
    /// built for a team's cost, and the system popup answered through the input source.
    /// </summary>
    [Collection("ClientInput")]
    public class ClientViewTests
    {
        [Fact]
        public void CursorTextShowsItsTextAndFollowsThePointer()
        {
            InputSource.Current = new InputSource();
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var cursorText = contexts["Client"].Container.Resolve<ICursorText>();
            // The private text mesh is the only place where the shown text, its visibility and its
            // position can be read.
            var textMesh = (UITextMesh)typeof(CursorText).GetField("_textMesh", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cursorText);
            Assert.False(textMesh.enabled);

            cursorText.ShowText("Move here");
            // The pointer is moved after ShowText. The text reaches the pointer only once the
            // frame runs, landing at z 0.
            InputSource.Current.PointerPosition = new Vector2(120f, 45f);
            Host.Program.Frame(contexts);

            Assert.True(textMesh.enabled);
            Assert.Equal("Move here", textMesh.Text);
            Assert.Equal(new Vector3(120f, 45f, 0f), textMesh.transform.position);
            cursorText.HideText();
            Assert.False(textMesh.enabled);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void CostTooltipMarksWhatTheTeamCannotAffordAndHidesZeroCosts()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var drawer = contexts["Client"].Container.Resolve<IDetailsDrawer>();
            var loc = contexts["Project"].Container.Resolve<ILocalizationHandler>();
            // Gold 100 against 50 owned is short; wood 5 against 10 owned is enough; stone is 0.
            var cost = new Cost();
            cost.Append(ResourceType.Gold, 100);
            cost.Append(ResourceType.Wood, 5);
            cost.Append(ResourceType.Stone, 0);
            var team = new TeamResourcesState();
            team.AddResource(ResourceType.Gold, 50);
            team.AddResource(ResourceType.Wood, 10);

            // With HideZeroCosts the stone line is dropped, leaving two rows, and only the gold
            // row is colored magenta. The first entry is the TextLeftRight header.
            new CostDetails { Cost = cost, AvailableResources = team, HideZeroCosts = true }.Draw(drawer, loc);
            var entries = Entries(drawer);

            var rows = entries.Where(e => e.Kind == DetailsEntryKind.Entry).ToList();
            // Coloring an empty string and stripping the closing tag leaves just the opening
            // magenta markup, which the unaffordable row's text starts with.
            var magenta = string.Empty.Color(FontColor.TextMagenta).Replace("</color>", string.Empty);
            Assert.Equal(DetailsEntryKind.TextLeftRight, entries[0].Kind);
            Assert.Equal(2, rows.Count);
            Assert.Single(rows, row => row.Text.StartsWith(magenta));

            // A cost with no entries draws nothing, not even its header.
            var empty = contexts["Client"].Container.Resolve<IDetailsDrawer>();
            new CostDetails { Cost = new Cost(), AvailableResources = team }.Draw(empty, loc);
            Assert.Empty(Entries(empty));
            Host.Program.Stop(contexts);
        }

        /// <summary>
        /// The rows a details panel shows, as the drawer holds them.
        /// </summary>
        public static List<DetailsEntry> Entries(IDetailsDrawer drawer)
        {
            // GetValue hands back the drawer's own list, so the rows are read as the drawer holds
            // them.
            return (List<DetailsEntry>)typeof(DetailsDrawer).GetField("_entries", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(drawer);
        }

        [Fact]
        public void SystemPopupRefusesASecondPopupAndIsAnsweredByTheConfirmInput()
        {
            InputSource.Current = new InputSource();
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var popups = contexts["Project"].Container.Resolve<ISystemPopups>();

            // The question stays open. The message asked for while it is showing completes at once
            // with Success false.
            var question = popups.AskQuestion("Leave the game?", "Yes", "No");
            var second = popups.ShowMessage("Saved", "Ok");
            Assert.True(second.IsCompleted);
            Assert.False(second.Result.Success);
            Assert.False(question.IsCompleted);

            // Holding Confirm for one frame answers the open question, and its result reports
            // Success.
            InputSource.Current.SetHeld(InputActions.UI.Confirm, true);
            Host.Program.Frame(contexts);

            Assert.True(question.IsCompleted);
            Assert.True(question.Result.Success);
            Host.Program.Stop(contexts);
        }
    }
}

/*
 * Drives the client's adventure view end to end. Each test loads the shipped save through
 * Host.Program and feeds pointer, key, axis or gamepad input into the static InputSource.Current.
 * It then advances the game with Host.Program.Frame and checks what the client, server and view
 * containers resolve afterwards. Click turns a map tile into a screen point through the view's
 * cartography converter and Camera.main, so it aims wherever the camera currently shows that tile.
 * Every test shares the one static input source, so the class sits in the ClientInput collection,
 * which xUnit does not run in parallel with itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Networking.Commands;
using Fog;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Server.Gamestate;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// The client's adventure view from the start's game, driven through the input source as a
    /// player's mouse and keys drive it.
    /// </summary>
    [Collection("ClientInput")]
    public class AdventureViewTests
    {
        /// <summary>
        /// Replaces the static input source before starting, so keys, axes or a gamepad mode left
        /// behind by an earlier test cannot leak into this one. One frame runs before the scene
        /// contexts, keyed by scene name, are returned.
        /// </summary>
        private static Dictionary<string, SceneContext> StartGame()
        {
            InputSource.Current = new InputSource();
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            Host.Program.Frame(contexts);
            return contexts;
        }

        /// <summary>
        /// Simulates a full mouse click over three frames: the pointer moves, then the button goes
        /// down, then it comes up. Each step is followed by its own frame, so the input system sees
        /// hover, press and release as separate updates. The tile goes through PointToWorld and
        /// then WorldToScreenPoint on the current camera, so the click lands correctly only while
        /// that tile is on screen.
        /// </summary>
        private static void Click(Dictionary<string, SceneContext> contexts, MouseButton button, Vector2Int tile)
        {
            var view = contexts["ClientAdventureView"].Container;
            var world = view.Resolve<ICartographyConverter>().PointToWorld(new int2(tile.x, tile.y));
            InputSource.Current.PointerPosition = Camera.main.WorldToScreenPoint(world);
            Host.Program.Frame(contexts);
            InputSource.Current.SetPointerDown(button, true);
            Host.Program.Frame(contexts);
            InputSource.Current.SetPointerDown(button, false);
            Host.Program.Frame(contexts);
        }

        [Fact]
        public void AClickOnAReachableTileMovesTheSelectedCommanderAndItsViewFollows()
        {
            var contexts = StartGame();
            var view = contexts["ClientAdventureView"].Container;
            var client = view.Resolve<IClientAdventureFacade>();
            var server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            var moves = new List<MoveCommanderCommand.Request>();
            // Collects every move request the client sends, so the test can tell a right click
            // that only plans a route from one that actually sends a move.
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().OnRequestSent += request =>
            {
                if (request is MoveCommanderCommand.Request move)
                {
                    moves.Add(move);
                }
            };
            // Single() also asserts that team 0 has exactly one commander in the shipped save.
            var aleah = client.Commanders.GetForTeam(0).Single();
            var target = new Vector2Int(5, 2);
            // A left click on the commander's own tile is what selects it.
            Click(contexts, MouseButton.Left, aleah.Position);
            Assert.Equal(aleah, view.Resolve<ISelectionHandler>().SelectedCommander);
            // The first click on the tile sets the destination, the second sends the move.
            Click(contexts, MouseButton.Right, target);
            Assert.Empty(moves);
            Click(contexts, MouseButton.Right, target);
            Assert.Single(moves);

            var commanderView = view.Resolve<ICommanderViewManager>().GetViewLookup(aleah.Id);
            // Runs at most 300 frames, stopping early once the commander's view stands on the
            // target; if it never arrives, the asserts below fail.
            for (var frame = 0; frame < 300 && commanderView.TilePosition != target; frame++)
            {
                Host.Program.Frame(contexts);
            }
            // The server's state, the client's state and the view must all agree on the final
            // tile.
            Assert.Equal(target, server.Commanders.Get(aleah.Id).Position);
            Assert.Equal(target, client.Commanders.Get(aleah.Id).Position);
            Assert.Equal(target, commanderView.TilePosition);

            // Once the move has played out, a click on open ground plays the ground's effect.
            for (var frame = 0; frame < 60; frame++)
            {
                Host.Program.Frame(contexts);
            }
            // Console.Error is redirected to a StringWriter only around the ground click. The
            // original writer is restored before the assert, so a failure does not leave the error
            // stream redirected for later tests.
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(log);
            Click(contexts, MouseButton.Left, new Vector2Int(5, 5));
            Console.SetError(error);
            // An empty capture means the ground click wrote nothing to the error stream.
            Assert.Empty(log.ToString());
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ADialogueBubbleOverACommanderIsTypedShownAndReturnsToItsPool()
        {
            var contexts = StartGame();
            var view = contexts["ClientAdventureView"].Container;
            var aleah = view.Resolve<IClientAdventureFacade>().Commanders.GetForTeam(0).Single();

            // Showing the line must create exactly one DialogueEntry in the scene; Assert.Single
            // both checks this and returns it.
            view.Resolve<IDialogue>().ShowDialogue(aleah, "Onwards!");
            var bubble = Assert.Single(UnityEngine.Object.FindObjectsOfType<DialogueEntry>());
            // Runs frames until the bubble reports itself inactive, which covers typing, display
            // and the return to its pool.
            Frames.Until(contexts, () => !bubble.Active);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheViewShowsTheHumanTeamsSurroundingsAndLeavesTheRestInFog()
        {
            var contexts = StartGame();
            var view = contexts["ClientAdventureView"].Container;
            var client = view.Resolve<IClientAdventureFacade>();
            var fog = view.Resolve<IFogRenderer>();
            var views = view.Resolve<IMapEntityViewManager>();
            var converter = view.Resolve<ICartographyConverter>();

            // The test reads a fog value of 255 as revealed and 0 as hidden. The team-0
            // commander's own tile must be fully revealed.
            Assert.Equal(255, fog.GetFog(client.Commanders.GetForTeam(0).Single().Position.x, client.Commanders.GetForTeam(0).Single().Position.y));
            // The AI's town, across the map.
            Assert.Equal(0, fog.GetFog(11, 11));
            // For every entity visible in game, a view exists exactly when its tile is revealed. A
            // revealed entity's view carries the entity's id and sits at the world point of its
            // tile.
            foreach (var entity in client.MapEntities.All.Where(entity => entity.IsVisibleInGame))
            {
                var isRevealed = fog.GetFog(entity.Position.x, entity.Position.y) == 255;
                Assert.Equal(isRevealed, views.HasView(entity.Id));
                if (isRevealed)
                {
                    Assert.Equal(entity.Id, views.GetView(entity.Id).MapEntityStateId);
                    Assert.Equal((Vector3)converter.PointToWorld(new int2(entity.Position.x, entity.Position.y)), views.GetView(entity.Id).WorldPosition);
                }
            }
            // These two checks keep the loop from passing trivially: at least one entity must lack
            // a view and at least one must have one.
            Assert.Contains(client.MapEntities.All, entity => !views.HasView(entity.Id));
            Assert.Contains(client.MapEntities.All, entity => views.HasView(entity.Id));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheCartographyAndTheMinimapAreDrawnFromTheMap()
        {
            var contexts = StartGame();
            var view = contexts["ClientAdventureView"].Container;
            var level = view.Resolve<IClientAdventureFacade>().Level;
            var cartography = view.Resolve<ICartographyFacade>();

            // The minimap texture must have one pixel per tile, matching the level's width and
            // height.
            var minimap = cartography.GenerateMinimap();
            Assert.Equal(level.Width, minimap.width);
            Assert.Equal(level.Height, minimap.height);
            for (var x = 0; x < level.Width; x++)
            {
                for (var y = 0; y < level.Height; y++)
                {
                    var point = new Vector2Int(x, y);
                    // At every point, the visual map must report the same tile type as the level.
                    Assert.Equal(level.GetType(point), cartography.VisualMap.GetType(point));
                    // Every pixel must equal the one at (0, 0), so the minimap of this map comes
                    // out as a single colour.
                    Assert.Equal(minimap.GetPixel(0, 0), minimap.GetPixel(x, y));
                }
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void FocusingTheSelectedCommanderGlidesTheCameraBackToIt()
        {
            var contexts = StartGame();
            var view = contexts["ClientAdventureView"].Container;
            // The cast gives access to the controller's Position, which the test compares against
            // the commander's world point.
            var camera = (AbstractCameraController)view.Resolve<ICameraController>();
            var aleah = view.Resolve<IClientAdventureFacade>().Commanders.GetForTeam(0).Single();
            var home = (Vector3)view.Resolve<ICartographyConverter>().PointToWorld(new int2(aleah.Position.x, aleah.Position.y));
            Click(contexts, MouseButton.Left, aleah.Position);
            // The camera is panned away from the commander.
            InputSource.Current.SetValue(InputActions.Camera.MoveCamera, new Vector2(1f, 1f));
            // 120 frames of diagonal pan input move the camera off the commander. The input is
            // zeroed afterwards so panning does not fight the glide back.
            for (var frame = 0; frame < 120; frame++)
            {
                Host.Program.Frame(contexts);
            }
            InputSource.Current.SetValue(InputActions.Camera.MoveCamera, Vector2.zero);

            // FocusSelected is held for a single frame, as one press, and then released.
            InputSource.Current.SetHeld(InputActions.Adventure.FocusSelected, true);
            Host.Program.Frame(contexts);
            InputSource.Current.SetHeld(InputActions.Adventure.FocusSelected, false);
            // Only x and z are compared, so the camera's height is left out. Exact float equality
            // means the glide must end precisely on the commander's point.
            Frames.Until(contexts, () => camera.Position.x == home.x && camera.Position.z == home.z);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheCameraPansOnTheMoveInputAndZoomsOnTheZoomInput()
        {
            var contexts = StartGame();
            var camera = (AbstractCameraController)contexts["ClientAdventureView"].Container.Resolve<ICameraController>();
            // The distance from the rendering camera to the controller's Position; a larger value
            // below shows that zoom has moved the camera back.
            float Distance() => Vector3.Distance(Camera.main.transform.position, camera.Position);
            var rest = camera.Position;
            var restDistance = Distance();
            // The camera starts on the selected commander, the adventure's load being complete once its view is built.
            var aleah = contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>().Commanders.GetForTeam(0).Single().Position;
            // The resting point is exactly the team-0 commander's tile in world space.
            Assert.Equal((Vector3)contexts["ClientAdventureView"].Container.Resolve<ICartographyConverter>().PointToWorld(new int2(aleah.x, aleah.y)), rest);

            // Ten frames of pure +x pan input must move the point along x only; z must stay the
            // same to three decimal places.
            InputSource.Current.SetValue(InputActions.Camera.MoveCamera, new Vector2(1f, 0f));
            for (var frame = 0; frame < 10; frame++)
            {
                Host.Program.Frame(contexts);
            }
            InputSource.Current.SetValue(InputActions.Camera.MoveCamera, Vector2.zero);
            Assert.True(camera.Position.x > rest.x);
            Assert.Equal(rest.z, camera.Position.z, 3);

            // A zoom axis of -1 held for 30 frames must leave the camera farther from its point
            // than at rest.
            InputSource.Current.SetAxis(InputActions.Camera.Zoom, -1f);
            for (var frame = 0; frame < 30; frame++)
            {
                Host.Program.Frame(contexts);
            }
            InputSource.Current.SetAxis(InputActions.Camera.Zoom, 0f);
            Assert.True(Distance() > restDistance);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AGamepadMoveThatEndsShortOfItsDestinationKeepsTheRestOfTheRoute()
        {
            // Gamepad mode has to be set on a new source before Start, because StartGame would
            // replace it with a mouse-mode source.
            InputSource.Current = new InputSource { InputMode = InputMode.Gamepad };
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            Host.Program.Frame(contexts);
            var view = contexts["ClientAdventureView"].Container;
            // In gamepad mode the commander is taken from the current selection rather than
            // selected by a click.
            var aleah = view.Resolve<ISelectionHandler>().SelectedCommander;
            var moves = new List<MoveCommanderCommand.Request>();
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().OnRequestSent += request =>
            {
                if (request is MoveCommanderCommand.Request move)
                {
                    moves.Add(move);
                }
            };
            // (10, 2) lies in sight, farther east of Aleah than she walks in one turn.
            var target = new Vector2Int(10, 2);
            var camera = (AbstractCameraController)view.Resolve<ICameraController>();
            var world = (Vector3)view.Resolve<ICartographyConverter>().PointToWorld(new int2(target.x, target.y));
            // The camera is moved onto the target and the test waits until it is exactly there, so
            // the button presses below act on that tile.
            camera.MoveToPosition(world);
            Frames.Until(contexts, () => camera.Position.x == world.x && camera.Position.z == world.z);

            // The first presses on the aimed tile place and confirm the route, the next sends the move.
            for (var press = 0; press < 5 && moves.Count == 0; press++)
            {
                // Each press is one frame held and one released. At most five presses are tried,
                // and the loop stops as soon as a move request has been sent.
                InputSource.Current.SetHeld(InputActions.Gamepad.AdventureSouthButton, true);
                Host.Program.Frame(contexts);
                InputSource.Current.SetHeld(InputActions.Gamepad.AdventureSouthButton, false);
                Host.Program.Frame(contexts);
            }
            // Exactly one move must have gone out. Its destination is not the target, because the
            // target lies beyond one turn's walk.
            var stop = Assert.Single(moves).Destination;
            Assert.NotEqual(target, stop);
            var commanderView = view.Resolve<ICommanderViewManager>().GetViewLookup(aleah.Id);
            // Waits until the view stands idle on the stop, then runs one more frame before the
            // route is read.
            Frames.Until(contexts, () => commanderView.TilePosition == stop && commanderView.LatestViewState == CommanderViewStateType.Idle);
            Host.Program.Frame(contexts);

            // The commander still holds the full target as its destination, so the part of the
            // route not yet walked is kept.
            Assert.True(aleah.Destination.HasDestination);
            Assert.Equal(target, aleah.Destination.Destination);
            Host.Program.Stop(contexts);
            // Later starts get the mouse and keys again.
            InputSource.Current = new InputSource();
        }
    }
}

/*
 * Checks the adventure camera's panning and the input manager's layered callbacks against the live
 * client scenes that Host.Program starts. Input comes only from the static InputSource.Current,
 * which each test replaces before starting the scenes, so no value held by an earlier test carries
 * over. The camera test builds its own controller in a child of the Client container and steps it
 * with Frames, which runs one host frame and then the controller's LateTick. The layer test
 * registers counters at two input levels on the Client scene's input manager. The shared
 * "ClientInput" collection keeps xUnit from running these tests in parallel with others that also
 * replace InputSource.Current.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The camera controller's panning on the input fed to the input source, and the input
    /// manager's layers, through the scenes' own input manager, camera lookup and signals.
    /// </summary>
    [Collection("ClientInput")]
    public class CameraInputTests
    {
        /// <summary>
        /// The smallest camera controller: no map to clamp to and no fixed panning, so what moves
        /// it is the input alone.
        /// </summary>
        private class FreeCameraController : AbstractCameraController
        {
            /// <summary>
            /// The container fills every parameter when CreateCamera instantiates this type; only
            /// two base positions are passed as null here.
            /// </summary>
            public FreeCameraController(ITime time, IInputManager inputManager, IAsyncTaskProcessor taskProcessor, ICameraLookup cameraLookup,
                Settings settings, ICameraSignalsInternal cameraSignals, IFrameRateManager frameRateManager, ICommandWaiter commandWaiter)
                : base(time, inputManager, taskProcessor, cameraLookup, settings, null, null, cameraSignals, frameRateManager, commandWaiter)
            {
            }

            /// <summary>
            /// A zero fixed panning adds no motion of its own, so any change of position comes from
            /// the stick input.
            /// </summary>
            protected override float2 fixedPanning => float2.zero;
            /// <summary>
            /// With clamping off the rig has no bounds, so x can keep growing while the stick is
            /// held and the assertions need no map.
            /// </summary>
            protected override bool allowClamping => false;
        }

        /// <summary>
        /// A counter for callback invocations. Unregister is later given the instance itself, so
        /// each layer needs its own object.
        /// </summary>
        private class Presses
        {
            public int Count;
            public void Press() => Count++;
        }

        private static FreeCameraController CreateCamera(System.Collections.Generic.Dictionary<string, Zenject.SceneContext> contexts)
        {
            // The child container keeps the Settings binding local to this camera, while the
            // Client scene's bindings still supply the input manager, time and signals.
            var container = contexts["Client"].Container.CreateSubContainer();
            // Both settings assets are freshly created, so mouse and gamepad panning run on their
            // default values.
            container.Bind<AbstractCameraController.Settings>().FromInstance(new AbstractCameraController.Settings
            {
                CameraRigTransform = new GameObject("CameraRig").AddComponent<UnityTransform>(),
                MouseKeyboard = ScriptableObject.CreateInstance<CameraSettings>(),
                Gamepad = ScriptableObject.CreateInstance<CameraSettings>(),
            });
            return container.Instantiate<FreeCameraController>();
        }

        /// <summary>
        /// Each step runs the host frame first, so the input manager reads this frame's input
        /// before LateTick moves the camera on it.
        /// </summary>
        private static void Frames(System.Collections.Generic.Dictionary<string, Zenject.SceneContext> contexts, AbstractCameraController camera, int count)
        {
            for (var i = 0; i < count; i++)
            {
                Host.Program.Frame(contexts);
                camera.LateTick();
            }
        }

        [Fact]
        public void CameraPansWhileTheStickIsHeldAndComesToRestAfterRelease()
        {
            InputSource.Current = new InputSource();
            // The cursor rests mid-screen, away from the edges that pan the adventure's camera.
            UnityEngine.InputSystem.Mouse.current.position.SetValue(new Vector2(Screen.width / 2f, Screen.height / 2f));
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var camera = CreateCamera(contexts);

            // The stick pushed fully right maps to world x alone, so z must stay at 0 (checked to
            // four decimals) while x grows.
            InputSource.Current.SetValue(InputActions.Camera.MoveCamera, new Vector2(1f, 0f));
            Frames(contexts, camera, 10);
            var moved = camera.Position;
            Assert.True(moved.x > 0f);
            Assert.Equal(0f, moved.z, 4);
            Assert.True(camera.IsMoving);

            // Release the stick and give the camera 60 frames to settle. After that, five more
            // frames must leave the position unchanged.
            InputSource.Current.SetValue(InputActions.Camera.MoveCamera, Vector2.zero);
            Frames(contexts, camera, 60);
            Assert.False(camera.IsMoving);
            var rest = camera.Position;
            Frames(contexts, camera, 5);
            Assert.Equal(rest, camera.Position);
            // The rest position lies further along x than the position read while the stick was
            // still held, so the camera kept gliding after release before it stopped.
            Assert.True(rest.x > moved.x);
            // The controller is disposed before the scenes stop.
            camera.Dispose();
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void HigherInputLayerBlocksLowerCallbacksUntilItIsGone()
        {
            InputSource.Current = new InputSource();
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var input = contexts["Client"].Container.Resolve<IInputManager>();
            var gameplay = new Presses();
            var popup = new Presses();
            // Both callbacks listen for the same Confirm action, one at Gameplay level and one at
            // Popup level.
            input.AddInputCallback(InputLevel.Gameplay, InputActions.UI.Confirm, gameplay.Press);
            input.AddInputCallback(InputLevel.Popup, InputActions.UI.Confirm, popup.Press);

            // Confirm is held across two frames, but the popup count reaches only 1 and gameplay
            // stays at 0. The callback fires on the press, not on every held frame, and the higher
            // Popup layer swallows it.
            InputSource.Current.SetHeld(InputActions.UI.Confirm, true);
            Host.Program.Frame(contexts);
            Host.Program.Frame(contexts);
            Assert.Equal(0, gameplay.Count);
            Assert.Equal(1, popup.Count);

            // After the popup layer is removed, Confirm is released for one frame, so the next
            // hold counts as a fresh press that now reaches the gameplay callback.
            input.Unregister(popup);
            InputSource.Current.SetHeld(InputActions.UI.Confirm, false);
            Host.Program.Frame(contexts);
            InputSource.Current.SetHeld(InputActions.UI.Confirm, true);
            Host.Program.Frame(contexts);
            Assert.Equal(1, gameplay.Count);
            Assert.Equal(1, popup.Count);
            Host.Program.Stop(contexts);
        }
    }
}

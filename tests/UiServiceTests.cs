/*
 * Tests the UI service's backstack against prefabs it loads from a temporary folder. The
 * constructor writes three JSON window descriptions under that folder's Prefabs/ui and points
 * Resources at it. It then builds a camera service, a canvas and a UI factory that share one
 * EventService with the service under test. Each test starts from a reset PlayerLoop, and Dispose
 * clears the Resources root and resets the loop again. The first test pushes three windows and
 * pops them, checking visibility, levels, parameters, time scale, the camera's PTZ flag and the
 * raised events; the second pushes a prefab without a handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Factories;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.UI;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class UiServiceTests : IDisposable
    {
        private readonly EventService _events = new EventService();
        private readonly CameraService _camera;
        private readonly UiService _ui;

        public UiServiceTests()
        {
            PlayerLoop.Reset();
            var root = Path.Combine(Path.GetTempPath(), "ui-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(root, "Prefabs", "ui"));
            // Format template for a window: doubled braces are literal braces for string.Format,
            // {0} is the window name and {1} is extra component JSON appended after the
            // RectTransform entry.
            const string window = "{{\"name\": \"{0}\", \"components\": [{{\"type\": \"UnityEngine.RectTransform\"}}{1}]}}";
            // Unclosed handler component entry; each caller appends its Pause value and the
            // closing brace, so Window gets false and Pausing gets true.
            const string handler = ", {\"type\": \"Assets.Scripts.UI.BackstackHandlerBehaviour\", \"Pause\": ";
            File.WriteAllText(Path.Combine(root, "Prefabs", "ui", "window.json"), string.Format(window, "Window", handler + "false}"));
            File.WriteAllText(Path.Combine(root, "Prefabs", "ui", "pausing.json"), string.Format(window, "Pausing", handler + "true}"));
            // Plain gets an empty {1}, so it has only a RectTransform and no backstack handler.
            File.WriteAllText(Path.Combine(root, "Prefabs", "ui", "plain.json"), string.Format(window, "Plain", ""));
            Resources.Root = root;

            _camera = new CameraService(new GameObject("Camera").AddComponent<Camera>(), null, null, _events);
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            _ui = new UiService(new UiFactory(new DiContainer(), canvas, _camera), _events, _camera, new TimeService());
        }

        public void Dispose()
        {
            Resources.Root = null;
            PlayerLoop.Reset();
        }

        [Fact]
        public void PushHidesPopShowsAndPauseLastsUntilTheStackIsBackToItsDepth()
        {
            var popped = new List<UiPopBackstack>();
            var closed = 0;
            _events.Subscribe<UiPopBackstack>(e => { popped.Add(e); return true; });
            _events.Subscribe<UiMenuClosedEvent>(e => { closed++; return true; });

            var first = _ui.AddToBackstack("Window");
            // One open window is enough to switch the camera's PTZ off.
            Assert.False(_camera.EnablePtz);
            var second = _ui.AddToBackstack("Pausing", "parameter");
            Assert.False(first.activeSelf);
            // The second window sits at level 1 above the first, and the extra argument to
            // AddToBackstack arrives as the handler's Parameter.
            Assert.Equal(1, second.GetComponent<BackstackHandlerBehaviour>().BackstackLevel);
            Assert.Equal("parameter", second.GetComponent<BackstackHandlerBehaviour>().Parameter);
            // Pausing's handler has Pause true, so pushing it sets the time scale to 0.
            Assert.Equal(0f, Time.timeScale);
            var third = _ui.AddToBackstack("Window");
            Assert.False(second.activeSelf);

            _ui.PopBackstack("result");
            // The popped window is destroyed during the frame, so the frame must run before the
            // check; == null is used because Unity's overloaded equality reports destroyed objects
            // as null.
            PlayerLoop.RunFrame();
            Assert.True(third == null);
            Assert.True(second.activeSelf);
            Assert.Equal(1, popped[0].CurrentDepth);
            Assert.Equal("result", popped[0].Result);
            // Time stays frozen because the pausing window is still on the stack.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(0, closed);

            // Popping the pausing window restores the time scale to 1 and raises the only
            // UiMenuClosedEvent of this test.
            _ui.PopBackstack();
            Assert.True(first.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(1, closed);
            // PTZ stays off while the first window remains open.
            Assert.False(_camera.EnablePtz);

            _ui.PopBackstack();
            Assert.Equal(0, _ui.Level);
            Assert.True(_camera.EnablePtz);
        }

        [Fact]
        public void APrefabWithoutTheHandlerIsRefusedAndDestroyed()
        {
            // AddToBackstack returns null for a prefab lacking BackstackHandlerBehaviour, and the
            // level stays 0.
            Assert.Null(_ui.AddToBackstack("Plain"));
            PlayerLoop.RunFrame();

            Assert.Equal(0, _ui.Level);
            Assert.Null(GameObject.Find("Canvas/Plain(Clone)"));
        }
    }
}

// The host's part of the game, which the engine would do: it lays out the scene objects (Scene.json,
// in the view form), loads the scene through the Zenject scene context, runs frames and carries out
// typed commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Controllers;
using Assets.Scripts.Managers;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Battle;
using Assets.Scripts.Zones;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Example
{
    public class Host : IDisposable
    {
        private readonly SceneContext _context;

        /// <param name="server">the real client (PlayfabClient) in place of the game's test backend</param>
        /// <param name="tutorial">show the tutorial</param>
        /// <param name="fresh">a fresh player and a fresh tutorial</param>
        public Host(bool server, bool tutorial, bool fresh)
        {
            PlayerLoop.Reset();
            PlayerLoop.BeginSceneLoad();
            var scene = Views.Build(JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Scene.json"))), false);
            var gameManager = scene.GetComponentInChildren<GameManager>(true);
            gameManager.DebugMode = !server;
            gameManager.ShowTutorial = tutorial;
            gameManager.FreshPlayer = fresh;
            gameManager.FreshTutorial = fresh;

            // What the scene binds besides the installer (Zenject's scene bindings).
            Component[] bindings =
            {
                scene.GetComponentInChildren<SoundManager>(true), scene.GetComponentInChildren<TowerControllerBehaviour>(true),
                scene.GetComponentInChildren<WavesControllerBehaviour>(true), scene.GetComponentInChildren<BattleZoneBehaviour>(true),
                scene.GetComponentInChildren<MainUiBehaviour>(true), scene.GetComponentInChildren<SpellsPanelBehaviour>(true)
            };
            _context = new SceneContext(scene.GetComponentsInChildren<MonoInstaller>(true), bindings);
            PlayerLoop.EndSceneLoad(_context.Run);
        }

        /// <summary>The scene context's container, for a test that reaches a service no player command reaches.</summary>
        public DiContainer Container
        {
            get { return _context.Container; }
        }

        /// <summary>Carries out one command; false when it is not known or its object is missing.</summary>
        public bool Run(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2);
            var argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "frames":
                    PlayerLoop.RunFrames(int.Parse(argument));
                    return true;
                case "click":
                    var clicked = EventSystem.Click(Find(argument));
                    PlayerLoop.RunFrame();
                    return clicked;
                case "tap":
                    return Tap(Find(argument));
                case "drag":
                    var ends = argument.Split(new[] { " to " }, StringSplitOptions.None);
                    return ends.Length == 2 && Drag(Find(ends[0].Trim()), Find(ends[1].Trim()));
                case "scroll":
                    Input.QueueScroll(new Vector2(0, float.Parse(argument, CultureInfo.InvariantCulture)));
                    PlayerLoop.RunFrames(2);
                    return true;
                case "slide":
                    return Slide(argument);
                case "key" when argument == "escape":
                    Input.QueueKeyDown(KeyCode.Escape);
                    PlayerLoop.RunFrame();
                    return true;
                case "show":
                    Show();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The active object at a path; "path n" is the n-th (from 1) of the active objects at that
        /// path, for copies that share a name, such as the missions on the map.
        /// </summary>
        private static GameObject Find(string argument)
        {
            var space = argument.LastIndexOf(' ');
            int n;
            if (space < 0 || !int.TryParse(argument.Substring(space + 1), out n))
            {
                return GameObject.Find(argument);
            }
            var first = GameObject.Find(argument.Substring(0, space));
            if (first == null || first.transform.parent == null)
            {
                return n == 1 ? first : null;
            }
            return first.transform.parent.Cast<Transform>()
                .Where(t => t.name == first.name && t.gameObject.activeInHierarchy)
                .Select(t => t.gameObject).ElementAtOrDefault(n - 1);
        }

        /// <summary>A touch at the object's screen point, begun in one frame and ended in the next.</summary>
        public bool Tap(GameObject target)
        {
            if (target == null)
            {
                return false;
            }
            var position = (Vector2)Camera.main.WorldToScreenPoint(target.transform.position);
            Input.QueueTouch(new Touch { position = position, phase = TouchPhase.Began });
            PlayerLoop.RunFrame();
            Input.QueueTouch(new Touch { position = position, phase = TouchPhase.Ended });
            PlayerLoop.RunFrame();
            return true;
        }

        /// <summary>
        /// A press at the first object's screen point, moved to the second's over ten frames and held
        /// there ten more (a dragged card glides after the pointer), then let go: through the pointer
        /// and the event trigger under it for an object under a canvas (UI positions are screen
        /// pixels), else through a touch.
        /// </summary>
        public bool Drag(GameObject from, GameObject to)
        {
            const int steps = 10;
            if (from == null || to == null)
            {
                return false;
            }
            if (from.GetComponentInParent<Canvas>() == null)
            {
                Vector2 start = Camera.main.WorldToScreenPoint(from.transform.position), end = Camera.main.WorldToScreenPoint(to.transform.position);
                Input.QueueTouch(new Touch { position = start, phase = TouchPhase.Began });
                PlayerLoop.RunFrame();
                for (var i = 1; i <= steps; i++)
                {
                    Input.QueueTouch(new Touch { position = Vector2.Lerp(start, end, (float)i / steps), deltaPosition = (end - start) / steps, phase = TouchPhase.Moved });
                    PlayerLoop.RunFrame();
                }
                Input.QueueTouch(new Touch { position = end, phase = TouchPhase.Ended });
                PlayerLoop.RunFrames(2);
                return true;
            }
            var trigger = from.GetComponentInParent<EventTrigger>();
            if (trigger == null)
            {
                return false;
            }
            Vector3 fromPosition = from.transform.position, toPosition = to.transform.position;
            Input.mousePosition = fromPosition;
            EventTrigger.Raise(trigger.gameObject, EventTriggerType.PointerDown);
            PlayerLoop.RunFrame();
            for (var i = 1; i <= 2 * steps; i++)
            {
                Input.mousePosition = Vector3.Lerp(fromPosition, toPosition, Math.Min(1f, (float)i / steps));
                PlayerLoop.RunFrame();
            }
            EventTrigger.Raise(trigger.gameObject, EventTriggerType.PointerUp);
            PlayerLoop.RunFrame();
            return true;
        }

        /// <summary>"path value": moves the slider to the value, as a player's drag of it would (its onValueChanged runs).</summary>
        private static bool Slide(string argument)
        {
            var space = argument.LastIndexOf(' ');
            float value;
            var slider = space < 0 ? null : Find(argument.Substring(0, space))?.GetComponent<Slider>();
            if (slider == null || !float.TryParse(argument.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            slider.value = value;
            PlayerLoop.RunFrame();
            return true;
        }

        /// <summary>
        /// Prints the active windows (the children of the canvas, and of the canvases the game
        /// creates at the root, such as the tutorial's) and their enabled texts, then the camera's
        /// position and size, and the clip and volume of each playing audio source.
        /// </summary>
        public void Show()
        {
            var canvases = PlayerLoop.SceneObjects(false).Where(go => go.transform.parent == null && go.GetComponent<Canvas>() != null);
            foreach (Transform window in canvases.Prepend(GameObject.Find("Canvas")).SelectMany(c => c.transform.Cast<Transform>()))
            {
                if (!window.gameObject.activeSelf)
                {
                    continue;
                }
                var texts = window.GetComponentsInChildren<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)).Select(t => t.name + "=" + t.text);
                Console.WriteLine("[" + window.name + "] " + string.Join("; ", texts));
            }
            var camera = Camera.main;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[Camera] position={0} size={1:0.#}", camera.transform.position, camera.orthographicSize));
            var playing = PlayerLoop.SceneObjects(false).SelectMany(go => go.GetComponents<AudioSource>()).Where(a => a.enabled && a.isPlaying);
            Console.WriteLine("[Audio] " + string.Join("; ", playing.Select(a => a.clip.name + "=" + a.volume.ToString("0.###", CultureInfo.InvariantCulture))));
        }

        public void Dispose()
        {
            _context.Dispose();
            PlayerPrefs.Save();
        }
    }
}

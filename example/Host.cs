// The host's part of the game, which the engine would do: it lays out the scene objects (Scene.json,
// in the view form), loads the scene through the Zenject scene context, runs frames and carries out
// typed commands.
using System;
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
                return GameObject.Find(argument);
            var first = GameObject.Find(argument.Substring(0, space));
            if (first == null || first.transform.parent == null)
                return n == 1 ? first : null;
            return first.transform.parent.Cast<Transform>()
                .Where(t => t.name == first.name && t.gameObject.activeInHierarchy)
                .Select(t => t.gameObject).ElementAtOrDefault(n - 1);
        }

        /// <summary>A touch at the object's screen point, begun in one frame and ended in the next.</summary>
        public bool Tap(GameObject target)
        {
            if (target == null)
                return false;
            var position = (Vector2)Camera.main.WorldToScreenPoint(target.transform.position);
            Input.QueueTouch(new Touch { position = position, phase = TouchPhase.Began });
            PlayerLoop.RunFrame();
            Input.QueueTouch(new Touch { position = position, phase = TouchPhase.Ended });
            PlayerLoop.RunFrame();
            return true;
        }

        /// <summary>
        /// Prints the active windows (the children of the canvas, and of the canvases the game
        /// creates at the root, such as the tutorial's) and their texts.
        /// </summary>
        public void Show()
        {
            var canvases = PlayerLoop.SceneObjects(false).Where(go => go.transform.parent == null && go.GetComponent<Canvas>() != null);
            foreach (Transform window in canvases.Prepend(GameObject.Find("Canvas")).SelectMany(c => c.transform.Cast<Transform>()))
            {
                if (!window.gameObject.activeSelf)
                    continue;
                var texts = window.GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.name + "=" + t.text);
                Console.WriteLine("[" + window.name + "] " + string.Join("; ", texts));
            }
        }

        public void Dispose()
        {
            _context.Dispose();
            PlayerPrefs.Save();
        }
    }
}

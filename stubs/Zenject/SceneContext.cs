// Stand-in for Zenject, written from the game's calls: the scene context that the host runs when
// the scene has loaded. It installs, binds the scene components the scene would bind, injects the
// scene, makes the NonLazy bindings, ticks the tickables each frame and disposes at quit.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public sealed class SceneContext : IDisposable
    {
        private readonly List<MonoInstaller> _installers;
        private readonly List<Component> _sceneBindings;
        private List<ITickable> _tickables = new List<ITickable>();
        private List<IDisposable> _disposables = new List<IDisposable>();

        /// <param name="installers">the installer components laid out in the scene</param>
        /// <param name="sceneBindings">scene components to bind as their own type</param>
        public SceneContext(IEnumerable<MonoInstaller> installers, IEnumerable<Component> sceneBindings)
        {
            _installers = installers.ToList();
            _sceneBindings = sceneBindings.ToList();
            Container = new DiContainer();
        }

        public DiContainer Container { get; private set; }

        /// <summary>Runs inside PlayerLoop.EndSceneLoad's callback, so before any Awake.</summary>
        public void Run()
        {
            foreach (var installer in _installers)
            {
                installer.container = Container;
                installer.InstallBindings();
            }
            foreach (var component in _sceneBindings)
            {
                Container.BindInstance(component.GetType(), component);
            }
            foreach (var go in PlayerLoop.SceneObjects(true).ToList())
            {
                foreach (var behaviour in go.GetComponents<MonoBehaviour>())
                {
                    if (behaviour)
                    {
                        Container.Inject(behaviour);
                    }
                }
            }
            Container.CreateNonLazy();
            _tickables = Container.ResolveAll<ITickable>();
            _disposables = Container.ResolveAll<IDisposable>();
            new GameObject("SceneContext").AddComponent<SceneTicker>().Context = this;
        }

        /// <summary>Ticks every tickable; one that throws is logged and the others still run.</summary>
        internal void Tick()
        {
            foreach (var tickable in _tickables.ToList())
            {
                try
                {
                    tickable.Tick();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>The host calls this when it quits: disposes the IDisposables and stops ticking.</summary>
        public void Dispose()
        {
            var toDispose = _disposables;
            _tickables = new List<ITickable>();
            _disposables = new List<IDisposable>();
            foreach (var disposable in toDispose)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal sealed class SceneTicker : MonoBehaviour
    {
        internal SceneContext Context;

        private void Update()
        {
            Context.Tick();
        }
    }
}

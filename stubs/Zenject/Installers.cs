// Stand-in for Zenject, written from the game's calls: the [Inject] attribute, ITickable and the
// installer base class.
using System;
using UnityEngine;

namespace Zenject
{
    /// <summary>Marks a method that the container calls after construction (base class first).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InjectAttribute : Attribute
    {
    }

    /// <summary>Ticked every frame when bound with BindInterfacesAndSelfTo.</summary>
    public interface ITickable
    {
        void Tick();
    }

    /// <summary>A scene component whose InstallBindings the scene context runs.</summary>
    public abstract class MonoInstaller : MonoBehaviour
    {
        internal DiContainer container;

        protected DiContainer Container
        {
            get { return container; }
        }

        public virtual void InstallBindings()
        {
        }
    }

    public abstract class MonoInstaller<TDerived> : MonoInstaller where TDerived : MonoInstaller<TDerived>
    {
    }
}

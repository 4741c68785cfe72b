// Stand-in for Zenject, written from the game's calls: the container. A binding is made new (with
// its constructor's parameters resolved) or given as an instance; [Inject] methods run after
// construction, base class first, with their parameters resolved the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenject
{
    public class DiContainer
    {
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly ConditionalWeakTable<object, object> _injected = new ConditionalWeakTable<object, object>();
        private readonly List<string> _path = new List<string>();

        public DiContainer()
        {
            BindInstance(this);
        }

        /// <summary>Binds T as itself; without AsSingle every request gets a new one.</summary>
        public ConcreteBinder Bind<T>()
        {
            return new ConcreteBinder(add(typeof(T), new[] { typeof(T) }));
        }

        /// <summary>Binds T as itself and as every interface it implements (ITickable, IDisposable, ...).</summary>
        public ConcreteBinder BindInterfacesAndSelfTo<T>()
        {
            return new ConcreteBinder(add(typeof(T), new[] { typeof(T) }.Concat(typeof(T).GetInterfaces()).ToArray()));
        }

        /// <summary>Binds an instance as T (a null instance resolves to null).</summary>
        public void BindInstance<T>(T instance)
        {
            BindInstance(typeof(T), instance);
        }

        internal void BindInstance(Type contract, object instance)
        {
            var binding = add(contract, new[] { contract });
            binding.Instance = instance;
            binding.HasInstance = true;
        }

        /// <summary>Runs the [Inject] methods of every MonoBehaviour in the hierarchy, inactive ones too.</summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Inject(behaviour);
            }
        }

        /// <summary>Runs an object's [Inject] methods, base class first; an object is injected once.</summary>
        internal void Inject(object obj)
        {
            object seen;
            if (obj == null || _injected.TryGetValue(obj, out seen))
            {
                return;
            }
            _injected.Add(obj, null);
            var types = new List<Type>();
            for (var t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                types.Insert(0, t);
            }
            foreach (var type in types)
            {
                var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.IsDefined(typeof(InjectAttribute), false) && m.GetBaseDefinition().DeclaringType == type);
                foreach (var method in methods)
                {
                    _path.Add(type.Name + "." + method.Name);
                    try
                    {
                        method.Invoke(obj, BindingFlags.DoNotWrapExceptions, null, arguments(method, obj.GetType()), null);
                    }
                    finally
                    {
                        _path.RemoveAt(_path.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the one binding of a type; a List&lt;T&gt; gets every binding of T. A type bound
        /// nowhere, or more than once, is an error that names the type and the one that asked for it.
        /// </summary>
        internal object Resolve(Type type, Type requester)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var binding in bindingsOf(type.GetGenericArguments()[0]))
                {
                    list.Add(instanceOf(binding));
                }
                return list;
            }
            var found = bindingsOf(type);
            if (found.Count != 1)
            {
                throw error("Unable to resolve '" + type.Name + "' for '" + requester.Name + "': "
                            + (found.Count == 0 ? "it is not bound" : "it is bound " + found.Count + " times"));
            }
            return instanceOf(found[0]);
        }

        internal List<T> ResolveAll<T>()
        {
            return (List<T>)Resolve(typeof(List<T>), typeof(SceneContext));
        }

        internal void CreateNonLazy()
        {
            foreach (var binding in _bindings.Where(b => b.NonLazy).ToList())
            {
                instanceOf(binding);
            }
        }

        private Binding add(Type concrete, Type[] contracts)
        {
            var binding = new Binding { Concrete = concrete, Contracts = contracts };
            _bindings.Add(binding);
            return binding;
        }

        private List<Binding> bindingsOf(Type contract)
        {
            return _bindings.Where(b => b.Contracts.Contains(contract)).ToList();
        }

        private object[] arguments(MethodBase method, Type requester)
        {
            return method.GetParameters().Select(p => Resolve(p.ParameterType, requester)).ToArray();
        }

        /// <summary>
        /// A singleton is kept before its [Inject] methods run, so a request that leads back to it
        /// gets the instance under construction. A bound instance is injected before it is handed out.
        /// </summary>
        private object instanceOf(Binding binding)
        {
            if (binding.HasInstance)
            {
                Inject(binding.Instance);
                return binding.Instance;
            }
            var type = binding.Concrete;
            if (binding.Creating)
            {
                throw error("Circular dependency: '" + type.Name + "' needs itself before it is made");
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw error("Unable to create '" + type.Name + "' with new: " + (type.IsAbstract ? "it is abstract" : "a component comes from the scene"));
            }
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
            {
                throw error("Unable to create '" + type.Name + "': it has no public constructor");
            }
            binding.Creating = true;
            _path.Add("new " + type.Name);
            try
            {
                var obj = constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments(constructor, type), null);
                if (binding.Single)
                {
                    binding.Instance = obj;
                    binding.HasInstance = true;
                }
                Inject(obj);
                return obj;
            }
            finally
            {
                binding.Creating = false;
                _path.RemoveAt(_path.Count - 1);
            }
        }

        private ZenjectException error(string message)
        {
            return new ZenjectException(_path.Count == 0 ? message : message + " (at " + string.Join(" > ", _path) + ")");
        }
    }

    internal sealed class Binding
    {
        public Type Concrete;
        public Type[] Contracts;
        public bool Single;
        public bool NonLazy;
        public bool HasInstance;
        public object Instance;
        public bool Creating;
    }

    /// <summary>What Bind and BindInterfacesAndSelfTo give: the scope comes next.</summary>
    public sealed class ConcreteBinder
    {
        private readonly Binding _binding;

        internal ConcreteBinder(Binding binding)
        {
            _binding = binding;
        }

        /// <summary>One instance, made when first asked for.</summary>
        public ScopeBinder AsSingle()
        {
            _binding.Single = true;
            return new ScopeBinder(_binding);
        }
    }

    public sealed class ScopeBinder
    {
        private readonly Binding _binding;

        internal ScopeBinder(Binding binding)
        {
            _binding = binding;
        }

        /// <summary>Made when the scene starts, even when nothing asks for it.</summary>
        public void NonLazy()
        {
            _binding.NonLazy = true;
        }
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }
}

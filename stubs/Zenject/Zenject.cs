// Stand-in for the Zenject plug-in: a small DI container, [Inject] members, installers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InjectAttribute : Attribute { }

    public interface IInitializable { void Initialize(); }

    public class DiContainer
    {
        internal sealed class Binding
        {
            public Type[] Contracts;
            public Type Concrete;
            public object Instance;
            public bool Made;
        }

        readonly List<Binding> _bindings = new();

        public DiContainer() { _bindings.Add(new Binding { Contracts = new[] { typeof(DiContainer) }, Instance = this, Made = true }); }

        public ConcreteBinder Bind<TContract>() => Add(new[] { typeof(TContract) }, typeof(TContract));

        public ConcreteBinder BindInterfacesAndSelfTo<T>() => Add(typeof(T).GetInterfaces().Append(typeof(T)).ToArray(), typeof(T));

        ConcreteBinder Add(Type[] contracts, Type concrete)
        {
            var b = new Binding { Contracts = contracts, Concrete = concrete };
            _bindings.Add(b);
            return new ConcreteBinder(this, b);
        }

        public List<T> ResolveAll<T>() => _bindings.Where(b => b.Contracts.Contains(typeof(T))).Select(b => (T)Make(b)).ToList();

        object Resolve(Type type)
        {
            // With several matching bindings the last one wins here; Zenject throws when more than
            // one matches.
            var b = _bindings.LastOrDefault(x => x.Contracts.Contains(type)) ?? throw new InvalidOperationException($"Zenject> no binding for {type}");
            return Make(b);
        }

        internal object Make(Binding b)
        {
            if (!b.Made)
            {
                b.Made = true;
                b.Instance = Activator.CreateInstance(b.Concrete, true);
                Inject(b.Instance);
            }
            return b.Instance;
        }

        // Fills the [Inject] fields, properties and methods of the object and of its base types.
        public void Inject(object injectable)
        {
            const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = injectable.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(All).Where(m => m.IsDefined(typeof(InjectAttribute))))
                    f.SetValue(injectable, Resolve(f.FieldType));
                foreach (var p in t.GetProperties(All).Where(m => m.IsDefined(typeof(InjectAttribute))))
                    p.SetValue(injectable, Resolve(p.PropertyType));
                foreach (var m in t.GetMethods(All).Where(m => m.IsDefined(typeof(InjectAttribute))))
                    m.Invoke(injectable, m.GetParameters().Select(x => Resolve(x.ParameterType)).ToArray());
            }
        }

        // Instantiates the prefab and injects every script in the copy.
        public GameObject InstantiatePrefab(UnityEngine.Object prefab)
        {
            var copy = UnityEngine.Object.Instantiate(prefab);
            var go = copy as GameObject ?? ((Component)copy).gameObject;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Inject(mb);
            return go;
        }
    }

    public sealed class ConcreteBinder
    {
        readonly DiContainer _container;
        readonly DiContainer.Binding _binding;
        internal ConcreteBinder(DiContainer container, DiContainer.Binding binding) { _container = container; _binding = binding; }

        public ConcreteBinder FromInstance(object instance) { _binding.Instance = instance; _binding.Made = true; return this; }
        /// <summary>
        /// Scope is ignored: every binding here makes one instance, while Zenject's default
        /// transient scope makes a new one per resolve.
        /// </summary>
        public ConcreteBinder AsSingle() => this;
        public void NonLazy() => _container.Make(_binding);
    }

    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject] protected DiContainer Container { get; set; }
        public virtual void InstallBindings() { }
    }
}

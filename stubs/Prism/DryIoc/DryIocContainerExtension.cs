// Stand-in for Prism.DryIoc.Forms, written for this project from its callers; not the maker's code.
using System;
using System.Linq;
using DryIoc;
using Prism.Ioc;

namespace Prism.DryIoc
{
    /// <summary>Prism's registry and provider over one DryIoc container.</summary>
    public class DryIocContainerExtension : IContainerExtension
    {
        public DryIocContainerExtension(IContainer container)
        {
            Instance = container;
        }

        public IContainer Instance { get; }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.Register(from, to, Reuse.Transient);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            Instance.Register(from, to, Reuse.Transient, name);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.Register(from, to, Reuse.Singleton);
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public bool IsRegistered(Type type) => Instance.IsRegistered(type);

        public object Resolve(Type type) => Instance.Resolve(type);

        public object Resolve(Type type, string name) => Instance.Resolve(type, name);

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
            => Instance.Resolve(type, null, parameters.Select(p => p.Instance).ToArray());

        public object Resolve(Type type, string name, params (Type Type, object Instance)[] parameters)
            => Instance.Resolve(type, name, parameters.Select(p => p.Instance).ToArray());
    }

    /// <summary>
    /// Prism's GetContainer casts to IContainerExtension&lt;IContainer&gt;; this one casts to the
    /// concrete DryIocContainerExtension, so any other registry throws InvalidCastException.
    /// </summary>
    public static class PrismIocExtensions
    {
        /// <summary>The DryIoc container behind the registry, for registrations Prism's registry has no
        /// form for.</summary>
        public static IContainer GetContainer(this IContainerRegistry registry)
            => ((DryIocContainerExtension)registry).Instance;
    }
}

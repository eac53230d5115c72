// Stand-in for Prism.Forms (Prism.Ioc), written for this project from its callers; not the maker's code.
using System;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);

        /// <summary>A named registration, as pages and dialogs are registered under their names.</summary>
        IContainerRegistry Register(Type from, Type to, string name);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry RegisterInstance(Type type, object instance);

        bool IsRegistered(Type type);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);

        /// <summary>Resolves <paramref name="type"/>, handing the given instances to every constructor in
        /// the graph that asks for their type.</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);

        object Resolve(Type type, string name, params (Type Type, object Instance)[] parameters);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }
}

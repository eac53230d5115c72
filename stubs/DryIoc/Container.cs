// Stand-in for the DryIoc container, written for this project from its callers (001 and stubs/Prism);
// not the maker's code. Holds only what they use: registrations by type (last one wins), singletons,
// instances, keyed registrations, mappings that share one registration, and constructor injection that
// builds unregistered concrete classes and hands resolve-time arguments on through the whole graph.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    /// <summary>How long a resolved instance lives.</summary>
    public interface IReuse
    {
    }

    /// <summary>
    /// The stub offers only Transient and Singleton, while DryIoc's Reuse also has scoped kinds,
    /// which are missing here.
    /// </summary>
    public static class Reuse
    {
        /// <summary>A new instance on every resolve.</summary>
        public static readonly IReuse Transient = new ReuseKind("Transient");

        /// <summary>One instance per registration, made on first resolve.</summary>
        public static readonly IReuse Singleton = new ReuseKind("Singleton");

        private sealed class ReuseKind : IReuse
        {
            private readonly string _name;

            public ReuseKind(string name)
            {
                _name = name;
            }

            public override string ToString() => _name;
        }
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message) : base(message)
        {
        }
    }

    public interface IContainer
    {
        void Register(Type serviceType, Type implementationType, IReuse reuse = null, object serviceKey = null);

        void Register<TService, TImplementation>(IReuse reuse = null, object serviceKey = null) where TImplementation : TService;

        void RegisterInstance(Type serviceType, object instance, object serviceKey = null);

        /// <summary>Makes <typeparamref name="TService"/> resolve through the registration of
        /// <typeparamref name="TRegisteredService"/>, so a singleton gives the same instance for both.</summary>
        void RegisterMapping<TService, TRegisteredService>();

        bool IsRegistered(Type serviceType, object serviceKey = null);

        /// <summary>Resolves <paramref name="serviceType"/>; each argument is used for any constructor
        /// parameter, at any depth, whose type it fits.</summary>
        object Resolve(Type serviceType, object serviceKey = null, params object[] arguments);
    }

    public class Container : IContainer
    {
        private readonly Dictionary<(Type Type, object Key), Registration> _registrations = new Dictionary<(Type Type, object Key), Registration>();
        private readonly object _registrationsLock = new object();

        public void Register(Type serviceType, Type implementationType, IReuse reuse = null, object serviceKey = null)
        {
            if (implementationType.IsAbstract || implementationType.IsInterface)
                throw new ContainerException($"Cannot register abstract {implementationType} as an implementation of {serviceType}.");
            Set(serviceType, serviceKey, new Registration(implementationType, reuse ?? Reuse.Transient, null));
        }

        public void Register<TService, TImplementation>(IReuse reuse = null, object serviceKey = null) where TImplementation : TService
        {
            Register(typeof(TService), typeof(TImplementation), reuse, serviceKey);
        }

        public void RegisterInstance(Type serviceType, object instance, object serviceKey = null)
        {
            Set(serviceType, serviceKey, new Registration(instance?.GetType() ?? serviceType, Reuse.Singleton, instance) { HasInstance = true });
        }

        public void RegisterMapping<TService, TRegisteredService>()
        {
            var registration = Find(typeof(TRegisteredService), null)
                ?? throw new ContainerException($"{typeof(TRegisteredService)} is not registered, so {typeof(TService)} cannot be mapped to it.");
            Set(typeof(TService), null, registration);
        }

        public bool IsRegistered(Type serviceType, object serviceKey = null)
        {
            return Find(serviceType, serviceKey) != null;
        }

        public object Resolve(Type serviceType, object serviceKey = null, params object[] arguments)
        {
            arguments = arguments ?? new object[0];
            return ResolveCore(serviceType, serviceKey, arguments, new Stack<Type>());
        }

        private void Set(Type serviceType, object serviceKey, Registration registration)
        {
            lock (_registrationsLock)
            {
                _registrations[(serviceType, serviceKey)] = registration;
            }
        }

        private Registration Find(Type serviceType, object serviceKey)
        {
            lock (_registrationsLock)
            {
                return _registrations.TryGetValue((serviceType, serviceKey), out var registration) ? registration : null;
            }
        }

        private object ResolveCore(Type serviceType, object serviceKey, object[] arguments, Stack<Type> path)
        {
            if (serviceKey == null)
            {
                var argument = arguments.FirstOrDefault(serviceType.IsInstanceOfType);
                if (argument != null) return argument;
            }

            var registration = Find(serviceType, serviceKey);
            if (registration != null)
                return registration.GetInstance(() => Construct(registration.ImplementationType, arguments, path));

            // The stub builds any concrete class that was never registered, whereas a DryIoc
            // Container made with default rules throws for an unregistered type unless its rules
            // turn on concrete-type resolution.
            if (serviceKey == null && IsBuildable(serviceType))
                return Construct(serviceType, arguments, path);

            var keyText = serviceKey == null ? "" : $" with key '{serviceKey}'";
            throw new ContainerException($"Unable to resolve {serviceType}{keyText}: it is not registered and is not a concrete class.");
        }

        private object Construct(Type implementationType, object[] arguments, Stack<Type> path)
        {
            if (path.Contains(implementationType))
                throw new ContainerException($"Recursive dependency on {implementationType}: {string.Join(" <- ", path)}.");

            var constructor = ChooseConstructor(implementationType, arguments, new HashSet<Type>())
                ?? throw new ContainerException($"Unable to resolve {implementationType}: no public constructor has all of its arguments resolvable.");

            path.Push(implementationType);
            try
            {
                var values = constructor.GetParameters()
                    .Select(p => CanResolve(p.ParameterType, arguments, new HashSet<Type>()) || !p.HasDefaultValue
                        ? ResolveCore(p.ParameterType, null, arguments, path)
                        : p.DefaultValue)
                    .ToArray();
                return constructor.Invoke(values);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                path.Pop();
            }
        }

        /// <summary>The public constructor with the most parameters whose arguments all resolve.</summary>
        private ConstructorInfo ChooseConstructor(Type implementationType, object[] arguments, HashSet<Type> visiting)
        {
            if (!visiting.Add(implementationType)) return null;
            try
            {
                // The stub picks the public constructor with the most parameters that can all be
                // resolved, whereas DryIoc by default expects a single public constructor and
                // throws when there are several, unless a constructor-selection rule is set.
                return implementationType.GetConstructors()
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, arguments, visiting)));
            }
            finally
            {
                visiting.Remove(implementationType);
            }
        }

        private bool CanResolve(Type serviceType, object[] arguments, HashSet<Type> visiting)
        {
            if (arguments.Any(serviceType.IsInstanceOfType)) return true;
            var registration = Find(serviceType, null);
            if (registration != null)
                return registration.HasInstance || registration.HasValue || ChooseConstructor(registration.ImplementationType, arguments, visiting) != null;
            return IsBuildable(serviceType) && ChooseConstructor(serviceType, arguments, visiting) != null;
        }

        private static bool IsBuildable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
                && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;
        }

        private sealed class Registration
        {
            private readonly object _lock = new object();
            private object _value;

            public Registration(Type implementationType, IReuse reuse, object instance)
            {
                ImplementationType = implementationType;
                Reuse = reuse;
                _value = instance;
            }

            public Type ImplementationType { get; }

            public IReuse Reuse { get; }

            public bool HasInstance { get; set; }

            public bool HasValue { get; private set; }

            public object GetInstance(Func<object> create)
            {
                if (HasInstance) return _value;
                if (Reuse != DryIoc.Reuse.Singleton) return create();
                lock (_lock)
                {
                    if (!HasValue)
                    {
                        _value = create();
                        HasValue = true;
                    }
                    return _value;
                }
            }
        }
    }
}

// Stand-in for Prism.Unity.Ioc.UnityContainerExtension (Prism.Unity.Forms), written for MelroNex:
// Prism's container calls handed on to a Unity container.
using System;
using System.Linq;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using Prism.Ioc;

namespace Prism.Unity.Ioc
{
    /// <summary>
    /// Unity fills constructor parameters from the registrations, so view models get what the
    /// app and the platform registered (and a navigation service bound to their page, given as
    /// an override).
    /// </summary>
    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension()
        {
            Instance = new UnityContainer();
        }

        public IUnityContainer Instance { get; }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterType(from, to, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            Instance.RegisterType(from, to, name);
            return this;
        }

        public bool IsRegistered(Type type, string name)
        {
            return Instance.IsRegistered(type, name);
        }

        public object Resolve(Type type)
        {
            return Instance.Resolve(type);
        }

        public object Resolve(Type type, string name)
        {
            return Instance.Resolve(type, name);
        }

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
        {
            var overrides = parameters.Select(parameter => (ResolverOverride)new DependencyOverride(parameter.Type, parameter.Instance)).ToArray();
            return Instance.Resolve(type, overrides);
        }
    }
}

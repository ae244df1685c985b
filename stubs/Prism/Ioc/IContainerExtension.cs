// Stand-in for Prism.Ioc (Prism.Core): the container abstraction that PrismApplication hands to
// RegisterTypes and exposes as Container, written for MelroNex.
using System;

namespace Prism.Ioc
{
    /// <summary>
    /// Registration side of the container, as RegisterTypes and IPlatformInitializer see it.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry Register(Type from, Type to, string name);

        bool IsRegistered(Type type, string name);
    }

    /// <summary>
    /// Resolving side of the container. The parameters of the last overload replace, for this
    /// one resolve, whatever the container would give for their type.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);

        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance)
        {
            return registry.RegisterInstance(typeof(T), instance);
        }

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            return registry.Register(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            return registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
        {
            return registry.RegisterSingleton(typeof(T), typeof(T));
        }
    }
}

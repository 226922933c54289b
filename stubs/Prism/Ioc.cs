// Stand-in for Prism's container abstraction (Prism.Ioc) and its Unity adapter (Prism.Unity):
// registrations and resolutions handed on to the Unity container.
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
   public interface IContainerProvider
   {
      object Resolve(Type type);
      object Resolve(Type type, string name);
   }

   public interface IContainerRegistry
   {
      IContainerRegistry RegisterInstance(Type type, object instance);
      IContainerRegistry RegisterSingleton(Type from, Type to);
      IContainerRegistry Register(Type from, Type to);
      IContainerRegistry Register(Type from, Type to, string name);
      bool IsRegistered(Type type);
   }

   public interface IContainerExtension : IContainerProvider, IContainerRegistry
   {
   }

   public static class ContainerRegistryExtensions
   {
      public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance) => registry.RegisterInstance(typeof(TInterface), instance);
      public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
      public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) => registry.RegisterSingleton(typeof(T), typeof(T));
      public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.Register(typeof(TFrom), typeof(TTo));
      public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry, string name) where TTo : TFrom => registry.Register(typeof(TFrom), typeof(TTo), name);
      public static IContainerRegistry Register<T>(this IContainerRegistry registry) => registry.Register(typeof(T), typeof(T));
      public static bool IsRegistered<T>(this IContainerRegistry registry) => registry.IsRegistered(typeof(T));
   }

   public static class ContainerProviderExtensions
   {
      public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
      public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);
   }
}

namespace Prism.Unity
{
   public class UnityContainerExtension : IContainerExtension
   {
      public UnityContainerExtension() : this(new UnityContainer()) { }

      public UnityContainerExtension(IUnityContainer container)
      {
         Instance = container;
         Instance.RegisterInstance<IContainerProvider>(this);
         Instance.RegisterInstance<IContainerRegistry>(this);
         Instance.RegisterInstance<IContainerExtension>(this);
      }

      public IUnityContainer Instance { get; }

      public object Resolve(Type type) => Instance.Resolve(type);
      public object Resolve(Type type, string name) => Instance.Resolve(type, name);

      public IContainerRegistry RegisterInstance(Type type, object instance) { Instance.RegisterInstance(type, instance); return this; }
      public IContainerRegistry RegisterSingleton(Type from, Type to) { Instance.RegisterSingleton(from, to); return this; }
      public IContainerRegistry Register(Type from, Type to) { Instance.RegisterType(from, to); return this; }
      public IContainerRegistry Register(Type from, Type to, string name) { Instance.RegisterType(from, to, name); return this; }
      public bool IsRegistered(Type type) => Instance.IsRegistered(type);
   }

   public static class PrismIocExtensions
   {
      public static IUnityContainer GetContainer(this IContainerProvider containerProvider) => ((UnityContainerExtension)containerProvider).Instance;
      public static IUnityContainer GetContainer(this IContainerRegistry containerRegistry) => ((UnityContainerExtension)containerRegistry).Instance;
   }
}

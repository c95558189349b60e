namespace Shared {
    using Ninject;

   public static class Dependency {
      /// <summary>
      /// One process-wide kernel is shared by every caller, so registrations from any module are
      /// visible everywhere.
      /// </summary>
      private static StandardKernel container = new StandardKernel();

      /// <summary>
      /// Registers an instance against its Type for the given container.
      /// </summary>
      /// <typeparam name="T">Type</typeparam>
      /// <param name="instance">instance</param>
      public static void RegisterInstance<T>(T instance)
       {
           // Bind adds a binding rather than replacing one. Registering the same T twice makes
           // Resolve ambiguous, so use ReregisterInstance to replace.
           container.Bind<T>().ToConstant(instance);
       }

       /// <summary>
       /// Allows and instance of T to be rebound
       /// </summary>
       /// <typeparam name="T">Type</typeparam>
       /// <param name="instance">instance</param>
       public static void ReregisterInstance<T>(T instance)
       {
           // Rebind drops all existing bindings for T before adding this constant.
           container.Rebind<T>().ToConstant(instance);
       }

      /// <summary>
      /// Registers a type
      /// </summary>
      /// <typeparam name="T">Type</typeparam>
      public static void RegisterType<T>() {
         // Self-binding with the default transient scope, so each Resolve constructs a new T.
         container.Bind<T>();
      }

      /// <summary>
      /// Registers a type as source and target
      /// </summary>
      public static void RegisterType<TFrom, TTo>(bool isSingleton) where TTo : TFrom {
         if (isSingleton) {
            // One TTo instance is created on first Resolve and reused for the kernel's lifetime.
            container.Bind<TFrom>().To<TTo>().InSingletonScope();
         } else {
            container.Bind<TFrom>().To<TTo>();
         }
      }

      /// <summary>
      /// Resolves an instance of the specified type.
      /// </summary>
      /// <typeparam name="T">Type</typeparam>
      /// <returns>an instance of the types</returns>
      public static T Resolve<T>() {
         return container.Get<T>();
      }
   }
}

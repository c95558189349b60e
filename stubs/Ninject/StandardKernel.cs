// Stand-in for the Ninject dependency-injection library (not served here): only the calls that
// Shared.Dependency makes. A type is bound to a constant, to an implementation (optionally one
// instance for the kernel's life) or to itself; a class with no binding is built through its public
// constructor with the most parameters, each parameter resolved from the kernel.
namespace Ninject
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class StandardKernel
    {
        private readonly Dictionary<Type, Binding> bindings = new Dictionary<Type, Binding>();

        public Binding Bind<T>()
        {
            var binding = new Binding(typeof(T));
            lock (this.bindings)
            {
                this.bindings[typeof(T)] = binding;
            }

            return binding;
        }

        public Binding Rebind<T>()
        {
            return this.Bind<T>();
        }

        public T Get<T>()
        {
            return (T)this.Get(typeof(T));
        }

        private object Get(Type type)
        {
            Binding binding;
            lock (this.bindings)
            {
                this.bindings.TryGetValue(type, out binding);
            }

            if (binding == null)
            {
                return this.Create(type);
            }

            lock (binding)
            {
                if (binding.HasInstance)
                {
                    return binding.Instance;
                }

                var instance = this.Create(binding.Target);
                if (binding.IsSingleton)
                {
                    binding.Instance = instance;
                    binding.HasInstance = true;
                }

                return instance;
            }
        }

        private object Create(Type type)
        {
            var constructor = type.IsAbstract ? null : type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
            {
                throw new InvalidOperationException("No binding and no public constructor for " + type.FullName);
            }

            return constructor.Invoke(constructor.GetParameters().Select(p => this.Get(p.ParameterType)).ToArray());
        }
    }

    public class Binding
    {
        internal Binding(Type service)
        {
            this.Target = service;
        }

        internal Type Target { get; private set; }

        internal bool IsSingleton { get; private set; }

        internal bool HasInstance { get; set; }

        internal object Instance { get; set; }

        public Binding To<TImplementation>()
        {
            this.Target = typeof(TImplementation);
            return this;
        }

        public Binding ToConstant(object value)
        {
            this.Instance = value;
            this.HasInstance = true;
            return this;
        }

        public Binding InSingletonScope()
        {
            this.IsSingleton = true;
            return this;
        }
    }
}

// Stands in for MvvmCross core (not served here): small working replacement of the IoC provider contract.
using System;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        /// <summary>Registers one shared instance; a later registration of the same type replaces it.</summary>
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;

        /// <summary>Registers a shared instance built by the constructor on first resolve (lazy).</summary>
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;

        /// <summary>Registers a shared instance of TType built through IoCConstruct on first resolve.</summary>
        void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface;

        /// <summary>Each resolve builds a new TType through IoCConstruct.</summary>
        void RegisterType<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface;

        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);

        T Resolve<T>() where T : class;
        object Resolve(Type type);

        /// <summary>Returns a type registered as a singleton (instance or lazy); fails for a per-resolve type.</summary>
        T GetSingleton<T>() where T : class;

        /// <summary>Creates the type through its public constructor, resolving every parameter from the container.</summary>
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }
}

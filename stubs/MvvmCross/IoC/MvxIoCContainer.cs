// Stands in for MvvmCross core (not served here): small working replacement of the IoC container behind Mvx.IoCProvider.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.IoC
{
    internal sealed class MvxIoCContainer : IMvxIoCProvider
    {
        private sealed class Registration
        {
            public bool IsSingleton;
            public Lazy<object> Singleton;
            public Func<object> Factory;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            if (theObject == null)
                throw new ArgumentNullException(nameof(theObject));

            Set(typeof(TInterface), new Registration { IsSingleton = true, Singleton = new Lazy<object>(() => theObject) });
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            if (theConstructor == null)
                throw new ArgumentNullException(nameof(theConstructor));

            Set(typeof(TInterface), new Registration { IsSingleton = true, Singleton = new Lazy<object>(() => theConstructor()) });
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            Set(typeof(TInterface), new Registration { IsSingleton = true, Singleton = new Lazy<object>(() => IoCConstruct(typeof(TType))) });
        }

        public void RegisterType<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            Set(typeof(TInterface), new Registration { Factory = () => IoCConstruct(typeof(TType)) });
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_lock)
            {
                return _registrations.ContainsKey(type);
            }
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            var registration = Get(type);
            // Unlike MvvmCross, which throws MvxIoCResolveException, this stub throws
            // InvalidOperationException for a type with no registration.
            if (registration == null)
                throw new InvalidOperationException($"MvxIoC: no registration for {type.FullName}");

            return registration.IsSingleton ? registration.Singleton.Value : registration.Factory();
        }

        public T GetSingleton<T>() where T : class
        {
            var registration = Get(typeof(T));
            if (registration == null || !registration.IsSingleton)
                throw new InvalidOperationException($"MvxIoC: no singleton registered for {typeof(T).FullName}");

            return (T)registration.Singleton.Value;
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                throw new InvalidOperationException($"MvxIoC: {type.FullName} has no public constructor");

            var arguments = constructor.GetParameters()
                .Select(p =>
                {
                    if (!CanResolve(p.ParameterType))
                        throw new InvalidOperationException(
                            $"MvxIoC: cannot construct {type.FullName}: parameter '{p.Name}' of type {p.ParameterType.FullName} is not registered");
                    return Resolve(p.ParameterType);
                })
                .ToArray();

            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private void Set(Type type, Registration registration)
        {
            lock (_lock)
            {
                _registrations[type] = registration;
            }
        }

        private Registration Get(Type type)
        {
            lock (_lock)
            {
                return _registrations.TryGetValue(type, out var registration) ? registration : null;
            }
        }
    }
}

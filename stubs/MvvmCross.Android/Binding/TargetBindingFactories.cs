// Stands in for MvvmCross.Binding.Bindings.Target.Construction (MvvmCross's binding layer, not served here):
// the registry the app's Setup fills with its custom bindings (FillTargetFactories). It keeps the factories,
// so a test or host can create the binding a layout would get for a view and a property name.
using System;
using System.Collections.Generic;

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    /// <summary>Makes the binding of one property name (TargetName) on views of one type (TargetType).</summary>
    public interface IMvxPluginTargetBindingFactory
    {
        Type TargetType { get; }

        string TargetName { get; }

        IMvxTargetBinding CreateBinding(object target);
    }

    public class MvxCustomBindingFactory<TTarget> : IMvxPluginTargetBindingFactory where TTarget : class
    {
        private readonly Func<TTarget, IMvxTargetBinding> _targetBindingCreator;

        public MvxCustomBindingFactory(string targetFakePropertyName, Func<TTarget, IMvxTargetBinding> targetBindingCreator)
        {
            TargetName = targetFakePropertyName;
            _targetBindingCreator = targetBindingCreator;
        }

        public Type TargetType => typeof(TTarget);

        public string TargetName { get; }

        public IMvxTargetBinding CreateBinding(object target)
        {
            return target is TTarget view ? _targetBindingCreator(view) : null;
        }
    }

    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterFactory(IMvxPluginTargetBindingFactory factory);

        /// <summary>
        /// Creates the binding registered for this name on the view's own type or the nearest base type that
        /// has one; of two factories for the same type and name the later registered wins. False when none.
        /// </summary>
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly List<IMvxPluginTargetBindingFactory> _factories = new List<IMvxPluginTargetBindingFactory>();

        /// <summary>The registered factories, in the order of registration.</summary>
        public IReadOnlyList<IMvxPluginTargetBindingFactory> Factories
        {
            get
            {
                lock (_factories)
                {
                    return _factories.ToArray();
                }
            }
        }

        public void RegisterFactory(IMvxPluginTargetBindingFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            lock (_factories)
            {
                _factories.Add(factory);
            }
        }

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = null;
            if (target == null)
            {
                return false;
            }

            var factory = FindFactory(target.GetType(), targetName);
            binding = factory?.CreateBinding(target);
            return binding != null;
        }

        /// <summary>The factory for a view type and name: the type itself first, then each base type.</summary>
        public IMvxPluginTargetBindingFactory FindFactory(Type viewType, string targetName)
        {
            var factories = Factories;
            for (var type = viewType; type != null; type = type.BaseType)
            {
                for (var i = factories.Count - 1; i >= 0; i--)
                {
                    if (factories[i].TargetType == type && factories[i].TargetName == targetName)
                    {
                        return factories[i];
                    }
                }
            }

            return null;
        }
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName, Func<TView, IMvxTargetBinding> creator)
            where TView : class
        {
            registry.RegisterFactory(new MvxCustomBindingFactory<TView>(customName, creator));
        }
    }
}

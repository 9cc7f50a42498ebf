// Stands in for MvvmCross.Platforms.Android.Core (MvvmCross's Android platform layer, not served here): the
// Setup base. Initialize runs the app Setup's phases in order - InitializeFirstChance, FillTargetFactories,
// CreateViewPresenter (registered as IMvxViewPresenter), the navigation service (IMvxNavigationService),
// the application's Initialize, InitializeLastChance - and StartAsync runs the app start. The launcher
// activity finds the Setup class in the app's assembly and runs it once per process (EnsureInitialized).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup
    {
        private static readonly object SetupLock = new object();

        /// <summary>The Setup that has run in this process, null before.</summary>
        public static MvxAndroidSetup Instance { get; private set; }

        public bool IsInitialized { get; private set; }

        /// <summary>The registry FillTargetFactories filled (also in the container as IMvxTargetBindingFactoryRegistry).</summary>
        public MvxTargetBindingFactoryRegistry TargetBindingFactoryRegistry { get; private set; }

        /// <summary>The presenter CreateViewPresenter made (also in the container as IMvxViewPresenter).</summary>
        public IMvxAndroidViewPresenter ViewPresenter { get; private set; }

        /// <summary>Assemblies holding the view classes the app's layouts and presenter use.</summary>
        protected virtual IEnumerable<Assembly> AndroidViewAssemblies => new[]
        {
            typeof(global::Android.Views.View).Assembly,
            typeof(MvxAndroidSetup).Assembly,
            GetType().Assembly,
        };

        /// <summary>Finds the app's Setup class (in the given assembly, else in any loaded one), creates it and runs it, once per process.</summary>
        public static MvxAndroidSetup EnsureInitialized(Assembly appAssembly)
        {
            lock (SetupLock)
            {
                if (Instance == null)
                {
                    var setup = (MvxAndroidSetup)Activator.CreateInstance(FindSetupType(appAssembly), true);
                    setup.Initialize();
                }

                return Instance;
            }
        }

        public void Initialize()
        {
            lock (SetupLock)
            {
                if (IsInitialized)
                {
                    return;
                }

                Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(MvxAndroidCurrentTopActivity.Instance);

                InitializeFirstChance();

                var registry = new MvxTargetBindingFactoryRegistry();
                Mvx.IoCProvider.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);
                FillTargetFactories(registry);
                TargetBindingFactoryRegistry = registry;

                var presenter = CreateViewPresenter();
                Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
                Mvx.IoCProvider.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
                ViewPresenter = presenter;

                Mvx.IoCProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());

                var app = CreateApp();
                app.Initialize();

                InitializeLastChance();

                IsInitialized = true;
                Instance = Instance ?? this;
            }
        }

        /// <summary>Runs the app start the application registered (IMvxAppStart), if it has not run yet.</summary>
        public Task StartAsync()
        {
            var appStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
            return appStart.IsStarted ? Task.CompletedTask : appStart.StartAsync();
        }

        protected abstract MvxApplication CreateApp();

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected abstract IMvxAndroidViewPresenter CreateViewPresenter();

        protected virtual void InitializeLastChance()
        {
        }

        private static Type FindSetupType(Assembly appAssembly)
        {
            bool IsSetup(Type type) => typeof(MvxAndroidSetup).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters;

            var candidates = appAssembly == null ? new Type[0] : LoadableTypes(appAssembly).Where(IsSetup).ToArray();
            if (candidates.Length == 0)
            {
                candidates = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(LoadableTypes)
                    .Where(IsSetup)
                    .ToArray();
            }

            return candidates.OrderBy(t => t.Name == "Setup" ? 0 : 1).ThenBy(t => t.FullName, StringComparer.Ordinal).FirstOrDefault()
                   ?? throw new InvalidOperationException("No Setup class (a subclass of MvxAndroidSetup) found in the app.");
        }

        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}

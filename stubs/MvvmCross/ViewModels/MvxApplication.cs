// Stands in for MvvmCross core (not served here): small working replacement of the application class and its app start.
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// The platform Setup creates the app's subclass, calls Initialize, then resolves IMvxAppStart and
    /// awaits StartAsync.
    /// </summary>
    public class MvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Registers (lazily, so the navigation service may be registered later) an app start that
        /// navigates to TViewModel.
        /// </summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(
                () => new MvxAppStart<TViewModel>(Mvx.IoCProvider.Resolve<IMvxNavigationService>()));
        }
    }

    public interface IMvxAppStart
    {
        bool IsStarted { get; }

        Task StartAsync(object hint = null);
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public MvxAppStart(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public bool IsStarted { get; private set; }

        public async Task StartAsync(object hint = null)
        {
            await _navigationService.Navigate<TViewModel>();
            IsStarted = true;
        }
    }
}

using MvvmCross.ViewModels;
using Registrator.UI.ViewModels;

namespace Registrator.UI
{
    /// <summary>
    /// The application: Setup registers every service itself, so the app only names its start
    /// screen.
    /// </summary>
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            RegisterAppStart<LoginViewModel>();
        }
    }
}

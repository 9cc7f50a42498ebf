// Stands in for MvvmCross core (not served here): small working replacement of the navigation service.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Builds view models through Mvx.IoCProvider.IoCConstruct (constructor parameters resolved from the
    /// container), calls Prepare() and Prepare(param), starts Initialize into InitializeTask, then hands
    /// the view model to the IMvxViewPresenter registered in the container at that moment.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            return Navigate(typeof(TViewModel), presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            return Navigate(typeof(TViewModel), param, presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return Navigate(Construct(viewModelType), presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            if (!(Construct(viewModelType) is IMvxViewModel<TParameter> viewModel))
                throw new InvalidOperationException($"{viewModelType.FullName} does not take a parameter of type {typeof(TParameter).FullName}");

            return Navigate(viewModel, param, presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            viewModel.Prepare();
            return Show(viewModel, presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            viewModel.Prepare();
            viewModel.Prepare(param);
            return Show(viewModel, presentationBundle, cancellationToken);
        }

        public Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            return Presenter.Close(viewModel);
        }

        private static IMvxViewPresenter Presenter => Mvx.IoCProvider.Resolve<IMvxViewPresenter>();

        private static IMvxViewModel Construct(Type viewModelType)
        {
            if (!(Mvx.IoCProvider.IoCConstruct(viewModelType) is IMvxViewModel viewModel))
                throw new InvalidOperationException($"{viewModelType.FullName} is not a view model");

            return viewModel;
        }

        private static async Task<bool> Show(IMvxViewModel viewModel, IMvxBundle presentationBundle, CancellationToken cancellationToken)
        {
            viewModel.InitializeTask = MvxNotifyTask.Create(viewModel.Initialize);

            if (cancellationToken.IsCancellationRequested)
                return false;

            return await Presenter.Show(new MvxViewModelRequest(viewModel, presentationBundle));
        }
    }
}

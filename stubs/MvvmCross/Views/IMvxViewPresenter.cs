// Stands in for MvvmCross core (not served here): small working replacement of the presenter contract.
// The platform layer implements it and registers it in Mvx.IoCProvider as IMvxViewPresenter.
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    public interface IMvxViewPresenter
    {
        /// <summary>
        /// Shows a view for request.ViewModelInstance, a view model already constructed, prepared and
        /// initialized by the navigation service; the presenter drives its View* lifecycle from here on.
        /// </summary>
        Task<bool> Show(MvxViewModelRequest request);

        /// <summary>Closes the view showing this view model.</summary>
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

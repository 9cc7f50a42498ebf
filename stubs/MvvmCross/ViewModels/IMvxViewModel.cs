// Stands in for MvvmCross core (not served here): small working replacement of the view-model contracts.
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// The navigation service calls Prepare and Initialize (storing the started Initialize in
    /// InitializeTask); the platform presenter calls the View* members as the view goes through its life.
    /// </summary>
    public interface IMvxViewModel
    {
        void Prepare();

        Task Initialize();

        MvxNotifyTask InitializeTask { get; set; }

        void ViewCreated();

        void ViewAppeared();

        void ViewDisappearing();

        void ViewDisappeared();

        void ViewDestroy(bool viewFinishing = true);
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }
}

// Stands in for MvvmCross core (not served here): small working replacement of what navigation hands to the presenter.
using System;

namespace MvvmCross.ViewModels
{
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(IMvxViewModel viewModelInstance, IMvxBundle presentationBundle = null)
        {
            ViewModelInstance = viewModelInstance ?? throw new ArgumentNullException(nameof(viewModelInstance));
            PresentationBundle = presentationBundle;
        }

        public Type ViewModelType => ViewModelInstance.GetType();

        public IMvxViewModel ViewModelInstance { get; }

        public IMvxBundle PresentationBundle { get; }
    }
}

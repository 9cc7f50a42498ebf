/*
 * Shows a bound password dialog that hides the soft keyboard when its view model asks. After the
 * view is created, a one-way binding copies the view model's Interaction into this fragment's
 * Interaction property. The setter subscribes to that interaction's Requested event, and a true
 * value toggles the keyboard off through the password field's input method manager.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Registrator.Droid.Customs;
using Registrator.UI.ViewModels;

namespace Registrator.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register(nameof(DialogLoginView))]
    internal class DialogLoginView : MvvmCross.Droid.Support.V4.MvxDialogFragment<DialogLoginViewModel>
    {
        private IMvxInteraction<bool> _interaction;
        /// <summary>
        /// Set by the binding in OnViewCreated. The setter unsubscribes from the previous
        /// interaction before subscribing to the new one, so only the current interaction can call
        /// OnInteractionRequested.
        /// </summary>
        public IMvxInteraction<bool> Interaction
        {
            get => _interaction;

            set
            {
                if (_interaction != null)
                    _interaction.Requested -= OnInteractionRequested;

                _interaction = value;
                _interaction.Requested += OnInteractionRequested;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.frgmt_dialog_password, null);
            view.Background = Resources.GetDrawable(Resource.Drawable.round_corner, Application.Context.Theme);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            return view;
        }

        private EditTextPasswordView _passwordEditText;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The password field is looked up before the binding is applied, so HideKeyboard has a
            // context by the time a request can arrive.
            _passwordEditText = view.FindViewById<EditTextPasswordView>(Resource.Id.passwordEditText);

            MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<DialogLoginView, DialogLoginViewModel> set = this.CreateBindingSet<DialogLoginView, DialogLoginViewModel>();
            var bindingInteraction = set.Bind(this);
            // The binding is one-way: the view model's interaction flows into this view, and
            // nothing flows back.
            bindingInteraction.For(view => view.Interaction).To(viewModel => viewModel.Interaction).OneWay();
            set.Apply();
        }


        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            // ShowWhenLocked and DismissKeyguard let the dialog appear over the lock screen.
            dialog.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            return dialog;
        }

        /// <summary>
        /// ToggleSoftInput flips the soft keyboard's visibility. It runs only when the input method
        /// manager reports that it is active.
        /// </summary>
        private void HideKeyboard()
        {
            InputMethodManager imm = (InputMethodManager)_passwordEditText.Context.GetSystemService(Context.InputMethodService);
            if (imm.IsActive)
                imm.ToggleSoftInput(0, 0);
        }

        private void OnInteractionRequested(object sender, MvvmCross.Base.MvxValueEventArgs<bool> e)
        {
            // A true value hides the keyboard; a false value does nothing.
            if (e.Value)
                HideKeyboard();
        }
    }
}

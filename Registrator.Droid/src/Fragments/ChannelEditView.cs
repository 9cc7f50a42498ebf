/*
 * Fragment shown in MainViewModel's content frame for editing four channel limits: alarm max/min
 * and warning max/min. Once the view exists, it takes the inner EditText of each
 * EditLimitValidationView and hooks one shared TextChanged handler to all four, so any edit
 * re-checks every field. The check sets BlockValid on each value's BlockValueRule from the raw
 * text and then re-runs that value's validation. OnDestroyView removes the same four
 * subscriptions.
 */
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Registrator.Droid.Customs;
using Registrator.UI.ViewModels;
using Registrator.UI.Validation.Rules;
using System.Linq;

namespace Registrator.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    class ChannelEditView : MvxFragment<ChannelEditViewModel>
    {
        EditText _alarmMax;
        EditText _alarmMin;
        EditText _warningMax;
        EditText _warningMin;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // BindingInflate, rather than plain inflation, attaches the layout's MvvmCross
            // bindings to the ChannelEditViewModel.
            var v = this.BindingInflate(Resource.Layout.fragment_interval_edit, container, false);
            return v;
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The fields keep the inner EditText from the Value of each custom control, not the
            // control itself.
            _alarmMax = view.FindViewById<EditLimitValidationView>(Resource.Id.alarm_max).Value;
            _alarmMin = view.FindViewById<EditLimitValidationView>(Resource.Id.alarm_min).Value;
            _warningMax = view.FindViewById<EditLimitValidationView>(Resource.Id.warning_max).Value;
            _warningMin = view.FindViewById<EditLimitValidationView>(Resource.Id.warning_min).Value;

            // Despite its name the handler is shared: typing in any field runs CheckForEmpty on
            // all four fields, in the order alarm max, alarm min, warning max, warning min.
            _alarmMax.TextChanged += AlarmMaxOnAfterTextChanged;
            _alarmMin.TextChanged += AlarmMaxOnAfterTextChanged;
            _warningMax.TextChanged += AlarmMaxOnAfterTextChanged;
            _warningMin.TextChanged += AlarmMaxOnAfterTextChanged;
        }

        private void CheckForEmpty(EditText editText, ValidationObject<double> vm)
        {
            // A null EditText or a null Text is treated as empty text.
            string s = editText?.Text ?? "";
            // True for empty text, for text that is only a sign or separator, or for text
            // containing '+'. For example, "-" and "-." give true, "-5" and "2.5" give false, and
            // "1e+3" gives true.
            bool blockValid = s == "-" || s == "" || s == "." || s == "," || s == "-." || s.Contains('+');

            // When the value has no BlockValueRule, the flag is not set and Validate is not
            // called.
            var rule = vm.Validations.FirstOrDefault(x => x is BlockValueRule);
            if (rule != null)
            {
                (rule as BlockValueRule).BlockValid = blockValid;
                vm.Validate();
            }
        }

        private void AlarmMaxOnAfterTextChanged(object sender, TextChangedEventArgs e)
        {
            CheckForEmpty(_alarmMax, ViewModel.Model.AlarmMaxValue);
            CheckForEmpty(_alarmMin, ViewModel.Model.AlarmMinValue);
            CheckForEmpty(_warningMax, ViewModel.Model.WarningMaxValue);
            CheckForEmpty(_warningMin, ViewModel.Model.WarningMinValue);
        }

        public override void OnDestroyView()
        {
            // Unhooks the four handlers attached in OnViewCreated before the base teardown runs.
            _alarmMax.TextChanged -= AlarmMaxOnAfterTextChanged;
            _alarmMin.TextChanged -= AlarmMaxOnAfterTextChanged;
            _warningMax.TextChanged -= AlarmMaxOnAfterTextChanged;
            _warningMin.TextChanged -= AlarmMaxOnAfterTextChanged;
            base.OnDestroyView();
        }
    }
}

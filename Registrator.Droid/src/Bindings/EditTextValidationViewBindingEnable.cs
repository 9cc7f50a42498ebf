/*
 * Two-way binding of a view model bool to the CheckBox of an EditLimitValidationView; the checkbox
 * also decides whether the view's Value field can be edited. A user toggle reaches
 * HandleValueChanged through CheckedChange, which updates the field and reports the new state with
 * FireValueChanged. A model change goes through SetValueImpl, which sets the checkbox and the
 * field the same way. Dispose unhooks CheckedChange only if SubscribeToEvents attached it.
 */
namespace Registrator.Droid.Bindings
{
    using Android.Graphics;
    using Android.Widget;
    using MvvmCross.Binding;
    using MvvmCross.Binding.Bindings.Target;
    using System;
    using Droid.Customs;

    /// <summary>
    /// Привязка EditLimitValidationView состояния CheckBox.
    /// </summary>
    internal class EditTextValidationViewBindingEnable : MvxConvertingTargetBinding
    {
        /// <summary>
        /// True only after SubscribeToEvents has attached the CheckedChange handler. Dispose checks
        /// it before detaching.
        /// </summary>
        private bool _subscribed;

        /// <summary>
        /// Получить представление привязки.
        /// </summary>
        protected EditLimitValidationView View
        {
            get { return this.Target as EditLimitValidationView; }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="EditTextValidationViewBindingEnable"/> класс.
        /// </summary>
        /// <param name="target">Привязка.</param>
        public EditTextValidationViewBindingEnable(EditLimitValidationView target)
            : base(target)
        {

        }

        private void HandleValueChanged(object sender, EventArgs e)
        {
            var view = View;
            if (view == null)
            {
                return;
            }

            // The checkbox state is the single source for the field. Checked makes the Value field
            // editable with black text; unchecked makes it read-only with gray text.
            var b = view.CheckBox.Checked;

            view.Value.Enabled = b;

            view.Value.Focusable = b;
            view.Value.Clickable = b;
            view.Value.FocusableInTouchMode = b;
            view.Value.SetCursorVisible(b);
            view.Value.LongClickable = b;
            view.Value.SetTextColor(b ? Color.Black : Color.Gray);
            // Disabling the field also calls SetValidate(true). Enabling it leaves the validation
            // state as it was.
            if (!b)
            {
                view.SetValidate(true);
            }

            FireValueChanged(view.CheckBox.Checked);
        }

        /// <inheritdoc/>
        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        /// <inheritdoc/>
        public override void SubscribeToEvents()
        {
            var view = View;
            if (view == null)
            {
                MvxBindingLog.Error("Error - EditText is null in ValidationLimitViewBindingEnable");
                return;
            }

            view.CheckBox.CheckedChange += HandleValueChanged;
            _subscribed = true;
        }

        /// <inheritdoc/>
        public override Type TargetType => typeof(bool);

        /// <summary>
        /// Установить значение.
        /// </summary>
        /// <param name="target">Привязка.</param>
        /// <param name="value">значение.</param>
        protected override void SetValueImpl(object target, object value)
        {
            var view = (EditLimitValidationView)target;
            if (view == null)
            {
                return;
            }

            // Once SubscribeToEvents has run, assigning Checked from code can raise CheckedChange.
            // HandleValueChanged may therefore also run for a change that came from the model.
            view.CheckBox.Checked = (bool)value;

            if (value is bool v)
            {
                var b = v;

                // These are the same field settings as in HandleValueChanged. The field looks the
                // same whether the change came from the user or from the model.
                view.Value.Enabled = b;

                view.Value.Focusable = b;
                view.Value.Clickable = b;
                view.Value.FocusableInTouchMode = b;
                view.Value.SetCursorVisible(b);
                view.Value.LongClickable = b;
                view.Value.SetTextColor(b ? Color.Black : Color.Gray);

                if (!b)
                {
                    view.SetValidate(true);
                }
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);

            if (isDisposing)
            {
                var view = View;
                if ((view != null) && (_subscribed))
                {
                    view.CheckBox.CheckedChange -= HandleValueChanged;
                    _subscribed = false;
                }
            }
        }
    }
}

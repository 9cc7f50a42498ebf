/*
 * A password field with a show/hide eye button. The XML constructors inflate the PasswordEditText
 * layout, read a background drawable and hint from attributes, and start in the valid state with
 * the password hidden. SetValidate swaps the field between its normal and error backgrounds and
 * shows or hides the error text. A click on the eye runs ShowPassword, which flips the input type
 * between masked and visible text.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.Constraints;

namespace Registrator.Droid.Customs
{
    [Register("custom.views.EditTextPasswordView")]
    class EditTextPasswordView : ValidationView
    {
        private Context _context;
        private TextView _errorMsg;
        private EditText _value;
        private ImageView _eyeButton;
        /// <summary>
        /// Background for the valid state: the background_drawable attribute, or the simple edit
        /// text background when that attribute is absent.
        /// </summary>
        private Drawable _valueDrawable;
        private bool _showPassword;
        /// <summary>
        /// Horizontal padding in pixels from the EditPadding dimension; Convert.ToInt32 rounds the
        /// float, so 12.6 px becomes 13.
        /// </summary>
        private int _padding;

        public override TextView ErrorMsg
        {
            get => _errorMsg;
            set => _errorMsg = value;
        }

        public override EditText Value
        {
            get => _value;
            set => _value = value;
        }

        public EditTextPasswordView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public EditTextPasswordView(Context context) : base(context)
        {
        }

        public EditTextPasswordView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView(context, attrs);
        }

        public EditTextPasswordView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView(context, attrs);
        }

        public EditTextPasswordView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView(context, attrs);
        }

        private void InitView(Context context, IAttributeSet attrs)
        {
            _context = context;
            Inflate(context, Resource.Layout.PasswordEditText, this);
            _errorMsg = FindViewById<TextView>(Resource.Id.msg);
            _value = FindViewById<EditText>(Resource.Id.pass_edit_text);
            _eyeButton = FindViewById<ImageView>(Resource.Id.eye);
            _eyeButton.SetImageResource(Resource.Drawable.EyeOpen);

            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.PasswordEditText);
            _padding = Convert.ToInt32(_context.Resources.GetDimension(Resource.Dimension.EditPadding));
            _valueDrawable = a.GetDrawable(Resource.Styleable.PasswordEditText_background_drawable);
            if (_valueDrawable == null)
            {
                _valueDrawable = Resources.GetDrawable(Resource.Drawable.simple_edit_text_background, Application.Context.Theme);
            }
            _value.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
            _value.SetPadding(_padding, _value.PaddingTop, _padding, _value.PaddingBottom);

            var hint = a.GetString(Resource.Styleable.PasswordEditText_pass_hint);
            if (!string.IsNullOrEmpty(hint))
            {
                _value.Hint = hint;
            }

            // SetValidate(true) runs only after _valueDrawable is resolved, because the valid
            // branch assigns it as the field background.
            SetValidate(true);
            _eyeButton.Click += (sender, args) => ShowPassword();
            _showPassword = false;

            a.Recycle();
            
        }

        public override void SetValidate(bool isValid)
        {
            if (isValid)
            {
                // Invisible rather than Gone keeps the error text's space, so the field does not
                // move when validity changes.
                _errorMsg.Visibility = ViewStates.Invisible;
                // Assigning a background drawable can replace the view's padding with the
                // drawable's own, so both branches reapply the horizontal padding right after.
                _value.Background = _valueDrawable;
                // Android gives password input types a monospace typeface, so the default face is
                // set explicitly.
                _value.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                _value.SetPadding(_padding, _value.PaddingTop, _padding, _value.PaddingBottom);
            }
            else
            {
                _errorMsg.Visibility = ViewStates.Visible;
                _value.Background = Resources.GetDrawable(Resource.Drawable.simple_edit_text_error_background, Application.Context.Theme);
                _value.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                _value.SetPadding(_padding, _value.PaddingTop, _padding, _value.PaddingBottom);
            }

            _errorMsg.RequestLayout();
            _errorMsg.Invalidate();
            RequestLayout();
            Invalidate();
        }

        private void ShowPassword()
        {
            // Each click flips the flag. The first click shows the password with the closed eye;
            // the next hides it again with the open eye.
            _showPassword = !_showPassword;
            if (_showPassword)
            {
                _eyeButton.SetImageResource(Resource.Drawable.EyeClose);
                // The visible-password variation shows plain characters, and the no-suggestions
                // flag turns off keyboard suggestions for the field.
                _value.InputType = InputTypes.ClassText | InputTypes.TextVariationVisiblePassword | InputTypes.TextFlagNoSuggestions;
            }
            else
            {
                _eyeButton.SetImageResource(Resource.Drawable.EyeOpen);
                _value.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
            }
            _value.RequestLayout();
            _value.Invalidate();
            _eyeButton.RequestLayout();
            _eyeButton.Invalidate();
            RequestLayout();
            Invalidate();
        }
    }
}

/*
 * A general validated text field configured entirely from XML. The constructors inflate the
 * ValidateEditText layout and copy these attributes onto the inner EditText: text, error message,
 * input type, single-line mode, length and line limits, background, hint, accepted characters and
 * initial validity. SetValidate then switches between the configured background with hidden error
 * text and the error background with visible error text.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.Constraints;

namespace Registrator.Droid.Customs
{
    /// <summary>
    /// Layouts refer to this view by the registered Java name, which differs from the class name.
    /// </summary>
    [Register("custom.views.EditTextValidation")]
    class EditTextValidationView : ValidationView
    {
        private Context _context;
        private TextView _errorMsg;
        private EditText _value;
        private Drawable _valueDrawable;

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

        protected EditTextValidationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public EditTextValidationView(Context context) : base(context)
        {
        }

        public EditTextValidationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView(context, attrs);
        }

        public EditTextValidationView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView(context, attrs);
        }

        public EditTextValidationView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView(context, attrs);
        }
        
        private void InitView(Context context, IAttributeSet attrs)
        {
            _context = context;
            Inflate(context, Resource.Layout.ValidateEditText, this);
            _errorMsg = FindViewById<TextView>(Resource.Id.validation_error_tv);
            _value = FindViewById<EditText>(Resource.Id.validation_et);

            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ValidateEditText);
            _errorMsg.Text = a.GetString(Resource.Styleable.ValidateEditText_error_msg);
            _value.Text = a.GetString(Resource.Styleable.ValidateEditText_et_text);
            // When the attribute is missing the input type from the inflated layout is kept.
            _value.InputType = (InputTypes)a.GetInt(Resource.Styleable.ValidateEditText_et_inputType, (int)_value.InputType);
            
            
            // Single-line mode is skipped for the plain text password type, because setting it
            // installs a single-line transformation that replaces the password masking. The check
            // is an exact match, so other password combinations still get single-line mode. When
            // applied, it defaults to true.
            if (_value.InputType != (InputTypes.ClassText | InputTypes.TextVariationPassword))
            {
                _value.SetSingleLine(a.GetBoolean(Resource.Styleable.ValidateEditText_et_setSingleLine, true));
            }
            
            // -1 means the attribute is absent. The length filter is appended to the filters
            // already on the field rather than replacing them; for example, one existing filter
            // gives a new array of two with the length filter last.
            var maxLength = a.GetInt(Resource.Styleable.ValidateEditText_et_maxLength, -1);
            if (maxLength != -1)
            {
                var oldFilters = _value.GetFilters();
                var newFilters = new IInputFilter[oldFilters.Length + 1];
                System.Array.Copy(oldFilters, 0, newFilters, 0, oldFilters.Length);
                newFilters[oldFilters.Length] = new InputFilterLengthFilter(maxLength);
                _value.SetFilters(newFilters);
            }
            
            // -1 again means absent, which leaves the layout's line limit in place.
            var maxLines = a.GetInt(Resource.Styleable.ValidateEditText_et_maxLines, -1);
            if (maxLines != -1)
            {
                _value.SetMaxLines(maxLines);
            }
            
            // The et_background attribute overrides the default background used in the valid
            // state.
            _valueDrawable = a.GetDrawable(Resource.Styleable.ValidateEditText_et_background);
            if (_valueDrawable == null)
            {
                _valueDrawable = Resources.GetDrawable(Resource.Drawable.simple_edit_text_background, Application.Context.Theme);
            }
            
            var hint = a.GetString(Resource.Styleable.ValidateEditText_et_hint);
            if (!string.IsNullOrEmpty(hint))
            {
                _value.Hint = hint;
            }

            var digist = a.GetString(Resource.Styleable.ValidateEditText_et_digits);
            if (!string.IsNullOrEmpty(digist))
            {
                // DigitsKeyListener accepts only characters contained in the given string.
                _value.KeyListener = DigitsKeyListener.GetInstance(digist);
            }
            
            // Validity defaults to true. SetValidate runs after _valueDrawable is resolved because
            // the valid branch uses it.
            var isValide = a.GetBoolean(Resource.Styleable.ValidateEditText_et_isValid, true);
            SetValidate(isValide);
            
            _value.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
            
            a.Recycle();
        }

        public override void SetValidate(bool isValid)
        {
            if (isValid)
            {
                // Invisible keeps the error text's space, so the field does not shift when the
                // error appears.
                _errorMsg.Visibility = ViewStates.Invisible;
                _value.Background = _valueDrawable;
            }
            else
            {
                _errorMsg.Visibility = ViewStates.Visible;
                _value.Background = Resources.GetDrawable(Resource.Drawable.simple_edit_text_error_background, Application.Context.Theme);
            }
        }
    }
}

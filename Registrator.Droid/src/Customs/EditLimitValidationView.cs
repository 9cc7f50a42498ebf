/*
 * A limit input row. The XML constructors inflate the LimitEditText layout, keep its header, error
 * text, edit field and check box, and set the header text from the limit_header attribute. Callers
 * mark the entered value valid or invalid through SetValidate, which switches the error text, the
 * field background and the header's height together and then asks for a new layout.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.Constraints;
using Android.Text.Method;
using Android.Text;

namespace Registrator.Droid.Customs
{
    [Register("custom.views.EditLimitValidationView")]
    class EditLimitValidationView : ValidationView
    {
        private Context _context;
        private TextView _errorMsg;
        private EditText _value;
        private CheckBox _checkBox;
        private TextView _header;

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

        public CheckBox CheckBox
        {
            get => _checkBox;
            set => _checkBox = value;
        }

        public TextView Header
        {
            get => _header;
            set => _header = value;
        }

        protected EditLimitValidationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public EditLimitValidationView(Context context) : base(context)
        {
        }

        public EditLimitValidationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView(context, attrs);
        }

        public EditLimitValidationView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView(context, attrs);
        }

        public EditLimitValidationView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView(context, attrs);
        }

        private void InitView(Context context, IAttributeSet attrs)
        {
            _context = context;
            Inflate(context, Resource.Layout.LimitEditText, this);
            _header = FindViewById<TextView>(Resource.Id.limit_header);
            _errorMsg = FindViewById<TextView>(Resource.Id.error_msg);
            _value = FindViewById<EditText>(Resource.Id.edit_limit_et);
            _checkBox = FindViewById<CheckBox>(Resource.Id.limit_check_box);
           
            // The styled attribute array is recycled once the header text is read; an absent
            // limit_header yields a null string.
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.LimitEditText);

            Header.Text = a.GetString(Resource.Styleable.LimitEditText_limit_header);
            a.Recycle();
        }

        public override void SetValidate(bool isValid)
        {
            if (isValid)
            {
                
                // Valid: the header fills its parent's height and the error text is Gone, so it
                // takes no space.
                _header.LayoutParameters.Height = ViewGroup.LayoutParams.MatchParent;
                _errorMsg.Visibility = ViewStates.Gone;
                _value.Background = Android.App.Application.Context.GetDrawable(Resource.Drawable.simple_edit_text_background);
            }
            else
            {
                // Invalid: the header wraps its content, the error text is shown, and the field
                // gets the error background.
                _header.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                _errorMsg.Visibility = ViewStates.Visible;
                _value.Background = Android.App.Application.Context.GetDrawable(Resource.Drawable.simple_edit_text_error_background);
            }
            
            // Changing LayoutParameters.Height in place does not by itself start a layout pass, so
            // each changed view and this container request layout and a redraw.
            _header.RequestLayout();
            _header.Invalidate();
            _errorMsg.RequestLayout();
            _errorMsg.Invalidate();
            RequestLayout();
            Invalidate();
        }
    }
}

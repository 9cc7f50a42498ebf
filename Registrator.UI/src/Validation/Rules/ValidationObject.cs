/*
 * Wraps one bindable value together with its list of rules and reruns them on each change,
 * publishing the outcome through Errors, ErrorMessage and IsValid for the view. Setting Value
 * validates first and then raises ValueChange; switching IsEditable also revalidates, and a
 * non-editable object counts as valid. Rules are added straight into the Validations list, which
 * is not itself observed, so adding a rule doesn't revalidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Registrator.UI.Validation.Rules
{
    public class ValidationObject<T> : MvxNotifyPropertyChanged
    {
        public delegate void ValueChangeHandler(object sender, T e);
        
        public event ValueChangeHandler ValueChange; 
        
        List<IValidationRule<T>> validations = new List<IValidationRule<T>>();
        public List<IValidationRule<T>> Validations
        {
            get => validations;
            private set
            {
                if (Equals(validations, value))
                    return;

                validations = value;
                RaisePropertyChanged(() => Validations);
            }
        }

        MvxObservableCollection<string> errors;
        public MvxObservableCollection<string> Errors
        {
            get => errors;
            set
            {
                if (Equals(errors, value))
                    return;

                errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        T _value;
        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value))
                    return;
                _value = value;
                RaisePropertyChanged(() => Value);
                // Validate also assigns IsValid itself; ValueChange fires after validation, so
                // handlers already see the new IsValid.
                IsValid = Validate();
                ValueChange?.Invoke(this,_value);
            }
        }

        string errorMessage;
        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                if (string.Equals(errorMessage, value, StringComparison.Ordinal))
                    return;

                errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        bool isValid;
        public bool IsValid
        {
            get => isValid;
            set
            {
                if (isValid == value)
                    return;

                isValid = value;
                RaisePropertyChanged(() => IsValid);
            }
        }

        private bool _isEditable;
        public bool IsEditable
        {
            get=>_isEditable;
            set
            {
                if (_isEditable == value)
                    return;
                _isEditable = value;
                RaisePropertyChanged(()=>IsEditable);
                IsValid = Validate();
            }
        }
        /// <summary>
        /// Errors must exist before IsEditable is set, since that setter calls Validate, which
        /// clears Errors. The IsEditable step validates with no rules and sets IsValid true, which
        /// DefaultValidate then overrides.
        /// </summary>
        public ValidationObject(bool DefaultValidate = true)
        {
            Errors = new MvxObservableCollection<string>();
            IsEditable = true;
            IsValid = DefaultValidate;
        }

        /// <summary>
        /// If value equals the default of T, such as null for strings, the Value setter returns
        /// early and nothing validates; rules added after construction don't run until Value
        /// changes or Validate is called.
        /// </summary>
        public ValidationObject(T value, bool isEditable = true)
        {
            Errors = new MvxObservableCollection<string>();
            IsValid = true;
            IsEditable = isEditable;
            Value = value;
        }

        public bool Validate()
        {
            Errors.Clear();
            ErrorMessage = "";
            // Returns true without touching IsValid; the IsEditable setter assigns the result.
            if (!IsEditable)
                return true;
            // Every rule is checked, so Errors lists each failing message in rule order and
            // ErrorMessage shows the first of them.
            var errorList = (from v in Validations
                where !v.Check(Value)
                select v.ValidationMessage).ToList();

            foreach (var error in errorList)
            {
                Errors.Add(error);
            }
            IsValid = !Errors.Any();
            if (!IsValid)
                ErrorMessage = Errors.First();
            return IsValid;
        }
    }

}

// Stand-in for Mono.Android's Android.Text and Android.Text.Method (Android is the host and is not on this
// machine): input types, text change event data, input filters and the digits key listener, kept as given.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 0x00000001,
        ClassNumber = 0x00000002,
        TextVariationPassword = 0x00000080,
        TextVariationVisiblePassword = 0x00000090,
        NumberFlagSigned = 0x00001000,
        NumberFlagDecimal = 0x00002000,
        TextFlagNoSuggestions = 0x00080000,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Editable is a plain string in this stub, unlike Mono.Android, where it is an IEditable
        /// that a handler can change.
        /// </summary>
        public AfterTextChangedEventArgs(string editable)
        {
            Editable = editable;
        }

        public string Editable { get; }
    }

    /// <summary>
    /// There is no Filter method here, unlike Android's InputFilter.
    /// </summary>
    public interface IInputFilter
    {
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
    }

    public class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        private DigitsKeyListener(string accepted)
        {
            Accepted = accepted;
        }

        public string Accepted { get; }

        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(accepted);
    }
}

// Stands in for MvvmCross.Binding (MvvmCross's binding layer, not served here): the binding modes the
// project's target bindings report and the binding log they write errors to.
namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        OneWay,
        TwoWay,
    }

    /// <summary>Binding errors go to the device log (Android.Util.Log, tag "MvxBind").</summary>
    public static class MvxBindingLog
    {
        public static void Error(string message)
        {
            global::Android.Util.Log.Error("MvxBind", message);
        }
    }
}

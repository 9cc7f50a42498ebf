// Stands in for MvvmCross core (not served here): small working replacement of the static Mvx entry point.
using MvvmCross.IoC;

namespace MvvmCross
{
    /// <summary>
    /// The process-wide IoC container the app's Setup fills and its view models and services read.
    /// </summary>
    public static class Mvx
    {
        private static readonly IMvxIoCProvider _ioCProvider = new MvxIoCContainer();

        public static IMvxIoCProvider IoCProvider => _ioCProvider;
    }
}

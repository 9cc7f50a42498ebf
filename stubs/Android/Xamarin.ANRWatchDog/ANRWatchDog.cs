// Stand-in for Xamarin.ANRWatchDog (Android is the host and is not on this machine): only the interceptor
// interface that the project's code implements; nothing else of the watchdog is called.
namespace Xamarin.ANRWatchDog
{
    public class ANRWatchDog
    {
        public interface IANRInterceptor
        {
            /// <summary>Given how long the main thread has been blocked (ms); returns how long to wait before reporting (ms).</summary>
            long Intercept(long duration);
        }
    }
}

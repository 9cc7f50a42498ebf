/*
 * On an ANR watchdog report, stops the updater and returns 22000 minus the blocked duration, so
 * 5000 ms blocked gives 17000.
 */
using Registrator.Core;
using Xamarin.ANRWatchDog;

namespace Registrator.Droid.Services
{
    public class StopUpdateAnrInterceptor : ANRWatchDog.IANRInterceptor
    {
        public long Intercept(long duration)
        {
            long timeout = -duration + 22000;
            MvvmCross.Mvx.IoCProvider.Resolve<IManagmentFacade>().StopUpdate();
            return timeout;
        }
    }
}

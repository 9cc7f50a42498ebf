/*
 * Checks on a timer whether the updater behind IManagmentFacade is frozen. When it is, the updater
 * is stopped and started again with the stored settings, and both steps are logged to App Center
 * as handled errors. Start creates the timer on its first call and only reschedules it on later
 * calls.
 */
using Microsoft.AppCenter.Crashes;
using Registrator.Core;
using Registrator.Core.Settings;
using System;
using System.Threading;

namespace Registrator.Droid.Services
{
    public class UpdaterWatchDog
    {
        private Timer timer;
        private IManagmentFacade managment;
        private ISettingsFacade settings;

        public UpdaterWatchDog(IManagmentFacade managment, ISettingsFacade settings)
        {
            this.managment = managment;
            this.settings = settings;
        }

        public void Start(TimeSpan dueTime, TimeSpan delay)
        {
            if (timer == null)
            {
                // The timer first fires after dueTime and then every delay; the state argument
                // goes to TimerCallback, which reads the field instead.
                timer = new Timer(TimerCallback, managment, dueTime, delay);
            }
            else
            {
                timer.Change(dueTime, delay);
            }
        }

        /// <summary>
        /// The timer does not wait for this async work, so a restart that runs longer than the
        /// period can overlap the next tick.
        /// </summary>
        private async void TimerCallback(object args)
        {
            if (managment.IsUpdaterFreeze())
            {
                Crashes.TrackError(new Exception("UpdaterWatchDog restart updater"));
                // StopUpdate's task finishes before StartUpdate is called again with the same
                // settings.
                await managment.StopUpdate();
                managment.StartUpdate(settings);
                Crashes.TrackError(new Exception("UpdaterWatchDog updater restarted"));
            }
        }

        public void Stop()
        {
            // After Dispose the field is cleared, so a later Start creates a new timer.
            timer?.Dispose();
            timer = null;
        }
    }
}

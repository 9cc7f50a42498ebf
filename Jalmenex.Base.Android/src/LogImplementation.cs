/*
 * Forwards tagged messages to Android's Log class, with each static method passing its tag and
 * message unchanged to the Log call of the same severity level.
 */
using Android.Util;

namespace Jalmenex.Base.Android
{
    public class LogImplementation
    {
        public static void Debug(string TAG, string message)
        {
            Log.Debug(TAG, message);
        }

        public static void Error(string TAG, string message)
        {
            Log.Error(TAG, message);
        }

        public static void Info(string TAG, string message)
        {
            Log.Info(TAG, message);
        }

        public static void Verbose(string TAG, string message)
        {
            Log.Verbose(TAG, message);
        }

        /// <summary>
        /// Warn sits between Info and Error in Android's severity order.
        /// </summary>
        public static void Warn(string TAG, string message)
        {
            Log.Warn(TAG, message);
        }
    }
}

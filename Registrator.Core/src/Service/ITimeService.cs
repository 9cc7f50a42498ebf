/*
 * Sets the system time, or switches time and timezone to network sources.
 */
using System;

namespace Registrator.Core.Service {
    public interface ITimeService {
        void SetTime(DateTime time);
        void SetMode(bool networkTime, bool networkTimezone);
    }
}

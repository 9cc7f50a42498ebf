/*
 * Declares FilterType for view models, and DateTimeFilterType choosing date, time or combined
 * date-time.
 */
namespace Registrator.UI.ViewModels
{
    public enum FilterType
    {
        User,
        Channel,
        Event,
        EventType,
        System
    }
}

namespace Registrator.UI.Models
{
    public enum DateTimeFilterType
    {
        Date,
        Time,
        DateTime
    }
}

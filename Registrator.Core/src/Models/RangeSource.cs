/*
 * Chooses which alarm or warning limit, or a fixed value, supplies a range.
 */
namespace Registrator.Core.Models
{
    public enum RangeSource
    {
        AlarmMax = 0,
        AlarmMin = 1,
        WarningMax = 2,
        WarningMin = 3,
        StaticValue = 4,
    }
}

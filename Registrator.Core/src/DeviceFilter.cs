/*
 * Selects which devices to include: all, inputs only or outputs only.
 */
namespace Registrator.Core
{
    public enum DeviceFilter
    {
        All,
        Input,
        Output
    }
}

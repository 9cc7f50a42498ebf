/*
 * Relay output state; Error is 0, so an unset value reads as Error.
 */
namespace Registrator.Core.Models {
    public enum RelayState {
        Error,
        On,
        Off
    }
}

/*
 * Serial frame formats given as data bits, parity (N, O, E) and stop bits.
 */
namespace Registrator.Core.Models.Managment {
    public enum SerialSetup {
        _8N1,
        _8N2,
        _8O1,
        _8O2,
        _8E1,
        _8E2
    }
}

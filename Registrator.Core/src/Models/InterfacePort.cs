/*
 * USB ports are 0 and 1; Ethernet is 100, Wifi 101, Cellular 102.
 */
namespace Registrator.Core.Models {
    public enum InterfacePort {
        USBCOM1,
        USBCOM2,
        Ethernet = 100,
        Wifi,
        Cellular
    }
}

/*
 * Each member's value equals the number in its name, so casting to int gives the rate directly.
 */
namespace Registrator.UI.Models
{
    public enum DataRateEnum
    {
        Speed1200 = 1200,
        Speed2400 = 2400,
        Speed4800 = 4800,
        Speed9600 = 9600,
        Speed14400 = 14400,
        Speed19200 = 19200,
        Speed38400 = 38400,
        Speed57600 = 57600,
        Speed115200 = 115200
    }
}

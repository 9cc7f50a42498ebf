namespace UsbFlash.Android.Driver.Scsi
{
    /// <summary>
    /// The logical unit failed TEST UNIT READY (no medium, or not ready yet).
    /// </summary>
    internal class UnitNotReady : Java.IO.IOException
    {
        public UnitNotReady() : base("Unit not ready")
        {
        }
    }
}

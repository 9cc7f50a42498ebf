/*
 * A partition exposing its file system and volume label.
 */
using UsbFlash.Android.Fs;

namespace UsbFlash.Android.Partition
{
    public interface IPartition
    {
        IFileSystem FileSystem { get; }

        string VolumeLabel { get; }
    }
}

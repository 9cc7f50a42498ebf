namespace UsbFlash.Android.Fs
{
    /// <summary>
    /// File system interface fo
    /// 
    /// accessing the file system
    /// of the fat32 filesystem,
    /// verification of the mbr/vbr,
    /// capabilities to read/write files.
    /// 
    /// Partition
    ///  \_ Partition Entry
    ///     \_ Block Device Driver
    ///        \_ FileSystem
    ///
    /// https://en.wikipedia.org/wiki/Design_of_the_FAT_file_system
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// The root of the file system's directory tree.
        /// </summary>
        IUsbFile RootDirectory { get; }
        string VolumeLabel { get; }

        long Capacity { get; }
        long OccupiedSpace { get; }
        long FreeSpace { get; }

        /// <summary>
        /// Sizes are reported in bytes.
        /// </summary>
        int ChunkSize { get; }
        int Type { get; }
    }
}

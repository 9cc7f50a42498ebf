/*
 * Describes a file or directory on a USB file system, linked to its parent and searchable by path.
 * Reads and writes take an offset and a ByteBuffer, MemoryStream or byte array; other members
 * create, list, move and delete entries and report timestamps and length.
 */
using System.Collections.Generic;
using Java.Nio;
using System.IO;

namespace UsbFlash.Android.Fs
{
    public interface IUsbFile
    {
        bool IsDirectory { get; }
        string Name { get; }

        string AbsolutePath { get; }
        IUsbFile Parent { get; }
        IUsbFile Search(string path);
        long CreatedAt();
        long LastModified();
        long LastAccessed();

        long Length { get; }

        List<string> List();
        List<IUsbFile> ListFiles();
        void Read(long offset, ByteBuffer destination);
        void Read(long offset, MemoryStream destination);
        void Read(long offset, byte[] destination);

        void Write(long offset, ByteBuffer source);
        void Write(long offset, MemoryStream source);
        void Write(long offset, byte[] source);

        void Flush();
        void Close();
        bool IsRoot { get; }
        IUsbFile CreateDirectory(string name);
        IUsbFile CreateFile(string name);
        IUsbFile MoveTo(IUsbFile destination);
        void Delete();
    }
}

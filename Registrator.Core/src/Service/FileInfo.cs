/*
 * Plain data about one file: name, extension, creation and last-write times and full path.
 */
using System;

namespace Registrator.Core.Service
{
    public class FileInfo
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public DateTime CreationDT { get; set; }

        public DateTime LastWriteTime { get; set; }

        public string FullPath { get; set; }
    }
}

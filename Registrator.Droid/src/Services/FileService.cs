/*
 * Reads, writes, lists and deletes files under one base folder fixed at construction. Every file
 * or directory name passed in is joined to that folder, so callers work with relative names.
 * GetFiles returns entries sorted by last write time, oldest first, each converted to a FileInfo
 * with the name split from its extension. Save catches write errors and only prints them, while
 * Load and the other methods let exceptions reach the caller.
 */
using Android.Content;
using Android.Icu.Text;
using Android.Net;
using Android.Widget;
using Java.Lang;
using Java.Net;
using Java.Nio;
using MvvmCross;
using Org.Xmlpull.V1;
using Registrator.Core.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using static Android.Content.ContentResolver;
using FileInfo = Registrator.Core.Service.FileInfo;
using Path = System.IO.Path;

namespace Registrator.Droid.Services
{
    public class FileService : IFileService
    {
        string _folderPath;

        public FileService(string folderPath)
        {
            _folderPath = folderPath;
        }

        public bool DeleteFile(string fileName, string directoryName)
        {
            // Path.Combine discards the base folder when directoryName is a rooted path.
            string folderRelativePath = Path.Combine(_folderPath, directoryName);

            string path = Path.Combine(folderRelativePath, fileName);

            // Returns false only when the directory is missing. A missing file inside an existing
            // directory still gives true, because File.Delete does not throw for an absent file.
            if (!System.IO.Directory.Exists(folderRelativePath))
            {
                return false;
            }

            System.IO.File.Delete(path);

            return true;
        }

        public IEnumerable<string> GetDirectories(string path)
        {
            // Returns full paths rather than names, and throws when the combined directory does
            // not exist.
            return System.IO.Directory.GetDirectories(Path.Combine(_folderPath, path));
        }

        public FileInfo[] GetFiles(string directoryName)
        {
            string folderRelativePath = Path.Combine(_folderPath, directoryName);

            if (!System.IO.Directory.Exists(folderRelativePath))
            {
                return new FileInfo[0];
            }

            // Ascending LastWriteTime puts the oldest file first. For example, report.csv becomes
            // Name report and Extension .csv, with the dot kept.
            var list = new System.IO.DirectoryInfo(folderRelativePath)
                .GetFiles().OrderBy(f => f.LastWriteTime).ToArray();

            FileInfo[] fInfos = new FileInfo[list.Length];

            for (int i = 0; i < fInfos.Length; i++)
            {
                fInfos[i] = new FileInfo()
                {
                    Name = Path.GetFileNameWithoutExtension(list[i].Name),
                    Extension = list[i].Extension,
                    CreationDT = list[i].CreationTime,
                    LastWriteTime = list[i].LastWriteTime,
                    FullPath = Path.Combine(folderRelativePath, list[i].Name),
                };
            }

            return fInfos;

        }

        public string Load(string fileName)
        {
            string txt = System.IO.File.ReadAllText(Path.Combine(_folderPath, fileName));

            return txt;
        }

        public void Save(string fileName, string content)
        {
            try
            {
                System.IO.File.WriteAllText(Path.Combine(_folderPath, fileName), content);
            }
            catch (System.Exception ex)
            {
                // The caller gets no indication that the save did not happen.
                System.Console.WriteLine(ex);
            }
        }
    }
}

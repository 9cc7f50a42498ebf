/*
 * Runs the shared update workflow. It reads a JSON manifest from a source, copies each listed file
 * into a folder named after the build version, checks every file's MD5, then saves the manifest
 * beside them. Subclasses supply only how the manifest is read (GetFileUpdateInfo) and how one
 * file is copied (DownloadFile). UpdateInfo is the shared state: GetUpdateInfo, GetLocalUpdateInfo
 * and DownloadFiles set it, Download works on whatever it holds, and when it is null DownloadFiles
 * fetches the manifest first. The manifest written to <dest>/<BuildVersion>/<jsonFileName> is
 * exactly the path GetLocalUpdateInfo later reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Jalmenex.Base;

namespace DALMELIO.Updater
{
    public abstract class BaseUpdater : IBaseUpdater
    {
        /// <summary>
        /// Default source address; public methods take an optional override, and a null argument
        /// falls back to this value.
        /// </summary>
        protected readonly string url;
        /// <summary>
        /// Manifest file name, appended to the source address and reused as the local file name
        /// inside each version folder.
        /// </summary>
        protected readonly string jsonFileName;
        /// <summary>
        /// Root folder under which each build gets its own subfolder named by BuildVersion.
        /// </summary>
        protected readonly string destinationPath;
        /// <summary>
        /// When true, subclasses skip the "already present with matching size and MD5" shortcut and
        /// always copy.
        /// </summary>
        protected readonly bool alwaysDownloadFiles;

        public BaseUpdater(string url, string jsonFileName, string destinationPath = null, bool alwaysDownloadFiles = false)
        {
            this.url = url;
            this.jsonFileName = jsonFileName;
            this.destinationPath = destinationPath;
            this.alwaysDownloadFiles = alwaysDownloadFiles;
        }

        /// <summary>
        /// Manifest shared by every operation; outside code can only read it, while subclasses and
        /// this assembly replace it.
        /// </summary>
        public IUpdateInfo UpdateInfo { get; protected internal set; }

        /// <summary>
        /// Validates the address and file name, then hands "&lt;url&gt;/&lt;jsonFileName&gt;" to
        /// the subclass; a base "root" with "info.json" gives "root/info.json". Exceptions become
        /// UnknownError with their message instead of propagating.
        /// </summary>
        public Result<IUpdateInfo, UpdateInfoError> GetUpdateInfo(string url = null)
        {
            try
            {
                var currentUrl = url ?? this.url;
                if (string.IsNullOrWhiteSpace(currentUrl))
                {
                    return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.InvalidUrl, string.Empty);
                }

                if (string.IsNullOrWhiteSpace(jsonFileName))
                {
                    return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.InvalidJsonFile, string.Empty);
                }
                
                return GetFileUpdateInfo($"{currentUrl}/{jsonFileName}");
            }
            catch (Exception ex)
            {
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.UnknownError, ex.Message);
            }
        }
        /// <summary>
        /// Runs the synchronous version on the thread pool, with no cancellation.
        /// </summary>
        public async Task<Result<IUpdateInfo, UpdateInfoError>> GetUpdateInfoAsync(string url = null)
        {
            return await Task.Run(() => GetUpdateInfo(url));
        }
        
        /// <summary>
        /// Finds the newest locally stored build by treating integer-named subfolders as versions
        /// and ignoring all other names. With subfolders "3", "12" and "tmp", the manifest is
        /// loaded from "&lt;folder&gt;/12/&lt;jsonFileName&gt;". Only a successful load replaces
        /// UpdateInfo.
        /// </summary>
        public Result<IUpdateInfo, UpdateInfoError> GetLocalUpdateInfo(string folderPath = null)
        {
            var currentFolderPath = folderPath ?? destinationPath;
            if (string.IsNullOrWhiteSpace(currentFolderPath))
            {
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.InvalidLocalDir, string.Empty);
            }

            var dir = new DirectoryInfo(currentFolderPath);
            if (!dir.Exists)
            {
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.NoExistLocalDir, string.Empty);
            }
            
            var dirs = dir.GetDirectories();
            if (!dirs.Any())
            {
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.NoLocalData, string.Empty);
            }

            var versions = new List<int>();
            foreach (var directoryInfo in dirs)
            {
                if (int.TryParse(directoryInfo.Name, out var version))
                {
                    versions.Add(version);
                }
            }

            // Subfolders exist, but none has a numeric name.
            if (!versions.Any())
            {
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.NoLocalData, string.Empty);
            }

            var maxVersion = versions.Max();
            var result = LoadJsonFile(string.Format("{0}/{1}/{2}", currentFolderPath, maxVersion, jsonFileName));
            if (!result.IsError)
            {
                UpdateInfo = result.Data;
            }

            return result;
        }
        
        /// <summary>
        /// Downloads whatever manifest UpdateInfo currently holds; when it is null, DownloadFiles
        /// fetches the manifest first.
        /// </summary>
        public Result<IUpdateInfo, DownloadUpdateError> Download(IProgress<int> progress, CancellationToken token, string url = null, string folderPath = null)
        {
            return DownloadFiles(UpdateInfo, url, progress, token, folderPath);
        }

        /// <summary>
        /// The token is also given to Task.Run, so a token cancelled before the task starts
        /// surfaces as TaskCanceledException and maps to Cancel. Cancellation during copying comes
        /// back from the subclass as a Cancel result instead.
        /// </summary>
        public async Task<Result<IUpdateInfo, DownloadUpdateError>> DownloadAsync(IProgress<int> progress, CancellationToken token, string url = null, string folderPath = null)
        {
            try
            {
                return await Task.Run(() => DownloadFiles(UpdateInfo, url, progress, token, folderPath), token);
            }
            catch (TaskCanceledException)
            {
                return new Result<IUpdateInfo, DownloadUpdateError>(DownloadUpdateError.Cancel, "");
            }
            catch (Exception ex)
            {
                return new Result<IUpdateInfo, DownloadUpdateError>(DownloadUpdateError.UnknownError, ex.Message);
            }
        }
        
        /// <summary>
        /// Reports whether every file of the given manifest, or of UpdateInfo when null, sits under
        /// destinationPath/&lt;BuildVersion&gt; with the right MD5. It looks only at
        /// destinationPath, never at a folder override passed to Download. An empty Apks list
        /// passes, and any exception yields false.
        /// </summary>
        public bool CheckIfAllFilesIsExist(IUpdateInfo info = null)
        {
            try
            {
                if (info == null)
                {
                    info = UpdateInfo;
                }

                if (info == null)
                {
                    return false;
                }

                // Manifests saved after a complete download carry is_downloaded true, so a
                // manifest loaded from disk returns here without hashing.
                if (info.IsDownloaded)
                {
                    return true;
                }

                var dest = string.Format("{0}/{1}", destinationPath, info.BuildVersion);
                foreach (var fileInfo in info.Apks)
                {
                    var path = Path.Combine(dest, fileInfo.Url);
                    // An entry whose Url resolves outside the version folder fails the whole
                    // check.
                    if (!IsInsideFolder(dest, path))
                    {
                        return false;
                    }

                    if (new FileInfo(path).Exists)
                    {
                        if (CheckCorrectSum(path, fileInfo.Md5))
                        {
                            continue;
                        }
                    }

                    return false;
                }

                // Only the concrete UpdateInfo has a settable flag; other IUpdateInfo
                // implementations are left unchanged.
                if (info is UpdateInfo ui)
                {
                    ui.IsDownloaded = true;
                }
                
                return true;
            }
            catch (Exception)
            {
                //ignore
            }
            
            return false;
        }

        public async Task<bool> CheckIfAllFilesIsExistAsync(IUpdateInfo info = null)
        {
            return await Task.Run(() => CheckIfAllFilesIsExist(info));
        }

        /// <summary>
        /// Reads the manifest at the combined address built by GetUpdateInfo. Both implementations
        /// here also store a successful result in UpdateInfo.
        /// </summary>
        protected abstract Result<IUpdateInfo, UpdateInfoError> GetFileUpdateInfo(string fileName);
        
        /// <summary>
        /// Copies the manifest entries in order and stops at the first failure. File i of count
        /// goes from "&lt;url&gt;/&lt;Url&gt;" to "&lt;dest&gt;/&lt;BuildVersion&gt;/&lt;Url&gt;",
        /// and the index and count let the subclass scale progress across all files. Only after
        /// every file succeeds is the manifest marked downloaded and saved into the version folder.
        /// </summary>
        private Result<IUpdateInfo, DownloadUpdateError> DownloadFiles(IUpdateInfo data, string url, IProgress<int> progress, CancellationToken token, string folderPath)
        {
            var realUrl = url ?? this.url;

            if (string.IsNullOrWhiteSpace(realUrl))
            {
                return new Result<IUpdateInfo, DownloadUpdateError>(DownloadUpdateError.InvalidUrl, string.Empty);
            }
            
            if (data == null)
            {
                // No manifest is held yet, so it is fetched from the same address and kept for
                // later calls.
                var infoResult = GetUpdateInfo(realUrl);
                if (infoResult.IsError)
                {
                    // The error is cast by number; codes 1 to 4 carry the same names in both
                    // enums.
                    return new Result<IUpdateInfo, DownloadUpdateError>((DownloadUpdateError)infoResult.ErrorCode, infoResult.Message);
                }
                

                data = infoResult.Data;
                UpdateInfo = data;
            }
            
            // A manifest with no files counts as invalid, not as a finished download.
            if (!data.Apks.Any())
            {
                return new Result<IUpdateInfo, DownloadUpdateError>(DownloadUpdateError.InvalidUpdateInfo, string.Empty);
            }
            
            try
            {
                var destPath = folderPath ?? destinationPath;
                if (string.IsNullOrWhiteSpace(destPath))
                {
                    return new Result<IUpdateInfo, DownloadUpdateError>(DownloadUpdateError.InvalidFolder, string.Empty);
                }

                var folderName = string.Format("{0}/{1}", destPath, data.BuildVersion);
                // CreateDirectory does nothing when the folder exists, so repeated downloads reuse
                // it.
                Directory.CreateDirectory(folderName);
                var sumArray = 0;
                var count = data.Apks.Count;
                for (var i = 0; i < count; i++)
                {
                    var info = data.Apks[i];
                    var dest = folderName + "/" + info.Url;
                    // Rejects entries whose Url resolves outside the version folder, such as one
                    // starting with "../", before anything is written.
                    if (!IsInsideFolder(folderName, dest))
                    {
                        // The manifest is passed along with the error code to this constructor.
                        return new Result<IUpdateInfo, DownloadUpdateError>(true, DownloadUpdateError.InvalidUpdateInfo, string.Empty, data);
                    }

                    var urlResult = DownloadFile(info.Md5, i, count, realUrl + "/" + info.Url, dest, progress, token);
                    if (urlResult.IsError)
                    {
                        // Only a cancelled copy is removed. The subclass's finally block has
                        // already closed its streams, so no open handle holds the partial file.
                        if (urlResult.ErrorCode == DownloadUpdateError.Cancel)
                        {
                            File.Delete(dest);
                        }
                        return new Result<IUpdateInfo, DownloadUpdateError>(true, urlResult.ErrorCode, urlResult.Message, data);
                    }

                    // Size is the subclass result: the bytes copied, or the existing file's length
                    // when the copy was skipped.
                    info.Size = urlResult.Data;
                    info.IsDownloaded = true;
                    sumArray += urlResult.Data;
                }
                
                if (data is UpdateInfo ui)
                {
                    ui.IsDownloaded = true;
                }
                
                // Saved as "<dest>/<BuildVersion>/<jsonFileName>", the path GetLocalUpdateInfo
                // looks for.
                SaveJsonFile(data, Path.Combine(folderName, jsonFileName));
                
                return new Result<IUpdateInfo, DownloadUpdateError>(data);
            }
            catch (Exception ex)
            {
                return new Result<IUpdateInfo, DownloadUpdateError>(DownloadUpdateError.UnknownError, ex.Message);
            }
        }

        protected abstract Result<int, DownloadUpdateError> DownloadFile(string checkHash, int fileNumber, int filesCount, string sourceURL, string destinationPath, IProgress<int> progress, CancellationToken token);

        /// <summary>
        /// Returns true when path, after "." and ".." are resolved, starts with folder plus a
        /// trailing separator. The appended separator stops a sibling such as "12x" from matching
        /// folder "12". The comparison is ordinal, so any case difference counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Hashes the file with MD5 and compares the hex text with checkHash, ignoring case. Hash
        /// bytes AB 01 become "AB-01" from BitConverter and then "ab01" after the hyphens are
        /// removed and the text is lowercased.
        /// </summary>
        protected bool CheckCorrectSum(string destinationPath, string checkHash)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(destinationPath))
                {
                    //convert to string hash code
                    var hash = md5.ComputeHash(stream);
                    var str1 = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                    var str2 = checkHash.ToLowerInvariant();
                    return str1 == str2;
                }
            }
        }
        
        /// <summary>
        /// A missing file gives NoExistLocalFile, and read or parse errors give UnknownError. The
        /// JSON is read into the concrete UpdateInfo, whose IsDownloaded flag can be set later.
        /// </summary>
        protected Result<IUpdateInfo, UpdateInfoError> LoadJsonFile(string sourcePath)
        {
            try
            {
                if (!File.Exists(sourcePath))
                {
                    return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.NoExistLocalFile, string.Empty);
                }
                var file = File.ReadAllText(sourcePath);
                return new Result<IUpdateInfo, UpdateInfoError>(JsonConvert.DeserializeObject<UpdateInfo>(file));
            }
            catch (Exception ex)
            {
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.UnknownError, ex.Message);
            }
        }
        
        /// <summary>
        /// Overwrites any existing file with indented JSON, which includes the is_downloaded flag.
        /// </summary>
        protected Result<IUpdateInfo, DownloadUpdateError> SaveJsonFile(IUpdateInfo updateInfo, string destinationPath)
        {
            try
            {
                File.WriteAllText(destinationPath, JsonConvert.SerializeObject(updateInfo, Formatting.Indented));
                return new Result<IUpdateInfo, DownloadUpdateError>(updateInfo);
            }
            catch (Exception ex)
            {
                return new Result<IUpdateInfo, DownloadUpdateError>(DownloadUpdateError.UnknownError, ex.Message);
            }
        }
    }
}

/*
 * Reads updates from a directory such as a mounted drive. The base url is a folder path, the
 * manifest is read from <url>/<jsonFileName> as a local file, and each file is copied with
 * FileStream. UsbDetached clears UpdateInfo, so the next Download reads the manifest again from
 * the source. Copying follows the HTTP steps: skip a file that is already identical, copy in 256
 * KiB chunks with progress, then verify the MD5.
 */
using System;
using System.Threading;
using Jalmenex.Base;

namespace DALMELIO.Updater
{
    public class UsbUpdater : BaseUpdater, IUsbUpdater
    {
        public UsbUpdater(string url, string jsonFileName, string destinationPath = null, bool alwaysDownloadFiles = false) 
            : base(url, jsonFileName, destinationPath, alwaysDownloadFiles)
        {
        }
        
        /// <summary>
        /// DownloadFiles then finds no manifest and reads a fresh one before copying.
        /// </summary>
        public void UsbDetached()
        {
            UpdateInfo = null;
        }

        /// <summary>
        /// Reuses LoadJsonFile, so a missing manifest returns NoExistLocalFile; only a success
        /// replaces UpdateInfo.
        /// </summary>
        protected override Result<IUpdateInfo, UpdateInfoError> GetFileUpdateInfo(string fileName)
        {
            var result = LoadJsonFile(fileName);
            if (result.IsError)
            {
                return result;
            }

            UpdateInfo = result.Data;
            return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfo);
        }

        protected override Result<int, DownloadUpdateError> DownloadFile(string checkHash, int fileNumber, int filesCount, string sourceURL, string destinationPath, IProgress<int> progress, CancellationToken token)
        {
            System.IO.Stream outStream = null;
            System.IO.Stream inStream = null;
            var sum = 0;

            try
            {
                if (token.IsCancellationRequested)
                {
                    return new Result<int, DownloadUpdateError>(true, DownloadUpdateError.Cancel, string.Empty, 0);
                }

                var bufferSize = 262144;
                progress.Report(100 * fileNumber / filesCount);
                
                // The source length in bytes, used for both the skip check and the progress math;
                // a missing source throws here and ends as UnknownError.
                var size = (int) new System.IO.FileInfo(sourceURL).Length;
                if (!alwaysDownloadFiles)
                {
                    var fi = new System.IO.FileInfo(destinationPath);
                    if (fi.Exists && fi.Length == size && CheckCorrectSum(destinationPath, checkHash))
                    {
                        return new Result<int, DownloadUpdateError>(size);
                    }
                }

                outStream = new System.IO.FileStream(destinationPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                var buffer = new byte[bufferSize];
                inStream = new System.IO.FileStream(sourceURL, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // An empty source breaks on the first read, before any division by size.
                while (inStream.CanRead)
                {
                    var num = inStream.Read(buffer, 0, buffer.Length);
                    if (num <= 0)
                    {
                        break;
                    }
                    outStream.Write(buffer, 0, num);
                    sum += num;
                    var percent = (100L * fileNumber / filesCount) + ((100L * sum) / (size * filesCount));
                    progress.Report((int) percent);
                    if (token.IsCancellationRequested)
                    {
                        return new Result<int, DownloadUpdateError>(true, DownloadUpdateError.Cancel, string.Empty, 0);
                    }
                }
                outStream.Flush();
            }
            catch (Exception ex)
            {
                // Every exception, such as an unreadable source or destination, becomes
                // UnknownError; this path has no connection errors.
                return new Result<int, DownloadUpdateError>(DownloadUpdateError.UnknownError, ex.Message);
            }
            finally
            {
                inStream?.Close();
                outStream?.Close();
            }

            // The hash is computed only after both streams have been closed in the finally block.
            if (!CheckCorrectSum(destinationPath, checkHash))
            {
                return new Result<int, DownloadUpdateError>(DownloadUpdateError.CheckSumError, string.Empty);
            }

            progress.Report(100 * (fileNumber + 1) / filesCount);
            return new Result<int, DownloadUpdateError>(sum);
        }
    }
}

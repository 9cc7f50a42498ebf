/*
 * Fetches the manifest and files over HTTP with HttpWebRequest. GetFileUpdateInfo requests the
 * manifest with the process's default credentials and parses it straight from the response.
 * DownloadFile streams one file to disk in 256 KiB chunks, reports progress scaled over all files,
 * and then checks the file's MD5. Every request uses the shared static TimeOut, and failures
 * become result codes rather than exceptions.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Jalmenex.Base;
using DALMELIO.Updater.Extensions;

namespace DALMELIO.Updater
{
    public class HttpUpdater : BaseUpdater, IHttpUpdater
    {
        /// <summary>
        /// Shared by all instances and read on each request, so a change affects every later
        /// request; 15 seconds becomes 15000 ms.
        /// </summary>
        public static TimeSpan TimeOut = TimeSpan.FromSeconds(15d);
        
        public HttpUpdater(string url, string jsonFileName, string destinationPath = null, bool alwaysDownloadFiles = false)
            : base(url, jsonFileName, destinationPath, alwaysDownloadFiles)
        {
        }

        /// <summary>
        /// GetResponse throws WebException for most failing statuses, and those become
        /// ConnectionError. The explicit status check covers non-OK responses that do not throw.
        /// </summary>
        protected override Result<IUpdateInfo, UpdateInfoError> GetFileUpdateInfo(string fileName)
        {
            HttpWebResponse response = null;
            try
            {
                var request = WebRequest.Create(fileName) as HttpWebRequest;
                request.Credentials = CredentialCache.DefaultCredentials;
                SetTimeOuts(request);
                response = request.GetResponse() as HttpWebResponse;
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return new Result<IUpdateInfo, UpdateInfoError>(
                        UpdateInfoError.ConnectionError, string.Format("Статус: {0}, {1}", response.StatusCode, response.StatusDescription));
                }
                
                // Stored as well, so Download can use it without another request.
                UpdateInfo = response.DeserializeResponseAsJson<UpdateInfo>();
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfo);
            }
            catch (HttpRequestException ex)
            {
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.ConnectionError, ex.Message);
            }
            catch (WebException ex)
            {
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.ConnectionError, ex.Message);
            }
            catch (Exception ex)
            {
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.UnknownError, ex.Message);
            }
            finally
            {
                // Runs on every path, including the early return for a bad status.
                response?.Dispose();
            }
        }

        /// <summary>
        /// Copies one file from sourceURL to destinationPath and returns the byte count. Progress
        /// climbs from 100*fileNumber/filesCount to 100*(fileNumber+1)/filesCount. A cancelled
        /// token returns Cancel with 0 bytes, and BaseUpdater then deletes the partial file.
        /// </summary>
        protected override Result<int, DownloadUpdateError> DownloadFile(string checkHash, int fileNumber, int filesCount, string sourceURL, string destinationPath, IProgress<int> progress, CancellationToken token)
        {
            System.IO.Stream outStream = null;
            System.IO.Stream inStream = null;
            HttpWebResponse response = null;
            int sum = 0;
            
            try
            {
                if (token.IsCancellationRequested)
                {
                    return new Result<int, DownloadUpdateError>(true, DownloadUpdateError.Cancel, string.Empty, 0);
                }

                var bufferSize = 262144;
                // File index 1 of 4 starts at 25.
                progress.Report(100 * fileNumber / filesCount);
                var request = WebRequest.Create(sourceURL) as HttpWebRequest;
                SetTimeOuts(request);
                response = request.GetResponse() as HttpWebResponse;
                if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.PartialContent)
                {
                    return new Result<int, DownloadUpdateError>(DownloadUpdateError.ConnectionError, 
                        string.Format("Статус: {0}, {1}", response.StatusCode, response.StatusDescription));
                }
                
                inStream = response.GetResponseStream();
                var size = response.ContentLength;

                // The request has already been sent. If the existing file matches the server's
                // Content-Length and MD5, the body is never read, and the size is returned without
                // the final progress report.
                if (!alwaysDownloadFiles)
                {
                    var fi = new System.IO.FileInfo(destinationPath);
                    if (fi.Exists && fi.Length == size && CheckCorrectSum(destinationPath, checkHash))
                    {
                        return new Result<int, DownloadUpdateError>((int) size);
                    }
                }

                // FileMode.Create truncates any earlier file at this path.
                outStream = new System.IO.FileStream(destinationPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                var buffer = new byte[bufferSize];
                while (inStream.CanRead)
                {
                    var num = inStream.Read(buffer, 0, buffer.Length);
                    if (num <= 0)
                    {
                        break;
                    }

                    outStream.Write(buffer, 0, num);
                    sum += num;
                    // Computed in long because 100*sum as an int would overflow once sum passes
                    // about 21.4 MB. At half of file 1 of 4, this gives 25 + 12 = 37.
                    var percent = (100L * fileNumber / filesCount) + ((100L * sum) / (size * filesCount));
                    progress.Report((int) percent);
                    // Checked after each chunk, so cancellation takes effect within one buffer.
                    if (token.IsCancellationRequested)
                    {
                        return new Result<int, DownloadUpdateError>(true, DownloadUpdateError.Cancel, string.Empty, 0);
                    }
                }
                outStream.Flush();
            }
            catch (HttpRequestException ex)
            {
                return new Result<int, DownloadUpdateError>(DownloadUpdateError.ConnectionError, ex.Message);
            }
            catch (WebException ex)
            {
                // A 416 status is reported as its own code; every other web failure, including one
                // with no response, is ConnectionError.
                if (ex.Response == null || ((HttpWebResponse)ex.Response).StatusCode != HttpStatusCode.RequestedRangeNotSatisfiable)
                {
                    return new Result<int, DownloadUpdateError>(DownloadUpdateError.ConnectionError, ex.Message);
                }
                
                return new Result<int, DownloadUpdateError>(DownloadUpdateError.RequestedRangeNotSatisfiable, ex.Message);
            }
            catch (Exception ex)
            {
                return new Result<int, DownloadUpdateError>(DownloadUpdateError.UnknownError, ex.Message);
            }
            finally
            {
                // Runs on every path, so a returned Cancel leaves no handle on the partial file.
                inStream?.Close();
                response?.Dispose();
                outStream?.Close();
            }
            
            // Reached only after the input stream ends normally; the closed output file is
            // reopened and hashed.
            if (!CheckCorrectSum(destinationPath, checkHash))
            {
                return new Result<int, DownloadUpdateError>(DownloadUpdateError.CheckSumError, string.Empty);
            }
            
            // The last file, index 3 of 4, reports 100.
            progress.Report(100 * (fileNumber + 1) / filesCount);
            return new Result<int, DownloadUpdateError>(sum);
        }

        /// <summary>
        /// Applies one value to the connect, read/write and 100-continue waits.
        /// </summary>
        private void SetTimeOuts(HttpWebRequest request)
        {
            var timeouts = (int) TimeOut.TotalMilliseconds;
            request.Timeout = timeouts;
            request.ReadWriteTimeout = timeouts;
            request.ContinueTimeout = timeouts;
        }
    }
}

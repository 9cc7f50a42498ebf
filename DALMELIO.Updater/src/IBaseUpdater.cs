/*
 * Public contract of an updater: fetch the remote manifest, load the newest local one, download
 * the listed files with progress and cancellation, and check files on disk. Each operation has a
 * synchronous form and a Task form, and optional url or folder arguments override the constructor
 * defaults.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalmenex.Base;

namespace DALMELIO.Updater
{
    public interface IBaseUpdater
    {
        IUpdateInfo UpdateInfo { get; }

        Result<IUpdateInfo, UpdateInfoError> GetUpdateInfo(string url = null);
        Task<Result<IUpdateInfo, UpdateInfoError>> GetUpdateInfoAsync(string url = null);
        
        Result<IUpdateInfo, UpdateInfoError> GetLocalUpdateInfo(string folderPath = null);
        
        Result<IUpdateInfo, DownloadUpdateError> Download(IProgress<int> progress, CancellationToken token, string url = null, string folderPath = null);
        Task<Result<IUpdateInfo, DownloadUpdateError>> DownloadAsync(IProgress<int> progress, CancellationToken token, string url = null, string folderPath = null);
        
        bool CheckIfAllFilesIsExist(IUpdateInfo info = null);
        Task<bool> CheckIfAllFilesIsExistAsync(IUpdateInfo info = null);
    }
}

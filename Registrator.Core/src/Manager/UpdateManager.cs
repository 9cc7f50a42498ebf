/*
 * Finds, downloads and installs application updates from a list of HTTP servers and from a
 * connected USB drive, each through its own updater object. The server list is read from a JSON
 * file at construction and rewritten after each successful download, and the last server that
 * answered is tried first on the next download. Version checks run on demand, on a periodic timer,
 * and whenever a USB drive is attached or changed. Both kinds of check compare the found build
 * number with BuildVersion and raise NewVersion when it is higher. Boolean flags keep overlapping
 * checks or downloads of the same kind from running at once; a second caller gets a
 * GettingProgress or DownloadingProgress error instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Jalmenex.Base;
using Registrator.Core.Usb;
using Registrator.Core.Users;
using DALMELIO.Updater;
using Xamarin.Essentials;
using Timer = System.Timers.Timer;
using UpdateInfoOrErrorEmpty =
    Jalmenex.Base.Result<DALMELIO.Updater.IUpdateInfo, DALMELIO.Updater.UpdateInfoError>;

namespace Registrator.Core.Manager
{
    public class UpdateManager : IUpdateManager 
    {
        /// <summary>
        /// The interval is in milliseconds, so 3.6e+6 is one hour until StartTimer or
        /// SetTimerInterval changes it.
        /// </summary>
        private readonly Timer timer = new Timer(3.6e+6);

        private IHttpUpdater httpUpdater;
        private IUsbUpdater usbUpdater;
        private IActualVersionManager actualVersionManager;
        private IUserManager userManager;

        private readonly string serverListPath;

        /// <summary>
        /// These flags guard server and USB version checks; while one is set, a second check of
        /// that kind returns GettingProgress straight away.
        /// </summary>
        private bool isUpdateInfoGetting;
        private bool isUpdateInfoGettingFromUsb;

        private bool isDownloading;
        private bool isDownloadingFromUsb;

        /// <summary>
        /// Holds the outcome of the latest server or USB check, both of which write it;
        /// CheckNewVersion returns it to callers that waited for a running check.
        /// </summary>
        private UpdateInfoOrErrorEmpty currentResult;

        private IUsbFacade _usbFacade;

        public UpdateManager(int version,
            string jsonFileName,
            string folder,
            string serverListPath,
            IActualVersionManager actualVersionManager,
            IUserManager userManager,
            IUsbFacade usbFacade)
        {
            this.BuildVersion = version;
            this.serverListPath = serverListPath;
            this.actualVersionManager = actualVersionManager;
            this.userManager = userManager;

            ServerList = LoadServerList(serverListPath);
            // A null folder falls back to the app data directory, and both updaters store their
            // files there.
            var targetFolder = folder ?? FileSystem.AppDataDirectory;

            // Only the first listed server is passed here; DownloadAsync and GetUpdateInfoAsync
            // get an explicit URL on each call.
            this.httpUpdater = new HttpUpdater(
                ServerList.FirstOrDefault()?.Url ?? "not found",
                jsonFileName,
                destinationPath: targetFolder);

            // The USB updater is given no base location; the drive path is passed on each call.
            this.usbUpdater = new UsbUpdater(
                "",
                jsonFileName,
                destinationPath: targetFolder);

            // Attach and change events share one handler, so both trigger a USB version check.
            timer.Elapsed += (sender, e) => InnerHandleTimer();

            usbFacade.Changed += this.UsbOnChanged;
            usbFacade.Attached += this.UsbOnChanged;
            usbFacade.Detached += this.UsbOnDetached;
            this._usbFacade = usbFacade;
        }

        ~UpdateManager()
        {
            _usbFacade.Changed -= this.UsbOnChanged;
            _usbFacade.Attached -= this.UsbOnChanged;
            _usbFacade.Detached -= this.UsbOnDetached;
            this.timer.Stop();
            this.timer.Dispose();
        }

        #region Props

        public int BuildVersion { get; private set; }

        public ServerUrl[] ServerList
        {
            get;
        }

        public string LastValidUrl { get; private set;}

        public bool IsNewVersion
        {
            get;
            private set;
        }

        public bool IsNewVersionFromUsb
        {
            get;
            private set;
        }

        public (bool, IUpdateInfo) VersionOnServer
        {
            get
            {
                // An update counts as available only when it is strictly newer than the running
                // build, but the info is returned either way, so callers can show a same or older
                // version.
                return
                (
                    httpUpdater.UpdateInfo != null && httpUpdater.UpdateInfo.BuildVersion > BuildVersion,
                    httpUpdater.UpdateInfo
                );
            }
        }

        public (bool, IUpdateInfo) VersionOnUsb
        {
            get
            {
                return
                (
                    usbUpdater.UpdateInfo != null && usbUpdater.UpdateInfo.BuildVersion > BuildVersion,
                    usbUpdater.UpdateInfo
                );
            }
        }

        #endregion

        #region Events

        // NEW VERSION
        public event EventHandler<IUpdateInfo> NewVersion;

        // LOST VERSION
        public event EventHandler<IUpdateInfo> LostVersion;

        #endregion


        public async Task<UpdateInfoOrErrorEmpty> CheckNewVersion(bool checkLocal = false)
        {
            // Any connected USB drive is checked first and awaited, so USB results and events come
            // before the server check starts.
            if(_usbFacade.IsUsbAvailable)
                await InnerCheckNewVersionFromUsb(_usbFacade.GetConnectedUsb().Data);

            if (isUpdateInfoGetting)
            {
                // Polls every 250 ms until the running check ends, then hands back its stored
                // outcome instead of starting a second round of requests.
                while (isUpdateInfoGetting)
                {
                    await Task.Delay(250);
                }

                return currentResult;
            }

            // Forcing the check makes it contact the servers even while a download is running.
            var result = await InnerCheckNewVersion(true);
            // When every server fails, the locally saved update info is used to raise NewVersion
            // if it is newer, but the server error is still what is returned.
            if (result.IsError && checkLocal)
            {
                var localVersionInfoResult = httpUpdater.GetLocalUpdateInfo();
                if (localVersionInfoResult.IsError)
                    return localVersionInfoResult;

                await CheckVersion(localVersionInfoResult.Data);
            }

            return result;
        }

        public async Task<UpdateInfoOrErrorEmpty> IsDownloaded()
        {
            // With update info already in memory, the file check is skipped when a download is
            // running or the info is already marked downloaded; otherwise the files on disk are
            // checked first.
            if (httpUpdater.UpdateInfo != null)
            {
                if (isDownloading || httpUpdater.UpdateInfo.IsDownloaded)
                {
                    return new UpdateInfoOrErrorEmpty(httpUpdater.UpdateInfo);
                }

                await httpUpdater.CheckIfAllFilesIsExistAsync();
                return new UpdateInfoOrErrorEmpty(httpUpdater.UpdateInfo);
            }


            // Without info in memory, the locally saved update info is loaded instead; a load
            // error is returned as it is.
            var resultData = httpUpdater.GetLocalUpdateInfo();
            if (resultData.IsError)
            {
                return resultData;
            }

            if (isDownloading)
            {
                return resultData;
            }

            await httpUpdater.CheckIfAllFilesIsExistAsync(resultData.Data);
            return resultData;
        }

        public bool IsDownloaded(IUpdateInfo info)
        {
            if (isDownloading)
            {
                return false;
            }

            // Both sides are interfaces, so == compares references: info must be the very instance
            // the HTTP updater holds, not an equal copy.
            return httpUpdater.UpdateInfo != null && httpUpdater.UpdateInfo == info &&
                   httpUpdater.CheckIfAllFilesIsExist(info);
        }

        public bool IsDownloadedFromUsb(IUpdateInfo info)
        {
            if (isDownloading)
            {
                return false;
            }

            return (usbUpdater.UpdateInfo != null && usbUpdater.UpdateInfo == info &&
                    usbUpdater.CheckIfAllFilesIsExist(info));
        }

        public async Task<bool> IsDownloadedAsync(IUpdateInfo info)
        {
            return await Task.Run(() => IsDownloaded(info));
        }

        public async Task<Result<IUpdateInfo, DownloadUpdateError>> Download(IProgress<int> progress,
            CancellationToken token, Action<int, int> send)
        {
            if (isDownloading)
            {
                return new Result<IUpdateInfo, DownloadUpdateError>(DownloadUpdateError.DownloadingProgress,
                    string.Empty);
            }

            try
            {
                int current = 1;
                // Counts the steps reported through send. For example, with two servers and a last
                // valid URL that is not in the list, length is 3 and the calls are send(1,3),
                // send(2,3), send(3,3).
                int length = ServerList.Length;


                isDownloading = true;

                var result = new Result<IUpdateInfo, DownloadUpdateError>(DownloadUpdateError.UnknownError, string.Empty);
                var LastValidUrlValid = !string.IsNullOrWhiteSpace(this.LastValidUrl);
                if (LastValidUrlValid)
                {
                    if (!ServerList.Any(it => it.Url == LastValidUrl))
                    {
                        length++;
                    }

                    send(current, length);

                    // The server that last answered a version check is tried first. NotFound ends
                    // the whole download, while any other error falls through to the listed
                    // servers.
                    result = await httpUpdater.DownloadAsync(progress, token, LastValidUrl);
                    if (result.IsError)
                    {
                        if (result.ErrorCode == DownloadUpdateError.NotFound)
                        {
                            return result;
                        }
                    }
                    else
                    {
                        // The downloaded info carries a fresh server list; it is saved to disk but
                        // ServerList in memory is unchanged, so the new list takes effect on the
                        // next construction.
                        SaveServerList(result.Data.ServerUrls, serverListPath);
                        return result;
                    }

                    current++;
                }

                foreach (var serverUrl in ServerList)
                {
                    // Skipped because it was already tried above; its step was counted once, so
                    // current stays in step with length.
                    if (LastValidUrlValid && serverUrl.Url == LastValidUrl)
                        continue;

                    send(current, length);


                    result = await httpUpdater.DownloadAsync(progress, token, serverUrl.Url);
                    if (result.IsError)
                    {
                        // Errors other than NotFound move on to the next server; after the last
                        // one, its error is returned.
                        if (result.ErrorCode != DownloadUpdateError.NotFound)
                        {
                            continue;
                        }
                        else
                        {
                            return result;
                        }
                    }

                    SaveServerList(result.Data.ServerUrls, serverListPath);

                    return result;
                }

                // Reached when every server failed with an error other than NotFound; the result
                // holds the last error.
                return result;
            }
            finally
            {
                // The flag is reset in finally, so an exception or cancellation still allows the
                // next download.
                isDownloading = false;
            }
        }

        public async Task<Result<IUpdateInfo, DownloadUpdateError>> DownloadFromUsb(IProgress<int> progress,
            CancellationToken token, Action<int, int> send)
        {

            if (isDownloadingFromUsb)
            {
                return new Result<IUpdateInfo, DownloadUpdateError>(DownloadUpdateError.DownloadingProgress,
                    String.Empty);
            }

            try
            {
                isDownloadingFromUsb = true;
                // A USB download is reported as a single step.
                send(1, 1);

                var result = await usbUpdater.DownloadAsync(progress, token,
                    _usbFacade.GetConnectedUsb()?.Data?.Path);

                if (result.IsError)
                    return result;

                SaveServerList(result.Data.ServerUrls, serverListPath);

                return result;
            }
            finally
            {
                isDownloadingFromUsb = false;
            }
        }

        public Result<bool> Install(IUpdateInfo info)
        {
            // Both updaters are compared, and either or both may match, resetting their
            // new-version flags; BuildVersion then equals the installed build, so later checks no
            // longer report it as new.
            if (httpUpdater.UpdateInfo != null && httpUpdater.UpdateInfo.BuildVersion == info.BuildVersion)
            {
                BuildVersion = httpUpdater.UpdateInfo.BuildVersion;
                IsNewVersion = false;
            }

            if (usbUpdater.UpdateInfo != null && usbUpdater.UpdateInfo.BuildVersion == info.BuildVersion)
            {
                BuildVersion = usbUpdater.UpdateInfo.BuildVersion;
                IsNewVersionFromUsb = false;
            }

            // The new version is recorded and the user logged out whether or not an updater
            // matched, and the result is always success.
            actualVersionManager.SetNewVersion(info.BuildVersion);
            userManager.LogOut();
            return new Result<bool>(true);
        }

        public bool IsTimerRunning => timer.Enabled;

        public void StartTimer(int interval = -1)
        {
            // A zero or negative interval keeps the current one, one hour if nothing else was set.
            if (interval > 0)
            {
                timer.Interval = interval;
            }

            timer.Start();
        }

        public void SetTimerInterval(int interval)
        {
            timer.Interval = interval;
        }

        public void SetTimerInterval(TimeSpan timeSpan)
        {
            // Fractional milliseconds are truncated by the cast; System.Timers.Timer throws
            // ArgumentException for an interval of zero or less.
            this.SetTimerInterval((int) timeSpan.TotalMilliseconds);
        }

        public void StopTimer()
        {
            timer.Enabled = false;
            timer.Stop();
        }

        private async void UsbOnChanged(object sender, UsbChangedEventArgs e)
        {
            // A change event without a new drive carries nothing to check.
            if(e.NewUsb == null)
                return;

            await InnerCheckNewVersionFromUsb(e.NewUsb);

        }

        private void UsbOnDetached(object sender, UsbChangedEventArgs e)
        {
            usbUpdater.UsbDetached();
            IsNewVersionFromUsb = false;
            // Handlers receive null as the info, since the lost version is not passed on.
            LostVersion?.Invoke(this, null);
        }


        private async Task<Result<IUpdateInfo, UpdateInfoError>> InnerCheckNewVersionFromUsb(UsbDevice usbDevice)
        {
            if (isUpdateInfoGettingFromUsb)
            {
                return new Result<IUpdateInfo, UpdateInfoError>(UpdateInfoError.GettingProgress, string.Empty);
            }

            try
            {
                isUpdateInfoGettingFromUsb = true;


                // The result is stored in the shared field, so a caller waiting in CheckNewVersion
                // can also receive a USB outcome.
                currentResult = await usbUpdater.GetUpdateInfoAsync(usbDevice.Path);
                if (currentResult.IsError)
                {
                    return currentResult;
                }


                await this.CheckVersionFromUsb(currentResult.Data);


                return currentResult;
            }
            finally
            {
                isUpdateInfoGettingFromUsb = false;
            }
        }


        private async Task CheckVersionFromUsb(IUpdateInfo updateInfo)
        {
            // The flag is recomputed on every check, so an equal or older build clears it and
            // raises no event.
            IsNewVersionFromUsb = updateInfo.BuildVersion > BuildVersion;
            if (IsNewVersionFromUsb)
            {
                // The file check is awaited before NewVersion is raised.
                await usbUpdater.CheckIfAllFilesIsExistAsync(updateInfo);
                this.NewVersion?.Invoke(this, updateInfo);
            }
        }

        private void InnerHandleTimer()
        {
            // Elapsed can still fire after the timer is stopped, so a stopped timer is checked for
            // and ignored here.
            if (!IsTimerRunning)
            {
                return;
            }

            // The task is not awaited; its outcome reaches callers only through NewVersion,
            // IsNewVersion and the stored result.
            InnerCheckNewVersion(false);
        }

        private async Task<UpdateInfoOrErrorEmpty> InnerCheckNewVersion(bool force)
        {
            // While downloading, a timer check reuses the info already held instead of contacting
            // the servers, so it does not interfere with the download.
            if (force == false && isDownloading == true)
            {
                if (httpUpdater.UpdateInfo == null) 
                    return new UpdateInfoOrErrorEmpty(UpdateInfoError.GettingProgress, string.Empty);

                this.currentResult = new UpdateInfoOrErrorEmpty(httpUpdater.UpdateInfo);
                return this.currentResult;
            }

            if (isUpdateInfoGetting)
            {
                return new UpdateInfoOrErrorEmpty(UpdateInfoError.GettingProgress, string.Empty);
            }

            
            try
            {
                isUpdateInfoGetting = true;


                // Servers are tried in list order and the first one that answers wins, becoming
                // LastValidUrl for the next download; if all fail, the last error is returned.
                foreach (var server in ServerList)
                {
                    currentResult = await httpUpdater.GetUpdateInfoAsync(server.Url);
                    if (currentResult.IsError)
                        continue;

                    LastValidUrl = server.Url;
                    await this.CheckVersion(currentResult.Data);

                    break;
                }


                return currentResult;
            }
            finally
            {
                isUpdateInfoGetting = false;
            }
        }



        private async Task CheckVersion(IUpdateInfo updateInfo)
        {
            // As with USB, only a strictly higher build is new; the file check is awaited before
            // NewVersion is raised.
            IsNewVersion = updateInfo.BuildVersion > BuildVersion;
            if (IsNewVersion)
            {
                await httpUpdater.CheckIfAllFilesIsExistAsync(updateInfo);
                this.NewVersion?.Invoke(this, updateInfo);
            }
        }

        private ServerUrl[] LoadServerList(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    var it = JsonConvert.DeserializeObject<ServerUrl[]>(File.ReadAllText(path));
                    // A missing file, unreadable JSON, a null array or an empty array all fall
                    // through to the two built-in servers, so ServerList is never empty.
                    if (it.Any())
                    {
                        return it;
                    }
                }
            }
            catch (Exception)
            {
            }


            return new ServerUrl[] 
            {
                new ServerUrl() { Url = "https://ftp.vendor.example/MobileSoft/Registrator" },
                new ServerUrl() { Url = "http://203.0.113.10/RG10" }
            };
        }


        private Result<bool> SaveServerList(ServerUrl[] serverList, string destinationPath)
        {
            try
            {
                // Creates the folder first so the file can be written on first run; any failure
                // comes back as error code 3 with the exception message.
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                File.WriteAllText(destinationPath, JsonConvert.SerializeObject(serverList, Formatting.Indented));
                return new Result<bool>(true);
            }
            catch (Exception e)
            {
                return new Result<bool>(3, e.Message);
            }
        }
    }
}

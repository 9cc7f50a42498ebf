/*
 * Drives the dialog that downloads the update from the server and then offers to install it.
 * Initialize starts TryLoadUpdate, which asks the update manager to download the server build
 * while progress and attempt callbacks update the bound text. It then leaves the view in exactly
 * one of the loading, finished or error states. The four commands are created on first access and
 * cached. Try-again repeats the download with a new cancellation source, and install-now installs
 * the build from the last successful download and closes the application.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Jalmenex.Base;
using Registrator.Core;
using Registrator.Core.Manager;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using DALMELIO.Updater;

namespace Registrator.UI.ViewModels
{
    public class DialogProgressDownloadViewModel : MvxViewModel
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IUpdateManager _updateManager;
        private readonly IRegistratorManager _registratorManager;

        /// <summary>
        /// Each TryLoadUpdate creates a new source before its first await. So CancelDialogCommand
        /// always targets the latest download, and the field is already set once Initialize has
        /// returned.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        private bool _isLoading;
        /// <summary>
        /// The three state flags exclude each other: each setter first calls ResetView to clear all
        /// three, then stores its own value. Setting IsError to true during loading therefore ends
        /// with only IsError true, while assigning false to any flag clears them all.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;

                ResetView();
                
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => IsLoading);
            }
        }

        private bool _isFinish;
        public bool IsFinish
        {
            get => _isFinish;
            set
            {
                if (_isFinish == value)
                    return;

                ResetView();

                _isFinish = value;
                RaisePropertyChanged(() => IsFinish);
                RaisePropertyChanged(() => IsFinish);
            }
        }

        private bool _isError;
        public bool IsError
        {
            get => _isError;
            set
            {
                if (_isError == value)
                    return;

                ResetView();

                _isError = value;
                RaisePropertyChanged(() => IsError);
                RaisePropertyChanged(() => IsError);
            }
        }

        private int _attemptIndex;
        public int AttemptIndex
        {
            get => _attemptIndex;
            private set
            {
                if (_attemptIndex == value) 
                    return;
                
                _attemptIndex = value;
                RaisePropertyChanged(() => AttemptIndex);
            }
        }
        private int _currentProgress;
        public int CurrentProgress
        {
            get => _currentProgress;
            private set
            {
                if (_currentProgress == value) 
                    return;
                
                _currentProgress = value;
                RaisePropertyChanged(() => CurrentProgress);
            }
        }
        private string _currentProgressAndAttempt;
        public string CurrentProgressAndAttempt
        {
            get => _currentProgressAndAttempt;
            private set
            {
                if (string.Equals(_currentProgressAndAttempt, value, StringComparison.Ordinal))
                    return;
                
                _currentProgressAndAttempt = value;
                RaisePropertyChanged(() => CurrentProgressAndAttempt);
            }
        }
        private string _downloadProgress;
        public string DownloadProgress
        {
            get => _downloadProgress;
            private set
            {
                if (string.Equals(_downloadProgress, value, StringComparison.Ordinal))
                    return;
                
                _downloadProgress = value;
                RaisePropertyChanged(() => DownloadProgress);
            }
        }

        private string _errorCode;
        public string ErrorCode
        {
            get => _errorCode;
            private set
            {
                if (string.Equals(_errorCode, value, StringComparison.Ordinal))
                    return;
                
                _errorCode = value;
                RaisePropertyChanged(() => ErrorCode);
            }
        }

        /// <summary>
        /// Build returned by the last successful download, installed by InstallNowDialogCommand. It
        /// is null until a download succeeds.
        /// </summary>
        private IUpdateInfo _updateInfo;

        private MvxRelayCommand _cancelDialogCommand;

        private MvxRelayCommand _installLaterDialogCommand;

        private MvxRelayCommand _installNowDialogCommand;

        private MvxRelayCommand _tryAgainDialogCommand;

        public DialogProgressDownloadViewModel(ICustomNavigation navigationService, IUpdateManager updateManager, IRegistratorManager registratorManager)
        {
            _navigationService = navigationService;
            _updateManager = updateManager;
            _registratorManager = registratorManager;

            ResetView();
        }

        /// <summary>
        /// Assigns the backing fields directly because going through the setters would call
        /// ResetView again. It then raises all three notifications so the bound view hides its
        /// previous state.
        /// </summary>
        private void ResetView()
        {
            _isLoading = false;
            _isError = false;
            _isFinish = false;
            RaisePropertyChanged(() => IsLoading);
            RaisePropertyChanged(() => IsError);
            RaisePropertyChanged(() => IsFinish);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        /// <summary>
        /// TryLoadUpdate is async void and not awaited, so Initialize returns once the download has
        /// been started.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            TryLoadUpdate();
        }

        private async void TryLoadUpdate()
        {
            _tokenSource = new CancellationTokenSource();

            // When the server offers no build, the view moves straight to the error state and no
            // download is attempted.
            if (_updateManager.VersionOnServer.isAvailable)
            {
                IsLoading = true;
                CurrentProgress = 0;
                DownloadProgress = "Загрузка обновления: 0%";

                // The attempt total is the length of ServerList, and the count argument of the
                // callback is not used. With three servers, a callback with index 2 sets
                // AttemptIndex to 2 and the text to "Попытка № 2 из 3".
                var attepmsCount = _updateManager.ServerList.Length;
                
                // Download gets a reporter whose handler runs through the synchronization context
                // captured where the Progress<int> is created here. A report of 75 sets
                // CurrentProgress to 75 and the percentage text to 75%.
                var result = await _updateManager.Download(
                    new Progress<int>(progress =>
                    {
                        CurrentProgress = progress;
                        DownloadProgress = $"Загрузка обновления: {progress}%";
                    }),
                    _tokenSource.Token,
                    send: (index, count) =>
                    {
                        AttemptIndex = index;
                        CurrentProgressAndAttempt = $"Попытка № {AttemptIndex} из {attepmsCount}";
                    });

                // Success switches to the finished state, forces progress to 100 and stores
                // result.Data for the install command. Failure sets the error state through
                // BeginInvokeOnMainThread so the change is made on the main thread.
                if (!result.IsError)
                {
                    IsFinish = true;
                    CurrentProgress = 100;
                    DownloadProgress = $"Загрузка завершена";
                    _updateInfo = result.Data;
                }
                else
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ErrorCode = $"";
                        IsError = true;
                    });
                }
            }
            else
            {
                IsError = true;
            }
        }

        /// <summary>
        /// Cancels the latest download's token and closes the dialog. The download stops early only
        /// where Download observes the token.
        /// </summary>
        public IMvxCommand CancelDialogCommand
        {
            get => _cancelDialogCommand ?? (_cancelDialogCommand = new MvxRelayCommand(
                       () =>
                       {
                           _tokenSource.Cancel();
                           _navigationService.Close(this);
                       },
                       TimeSpan.FromSeconds(2)));
        }

        public IMvxCommand InstallLaterDialogCommand
        {
            get => _installLaterDialogCommand ?? (_installLaterDialogCommand = new MvxRelayCommand(
                       () =>
                       {
                           _navigationService.Close(this);
                       }, TimeSpan.FromSeconds(2)));
        }

        /// <summary>
        /// Opens the non-cancelable wait dialog, installs the build from the last successful
        /// download and asks the application to close. The wait model is closed only after CloseApp
        /// completes.
        /// </summary>
        public IMvxCommand InstallNowDialogCommand
        {
            get => _installNowDialogCommand ?? (_installNowDialogCommand = new MvxRelayCommand(
                       async () =>
                           {
                               var model = new DialogProgressModel(false, "Пожалуйста, подождите...")
                               {
                               };

                               await _navigationService.Navigate<DialogProgressViewModel, DialogProgressModel>(
                                   model);

                               _updateManager.Install(_updateInfo);

                               await _registratorManager.CloseApp();

                               model.Close();
                           }, TimeSpan.FromSeconds(2)));
        }

        /// <summary>
        /// Runs TryLoadUpdate again with a fresh token source; setting IsLoading clears any earlier
        /// error or finished state.
        /// </summary>
        public IMvxCommand TryAgainDialogCommand
        {
            get => _tryAgainDialogCommand ?? (_tryAgainDialogCommand = new MvxRelayCommand(TryLoadUpdate,
                       TimeSpan.FromSeconds(2)));
        }

    }
}

/*
 * File browser dialog rooted at the model's RootDir. It lists the subfolders and .xls/.xlsx files
 * of the current directory, lets the user highlight an entry, enters folders, and returns a chosen
 * file to the caller. Each FileItemModel is created with this object as its IRecyclerItem, so item
 * clicks come back through OnClick, which records the selection. OpenFile then acts on that
 * selection. Back climbs to the parent folder, or closes the dialog at the root. The selection
 * index is reset whenever Load rebuilds Files.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;

namespace Registrator.UI.ViewModels
{
    public class DialogFileExplorerViewModel : MvxViewModel<FileExplorerDialogModel>, IRecyclerItem
    {
        private readonly ICustomNavigation _navigationService;
        private FileExplorerDialogModel _model;
        private string _currentDir;
        private string _currentFile;
        private int _fileTypeId;
        private MvxObservableCollection<FileItemModel> _files;

        public DialogFileExplorerViewModel(
            ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
            Files = new MvxObservableCollection<FileItemModel>();
        }

        private FileExplorerDialogModel Model
        {
            get => _model;
            set
            {
                if (Equals(_model, value)) return;
                this._model = value;
                this.RaisePropertyChanged(() => RootDir);
                this.RaisePropertyChanged(() => Model);
            }
        }

        /// <summary>
        /// Reads Model, so it is only usable after Prepare has run.
        /// </summary>
        public string RootDir => Model.RootDir;

        public string CurrentDir
        {
            get => _currentDir;
            set
            {
                if (String.Equals(_currentDir, value, StringComparison.Ordinal)) return;
                this._currentDir = value;
                this.RaisePropertyChanged(() => CurrentDir);
            }
        }

        public string CurrentFile
        {
            get => _currentFile;
            set
            {
                if (String.Equals(_currentFile, value, StringComparison.Ordinal)) return;
                this._currentFile = value;
                this.RaisePropertyChanged(() => CurrentFile);
            }
        }

        public int FileTypeId
        {
            get => _fileTypeId;
            set
            {
                if (_fileTypeId == value) return;
                this._fileTypeId = value;
                this.RaisePropertyChanged(() => FileTypeId);
            }
        }

        public MvxObservableCollection<FileItemModel> Files
        {
            get => _files;
            set
            {
                if (Equals(_files, value)) return;
                this._files = value;
                this.RaisePropertyChanged(() => Files);
            }
        }

        /// <summary>
        /// Position in Files of the highlighted entry; -1 means nothing is selected.
        /// </summary>
        private int selectedIndex = -1;

        /// <summary>
        /// Icon identifiers given to each FileItemModel and to FileTypeId.
        /// </summary>
        public static int IC_FILE = 2131165336;
        public static int IC_FOLDER = 2131165334;

        public override void Prepare(FileExplorerDialogModel model)
        {
            Model = model;
        }

        /// <summary>
        /// Browsing starts at the root; Load reads the directory synchronously.
        /// </summary>
        public override async Task Initialize()
        {
            CurrentDir = RootDir;
            var dir = new DirectoryInfo(CurrentDir);
            Load(dir);
        }

        public void OpenFile()
        {
            // Nothing happens without a selected entry and a path for it.
            if (selectedIndex == -1 || string.IsNullOrEmpty(CurrentFile))
                return;

            // CurrentFile holds the full path built in OnClick from CurrentDir and the entry name.
            var attributes = File.GetAttributes(CurrentFile);
            if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                selectedIndex = -1;
                CurrentDir = CurrentFile;
                Load(new DirectoryInfo(CurrentFile));
                // CurrentFile becomes a single space rather than empty, but OpenFile still returns
                // early because selectedIndex is -1.
                CurrentFile = " ";
            }
            else
            {
                // selectedIndex was taken from Files by OnClick, so this is the clicked item. It
                // is passed to DialogClose when one is set, and the dialog closes either way.
                var model = Files.ElementAt(selectedIndex);
                Model.DialogClose?.Close(model);
                _navigationService.Close(this);
            }
        }

        public void Back()
        {
            // Plain string equality: CurrentDir is rebuilt below with forward slashes, so for
            // example a RootDir of "/data" with CurrentDir "/data/reports" steps back to "/data"
            // and the next Back closes.
            if (RootDir == CurrentDir)
            {
                _navigationService.Close(this);
            }
            else
            {
                selectedIndex = -1;
                var dir = new DirectoryInfo(CurrentDir);
                CurrentDir = dir.Parent.FullName.Replace("\\", "/");
                CurrentFile = " ";
                Load(dir.Parent);
            }
        }

        public void OnClick(object arg)
        {
            if (arg is FileItemModel fileInfo)
            {
                CurrentFile = Path.Combine(CurrentDir, fileInfo.Name);

                // The previously highlighted item gets the transparent colour, and the new one the
                // opaque colour.
                if (selectedIndex > -1 && selectedIndex < Files.Count)
                    Files.ElementAt(selectedIndex).Color = "#00FFFFFF";

                selectedIndex = Files.IndexOf(fileInfo);

                if (selectedIndex > -1)
                    fileInfo.Color = "#FFFFFFFF";

                var attributes = File.GetAttributes(CurrentFile);
                // The folder or file icon is chosen from the attributes of the combined path.
                FileTypeId = (attributes & FileAttributes.Directory) == FileAttributes.Directory
                    ? IC_FOLDER
                    : IC_FILE;
            }
        }

        /// <summary>
        /// Rebuilds Files from scratch: folders first, then files whose names end in ".xls" or
        /// ".xlsx" with a case-sensitive match, so a name such as "A.XLS" is left out.
        /// </summary>
        private void Load(DirectoryInfo dir)
        {
            Files.Clear();
            foreach (var info in dir.GetDirectories())
            {
                Files.Add(new FileItemModel(info.FullName, info.Name, IC_FOLDER, this));
            }

            foreach (var info in dir.GetFiles().Where(it => it.Name.EndsWith(".xls")||it.Name.EndsWith(".xlsx")))
            {
                var attributes = File.GetAttributes(info.FullName);
                Files.Add(new FileItemModel(info.FullName, info.Name,
                    (attributes & FileAttributes.Directory) == FileAttributes.Directory ? IC_FOLDER : IC_FILE, this));
            }

            // Raised after the refill so bindings see the rebuilt list.
            RaisePropertyChanged(() => Files);
        }
    }
}

/*
 * Wraps an export file format in a bindable property and renders it through its localized name.
 * Any display that falls back to ToString therefore shows translated text rather than the raw
 * value.
 */
using MvvmCross.ViewModels;
using Registrator.Core.Settings;

namespace Registrator.UI.Models
{
    public class SaveFormatModel : MvxNotifyPropertyChanged
    {
        public SaveFormatModel(ExportFileFormat format)
        {
            Format = format;
        }

        private ExportFileFormat _format;

        public ExportFileFormat Format
        {
            get => _format;
            set
            {
                if (_format == value)
                    return;
                _format = value;
                RaisePropertyChanged(() => Format);
            }
        }

        public override string ToString()
        {
            return LocalizeWorker.GetLocale(Format);
        }
    }
}

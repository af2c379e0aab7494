/*
 * Keeps a sample's markups as an observable collection. The constructor creates it empty, and only
 * this class can replace it through the private setter, which raises change notification.
 */
using System.Collections.ObjectModel;
using NorvoVio.Models;
using RalreTra.ViewModels;
using RalreTra.Shared;

namespace MarkupWindowLibrary.ViewModels
{
    public class MarkupViewModel : ViewModelBase
    {
        public MarkupViewModel()
        {
            SampleMarkup = new ObservableCollection<SampleMarkup>();
        }

        private ObservableCollection<SampleMarkup> _SampleMarkup;

        public ObservableCollection<SampleMarkup> SampleMarkup
        {
            get { return _SampleMarkup; }
            private set { _SampleMarkup = value; RaisePropertyChanged("SampleMarkup"); }
        }
    }
}

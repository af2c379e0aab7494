using System;
using System.ComponentModel;
using NorvoVio.Models;

namespace NorvoVio.Shared.ViewModels
{
    /// <summary>
    /// One particle type count of a sample in the results entry. Wraps the count so the screen can
    /// tell whether it was changed since it was loaded and whether it holds a valid value.
    /// </summary>
    public class SampleParticleTypeCountItemViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        private readonly double _originalCount;

        public SampleParticleTypeCountItemViewModel(SampleParticleTypeCount data)
        {
            Data = data;
            _originalCount = data.ParticleCount;
            Data.PropertyChanged += Data_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SampleParticleTypeCount Data { get; private set; }

        public double ParticleCount
        {
            get { return Data.ParticleCount; }
            set { Data.ParticleCount = value; }
        }

        /// <summary>
        /// True while the count differs from the one it was loaded with.
        /// </summary>
        public bool HasChanges
        {
            get { return !Equals(Data.ParticleCount, _originalCount); }
        }

        /// <summary>
        /// A count must be a number of zero or more; null when it is.
        /// </summary>
        public string Error
        {
            get
            {
                if (double.IsNaN(Data.ParticleCount) || double.IsInfinity(Data.ParticleCount) || Data.ParticleCount < 0)
                {
                    return "The particle count must be zero or more";
                }
                return null;
            }
        }

        public string this[string columnName]
        {
            get { return columnName == "ParticleCount" ? Error : null; }
        }

        private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged("HasChanges");
            OnPropertyChanged("Error");
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

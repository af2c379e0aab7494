using System;
using System.ComponentModel;
using NorvoVio.Models;

namespace NorvoVio.Shared.ViewModels
{
    /// <summary>
    /// One address that gets a copy of a client's results. The list screen swaps Data back to its
    /// saved copy when an edit is dropped, so a new Data refreshes every property.
    /// </summary>
    public class ClientResultsCopyToEmailViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        private ClientResultsCopyToEmail _Data;

        public ClientResultsCopyToEmailViewModel(ClientResultsCopyToEmail data)
        {
            Data = data;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ClientResultsCopyToEmail Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
                OnPropertyChanged("Data");
                OnPropertyChanged("Id");
                OnPropertyChanged("Email");
            }
        }

        public int Id
        {
            get { return Data.Id; }
        }

        /// <summary>
        /// Posted with Id and Email: the list screen sends this view model as the address to save.
        /// </summary>
        public int ClientID
        {
            get { return Data.ClientID; }
        }

        public string Email
        {
            get { return Data.Email; }
            set
            {
                if (!string.Equals(value, Data.Email))
                {
                    Data.Email = value;
                    OnPropertyChanged("Email");
                }
            }
        }

        /// <summary>
        /// Drops the errors the server reported on the address.
        /// </summary>
        public void ClearErrors()
        {
            Data.ClearErrors();
            OnPropertyChanged("Email");
        }

        public string Error
        {
            get { return Data.Error; }
        }

        public string this[string columnName]
        {
            get { return Data[columnName]; }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

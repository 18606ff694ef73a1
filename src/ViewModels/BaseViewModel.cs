/*
 * Gives view models one shared PropertyChanged event and a helper that raises it for a named
 * property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace obroza.ViewModels
{
    internal class BaseViewModel : INotifyPropertyChanged
    {
        #region INotifyPropertyChange
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Omitting the argument passes the calling member's name; with no subscribers nothing is
        /// raised.
        /// </summary>
        public void RaisePropertyChange([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

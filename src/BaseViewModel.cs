/*
 * Lets derived view models raise PropertyChanged with a property name; with no subscribers the
 * null-conditional call does nothing.
 */
using System.ComponentModel;

namespace MelleNix
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

using System.ComponentModel;

namespace ServeToMe.Utility
{
    /// <summary>
    /// Base for the objects the UI binds to: raises PropertyChanged for a named property.
    /// </summary>
    public class DataNotifying : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

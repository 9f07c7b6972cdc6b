using System.ComponentModel;

namespace X3000ControlCenterServer
{
    /// <summary>
    /// Basisklasse aller ViewModels: meldet geänderte Properties an die Bindings.
    /// </summary>
    public class MVVMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppTrainer.Helpers
{
    /// <summary>
    /// Base for bindable objects (view models, messages): raises PropertyChanged for a property name.
    /// </summary>
    public abstract class ObservableProperty : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

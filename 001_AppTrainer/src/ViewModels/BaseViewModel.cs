/*
 * Abstract base for view models; adds nothing beyond ObservableProperty.
 */
using AppTrainer.Helpers;

namespace AppTrainer.ViewModels
{
    public abstract class BaseViewModel : ObservableProperty
    {
        protected BaseViewModel()
        {
        }
    }
}

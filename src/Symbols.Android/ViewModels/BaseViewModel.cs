/*
 * Common view-model base that raises change notifications for IsBusy and Title through
 * SetProperty. DataStore is looked up from the DependencyService anew on every access rather than
 * cached.
 */
using Symbols.Helpers;
using Symbols.Models;
using Symbols.Services;
using Xamarin.Forms;

namespace Symbols.ViewModels
{
    public class BaseViewModel : ObservableObject
    {
        private bool isBusy = false;

        string title = string.Empty;

        public IDataStore<BaseResult> DataStore => DependencyService.Get<IDataStore<BaseResult>>();

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }
    }
}

// Stand-in for Xamarin.Facebook.AppLinks: the deferred app link fetch answers that there is no link.
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Facebook.AppLinks
{
    public class AppLinkData : Java.Lang.Object
    {
        public interface ICompletionHandler
        {
            void OnDeferredAppLinkDataFetched(AppLinkData appLinkData);
        }

        public static void FetchDeferredAppLinkData(Context context, ICompletionHandler completionHandler)
        {
            Task.Run(() => completionHandler.OnDeferredAppLinkDataFetched(null));
        }
    }
}

/*
 * An Android service, registered for Firebase instance-ID events, that reads the refreshed token
 * and logs only whether one arrived, without storing or sending it.
 */
using Android.App;
using Android.Util;
using Firebase.Iid;
using Symbols.Services;

namespace Symbols.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        private const string TAG = "MyFirebaseIIDService";

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            // Logs "none" or "received" in place of the token text itself.
            Log.Debug(TAG, "Refreshed token: " + (string.IsNullOrEmpty(refreshedToken) ? "none" : "received"));
        }
    }
}

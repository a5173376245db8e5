// Stand-in for Xam.Plugin.DeviceInfo (Plugin.DeviceInfo) and Plugin.CurrentActivity: the device id is kept in the
// phone's data folder; the current activity is the one the app hands to Init.
using System;
using System.IO;
using Android.App;
using Android.OS;
using Stubs;

namespace Plugin.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Id { get; }
    }

    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();

        private class DeviceInfoImplementation : IDeviceInfo
        {
            public string Id
            {
                get
                {
                    string file = Path.Combine(Phone.DataDir, "device-id");
                    if (!File.Exists(file))
                    {
                        // The id is the first 16 of the 32 hex digits of a new GUID, made on the
                        // first read; a new data folder gives a new id.
                        File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                    }
                    return File.ReadAllText(file);
                }
            }
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
            }
        }
    }
}

/*
 * Pairs an app config with a menu config and pushes the app part into HttpHelper on construction.
 * HasBeenUpdated reports whether either part has a newer stamp than the matching part of an older
 * pair, which must be non-null with both parts set.
 */
using Symbols.Helpers;

namespace Symbols.Models
{
    public class MobileConfig
    {
        public MenuConfig MenuConfig { get; }
        public AppConfig AppConfig { get; }

        public MobileConfig(AppConfig appConfig, MenuConfig menuConfig)
        {
            MenuConfig = menuConfig;
            AppConfig = appConfig;
            HttpHelper.SetConfig(AppConfig);
        }

        public bool HasBeenUpdated(MobileConfig oldConfig)
        {
            return MenuConfig.LastUpdated > oldConfig.MenuConfig.LastUpdated || AppConfig.LastUpdated > oldConfig.AppConfig.LastUpdated;
        }
    }
}

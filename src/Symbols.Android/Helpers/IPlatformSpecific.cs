/*
 * Declares the device-level operations that shared code reaches through one abstraction, so each
 * platform supplies its own implementation.
 */
using MWBarcodeScanner;
using Newtonsoft.Json.Linq;
using Symbols.Models;

namespace Symbols.Helpers
{
    public interface IPlatformSpecific
    {
        bool CheckIfSimulator();
        void ConfigureScanner(IScanner scanner, ConfigProperties configProperties);
        IScanner GetScanner();
        void SetScanner(IScanner scanner);
        string GetAsset(string name);
        void SaveStatusBarHeight(double height);
        double GetStatusBarHeight();
        /// <summary>
        /// Returns a plain bool, so callers learn only granted or not.
        /// </summary>
        bool RequestCameraPermission();
        string GetCookieValue(string url, string name);
        void CaptureAndSaveScreen();
    }
}

// Stand-in for the Manatee Works barcode scanner SDK (MWBarcodeScanner): BarcodeConfig keeps what it is told,
// MWB_registerSDK is the SDK's licence check and refuses every key; the scanner opens the phone's camera,
// where the `scan TEXT` command shows it a barcode.
using System.Collections.Generic;
using System.Drawing;
using Android.Content;
using Stubs;

namespace MWBarcodeScanner
{
    public static class BarcodeConfig
    {
        public const int MWB_SCANDIRECTION_HORIZONTAL = 0x1;
        public const int MWB_SCANDIRECTION_VERTICAL = 0x2;

        public const int MWB_CODE_MASK_QR = 0x1;
        public const int MWB_CODE_MASK_DM = 0x2;
        public const int MWB_CODE_MASK_RSS = 0x4;
        public const int MWB_CODE_MASK_39 = 0x8;
        public const int MWB_CODE_MASK_EANUPC = 0x10;
        public const int MWB_CODE_MASK_128 = 0x20;
        public const int MWB_CODE_MASK_PDF = 0x40;
        public const int MWB_CODE_MASK_AZTEC = 0x80;
        public const int MWB_CODE_MASK_25 = 0x100;
        public const int MWB_CODE_MASK_93 = 0x200;
        public const int MWB_CODE_MASK_CODABAR = 0x400;
        public const int MWB_CODE_MASK_DOTCODE = 0x800;
        public const int MWB_CODE_MASK_MAXICODE = 0x1000;
        public const int MWB_CODE_MASK_POSTAL = 0x2000;

        private const int MWB_RTREG_INVALID_KEY = -1;

        internal static int Direction;
        internal static int ActiveCodes;
        internal static int Level;
        internal static readonly Dictionary<int, RectangleF> ScanningRects = new Dictionary<int, RectangleF>();

        public static void MWB_setDirection(int direction)
        {
            Direction = direction;
        }

        public static void MWBsetScanningRect(int codeMask, RectangleF rect)
        {
            ScanningRects[codeMask] = rect;
        }

        public static void MWB_setActiveCodes(int codeMask)
        {
            ActiveCodes = codeMask;
        }

        public static void MWB_setLevel(int level)
        {
            Level = level;
        }

        // the licence check: no key is valid here
        public static int MWB_registerSDK(string key, Context context)
        {
            return MWB_RTREG_INVALID_KEY;
        }
    }

    public static class ScannerActivity
    {
        internal static int ParserMask;

        public static void setParserMask(int parserMask)
        {
            ParserMask = parserMask;
        }
    }

    public class MWResult
    {
        public string text;
    }

    public interface IScanSuccessCallback
    {
        void barcodeDetected(MWResult result);
    }

    public interface IScanner
    {
        bool closeScannerOnDecode { get; set; }
        void setInterfaceOrientation(string orientation);
        void ScanWithCallback(IScanSuccessCallback callback);
        void closeScanner();
        void resumeScanning();
    }

    public class Scanner : IScanner
    {
        private string _orientation;

        public Scanner(Context context)
        {
        }

        public bool closeScannerOnDecode { get; set; } = true;

        public void setInterfaceOrientation(string orientation)
        {
            _orientation = orientation;
        }

        public void ScanWithCallback(IScanSuccessCallback callback)
        {
            Phone.Scanner = result =>
            {
                if (closeScannerOnDecode)
                {
                    closeScanner();
                }
                callback.barcodeDetected(result);
            };
            Phone.Print("[scanner] open");
        }

        public void closeScanner()
        {
            Phone.Scanner = null;
            Phone.Print("[scanner] closed");
        }

        public void resumeScanning()
        {
            Phone.Print("[scanner] resumed");
        }

        public void onConfigChanged()
        {
        }
    }
}

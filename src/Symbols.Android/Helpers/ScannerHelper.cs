/*
 * Sets up the barcode scanner library before a scan. Configure fixes portrait orientation, keeps
 * the scanner open after a decode, limits scanning to horizontal and vertical directions, gives
 * each barcode family a scanning rectangle, and builds the active-code bitmask from format names
 * in ConfigProperties. It then calls the registration function the caller supplies and logs the
 * returned code through HandleRegisterResult, so decoder settings are always in place before
 * registration.
 */
using System;
using System.Drawing;
using System.Reflection;
using MWBarcodeScanner;
using Newtonsoft.Json.Linq;
using Symbols.Models;

namespace Symbols.Helpers
{
    public class ScannerHelper
    {
        
        /// <summary>
        /// Each rectangle is x, y, width and height as RectangleF defines them. The 1D and 2D
        /// variants are kept separate so that linear and matrix codes can each have their own area.
        /// </summary>
        public static RectangleF RECT_LANDSCAPE_1D = new RectangleF(6f, 20f, 88f, 60f);

        public static RectangleF RECT_LANDSCAPE_2D = new RectangleF(20f, 6f, 60f, 88f);

        public static RectangleF RECT_PORTRAIT_1D = new RectangleF(20f, 6f, 60f, 88f);

        public static RectangleF RECT_PORTRAIT_2D = new RectangleF(20f, 6f, 60f, 88f);
        
        public static RectangleF RECT_FULL_1D = new RectangleF(6f, 6f, 88f, 88f);
        public static RectangleF RECT_FULL_2D = new RectangleF(20f, 6f, 60f, 88f);

        /// <summary>
        /// DotCode gets the smallest area of all the rectangles here.
        /// </summary>
        public static RectangleF RECT_DOTCODE = new RectangleF(30f, 20f, 40f, 60f);
        public static void Configure(IScanner scanner, ConfigProperties configProperties, Func<int> registerFunction)
        {
            scanner.setInterfaceOrientation("Portrait");
            scanner.closeScannerOnDecode = false;

           
            // Reduce scanning directions to improve scanning performance
            BarcodeConfig.MWB_setDirection(BarcodeConfig.MWB_SCANDIRECTION_HORIZONTAL | BarcodeConfig.MWB_SCANDIRECTION_VERTICAL);

            // Configure reduced scanning area, set scanning rectangle for each type
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_25, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_39, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_93, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_128, RECT_FULL_1D);
            // Aztec, Data Matrix, QR and MaxiCode use the 2D rectangle, while PDF is grouped with
            // the linear codes.
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_AZTEC, RECT_FULL_2D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_DM, RECT_FULL_2D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_EANUPC, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_PDF, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_QR, RECT_FULL_2D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_RSS, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_CODABAR, RECT_FULL_1D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_DOTCODE, RECT_DOTCODE);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_MAXICODE, RECT_FULL_2D);
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_POSTAL, RECT_FULL_1D);

            // Set the active decoder types
            int barcodeMask = 0;
            // Each name must match a public static int field of BarcodeConfig exactly, such as
            // MWB_CODE_MASK_QR. Its value is ORed into the mask, so listing a name twice changes
            // nothing. An unknown name makes GetField return null and the next line throw, and an
            // empty list leaves the mask at 0.
            foreach (string code in configProperties.BARCODE_FORMATS)
            {
                FieldInfo fieldInfo = typeof(BarcodeConfig).GetField(code); 
                int value = (int) fieldInfo.GetValue(null);
                barcodeMask |= value;

                Console.WriteLine("Configuring barcode format {0} with minLength {1}", code, configProperties.BARCODE_LENGTH);
            }

            BarcodeConfig.MWB_setActiveCodes(barcodeMask);
            // Set scanning quality level
            BarcodeConfig.MWB_setLevel(2);

            // The result is only logged. A code outside 0 to -7 logs nothing.
            int registerResult = registerFunction();
            HandleRegisterResult(registerResult);
        }

        public static void HandleRegisterResult(int registerResult)
        {
            // 0 means success, and each negative code names the check that failed.
            switch (registerResult)
            {
                case 0:
                    Console.WriteLine("Registration OK");
                    break;
                case -1:
                    Console.WriteLine("Registration Invalid Key");
                    break;
                case -2:
                    Console.WriteLine("Registration Invalid Checksum");
                    break;
                case -3:
                    Console.WriteLine("Registration Invalid Application");
                    break;
                case -4:
                    Console.WriteLine("Registration Invalid SDK Version");
                    break;
                case -5:
                    Console.WriteLine("Registration Invalid Key Version");
                    break;
                case -6:
                    Console.WriteLine("Registration Invalid Platform");
                    break;
                case -7:
                    Console.WriteLine("Registration Key Expired");
                    break;
            }
        }
    }
}

/*
 * Drives an EMDK barcode scanner and republishes its output as Xamarin.Forms messages from
 * "BarcodeScanner": status text as "ScannerStatus" and scanned labels as "ScannerData". The
 * constructor requests the EMDKManager with this object as the listener. OnOpened then stores the
 * manager and calls InitScanner, which gets the default barcode device, subscribes to its events,
 * enables it, and turns on Code39, Code128 and QR decoding. scanner_Status keeps reading going by
 * issuing a new Read whenever the scanner reports Idle, and scanner_Data forwards one label per
 * successful result. DeinitScanner undoes the setup, and OnClosed releases the manager.
 */
using Android.OS;
using MobileInventory.Models;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;
using System;
using Xamarin.Forms;

namespace MobileInventory.Droid.Classes
{
    public class ZebraScanManager: Java.Lang.Object, EMDKManager.IEMDKListener
    {
        /// <summary>
        /// Set in OnOpened and cleared in OnClosed; InitScanner and DeinitScanner do nothing while
        /// it is null.
        /// </summary>
        EMDKManager emdkManager = null;
        /// <summary>
        /// A non-null value marks the scanner as set up, so InitScanner runs its setup once until
        /// DeinitScanner clears it.
        /// </summary>
        BarcodeManager barcodeManager = null;
        Scanner scanner = null;


        public void StatusUpdate(string message)
        {
            MessagingCenter.Send<string, string>("BarcodeScanner", "ScannerStatus", message);
        }

        public void DataUpdate(string message)
        {
            MessagingCenter.Send<string, string>("BarcodeScanner", "ScannerData", message);
        }
        public EMDKManager EmdkManager { 
            get {
                return emdkManager;
            }
            set { emdkManager = value; }
        }
        public ZebraScanManager()
        {
            // Only the request status is known here; the usable manager arrives later through
            // OnOpened.
            EMDKResults results = EMDKManager.GetEMDKManager(global::Android.App.Application.Context, this);
            if (results.StatusCode == EMDKResults.STATUS_CODE.Success)
            {
                StatusUpdate("Status: EMDKManager object creation succeeded ...");
            }
            else
            {
                StatusUpdate("Status: EMDKManager object creation failed ...");
            }
        }

        void displayStatus(string status)
        {
        }

        /// <summary>
        /// Forwards the text through DataUpdate and also writes it to the console.
        /// </summary>
        void displaydata(string data)
        {
            Android.OS.Looper looper = Android.OS.Looper.MainLooper;
            if (looper.Thread == Java.Lang.Thread.CurrentThread())
            {
                
                DataUpdate(data);
                
            }
            else
            {
                DataUpdate(data);
            }
            Console.WriteLine("Scanner Data" + data);
        }

        #region IEMDKListener Members
        void EMDKManager.IEMDKListener.OnClosed()
        {
            StatusUpdate("Status: " + "EMDK Open failed unexpectedly. ");

            // Releases everything the manager holds and drops it, so a later InitScanner does
            // nothing until OnOpened supplies a new manager.
            if (null != emdkManager)
            {
                emdkManager.Release();
                emdkManager = null;
            }
        }

        void EMDKManager.IEMDKListener.OnOpened(EMDKManager emdkManager)
        {
            StatusUpdate("Status: EMDK Opened successfully ...");

            this.emdkManager = emdkManager;

            InitScanner();

        }


        #endregion
        public void InitScanner()
        {
            if (null != emdkManager)
            {
                if (null == barcodeManager)
                {
                    try
                    {
                        barcodeManager = (BarcodeManager)emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode);
                        // A null device leaves scanner null and skips all event wiring and
                        // configuration.
                        scanner = barcodeManager.GetDevice(BarcodeManager.DeviceIdentifier.Default);

                        if (null != scanner)
                        {
                            scanner.Data += scanner_Data;
                            scanner.Status += scanner_Status;

                            scanner.Enable();

                            ScannerConfig config = scanner.GetConfig();
                            config.SkipOnUnsupported = ScannerConfig.SkipOnUnSupported.None;
                            config.ScanParams.DecodeLEDFeedback = true;
                            config.DecoderParams.Code39.Enabled = true;
                            config.DecoderParams.Code128.Enabled = true;
                            config.DecoderParams.QrCode.Enabled = true;
                            scanner.SetConfig(config);
                        }
                        else
                        {
                            displayStatus("Failed to enable scanner.\n");
                        }

                    }
                    catch (ScannerException e)
                    {
                        displayStatus("Error: " + e.Message);
                    }
                    catch (Exception ex)
                    {
                        displayStatus("Error: " + ex.Message);
                    }
                }
            }

        }

        public void DeinitScanner()
        {
            if (emdkManager != null)
            {

                if (scanner != null)
                {
                    try
                    {
                        // Detaching first stops scanner_Status from calling Read on a scanner that
                        // is being disabled.
                        scanner.Data -= scanner_Data;
                        scanner.Status -= scanner_Status;

                        scanner.Disable();
                    }
                    catch (ScannerException e)
                    {
                        Android.Util.Log.Debug(EmdkManager.Class.SimpleName, "Exception:" + e.Result.Description);
                    }
                }

                if (barcodeManager != null)
                {
                    // Releases only the barcode feature; the EMDKManager stays open so InitScanner
                    // can set up again.
                    emdkManager.Release(EMDKManager.FEATURE_TYPE.Barcode);
                }
                // Resetting these lets InitScanner, whose setup runs only while barcodeManager is
                // null, build the scanner again.
                barcodeManager = null;

                scanner = null;
            }
        }


        private void scanner_Data(object sender, Scanner.DataEventArgs e)
        {
            ScanDataCollection scanDataCollection = e.P0;

            // Only successful collections are forwarded, and the loop stops after the first item.
            // A collection holding several labels therefore sends one message, formatted as
            // "<label type> : <data>".
            if ((scanDataCollection != null) && (scanDataCollection.Result == ScannerResults.Success))
            {
                var res = scanDataCollection.GetScanData();
                foreach (var scanData in res)
                {
                    displaydata(scanData.LabelType?.ToString() + " : " + scanData.Data);

                    break;

                }
            }
        }

        private void scanner_Status(object sender, Scanner.StatusEventArgs e)
        {
            StatusData.ScannerStates state = e.P0.State;

            if (state == StatusData.ScannerStates.Idle)
            {
                try
                {
                    // Checking IsEnabled and IsReadPending avoids starting a second Read.
                    // Re-arming on every Idle state keeps the scanner ready after each scan.
                    if (scanner.IsEnabled && !scanner.IsReadPending)
                    {
                        scanner.Read();
                    }
                }
                catch (ScannerException ex)
                {
                    var message = ex.Message;
                }
            }
        }
    }
}

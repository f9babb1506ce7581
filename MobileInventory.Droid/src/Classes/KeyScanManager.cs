/*
 * Forwards each decoded barcode from the scanner SDK's data listener to Xamarin.Forms subscribers
 * as a "ScannerData" message from "BarcodeScanner", carrying the raw data string.
 */
using Android.Util;
using Com.Keyence.Autoid.Sdk.Scan;
using System;
using Xamarin.Forms;

namespace MobileInventory.Droid.Classes
{
    public class KeyScanManager:Java.Lang.Object, ScanManager.IDataListener
    {
        public void OnDataReceived(DecodeResult p0)
        {
            MessagingCenter.Send<string, string>("BarcodeScanner", "ScannerData", p0.Data);
        }
    }
}

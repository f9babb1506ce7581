/*
 * Event data for one scan: the scanned text and its barcode type, set once in the constructor and
 * exposed read-only.
 */
using System;

namespace MobileInventory.Models
{
    public class DataWedgeScannedEventArgs : EventArgs
    {
        private string _data;
        private string _barcodeType;

        public DataWedgeScannedEventArgs(string data, string barcodeType)
        {
            _data = data;
            _barcodeType = barcodeType;
        }

        public string Data
        {
            get { return _data; }
        }

        public string BarcodeType
        {
            get { return _barcodeType; }
        }
    }
}

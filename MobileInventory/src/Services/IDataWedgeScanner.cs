/*
 * Declares a scanner abstraction that reports scan data and a decimal version through two events,
 * which callers can also raise via the matching Trigger methods. Other calls enable, disable,
 * suspend or resume scanning, configure barcode input and manage the profile.
 */
using System;
using MobileInventory.Models;

namespace MobileInventory.Services
{
    public interface IDataWedgeScanner
    {
        event EventHandler<DataWedgeScannedEventArgs> OnScanDataCollected;
        event EventHandler<decimal> OnVersion;
        void EnableIntentScanning();
        void ResumeScanner(bool useSuspendResume);
        void DisableIntentScanning();
        void SuspendScanner(bool useSuspendResume);
        void CreateDataWedgeProfile();
        void TriggerOnDataEvent(DataWedgeScannedEventArgs data);

        void Read();

        /// <summary>
        /// Turns the scanner's barcode input on or off, and its continuous mode.
        /// </summary>
        void SetBarcodeInput(bool enabled, bool continuous);

        void GetDataWedgeVersion();
		void TriggerOnVersionEvent(decimal version);
		void DeleteDataWedgeProfile();
	}
}

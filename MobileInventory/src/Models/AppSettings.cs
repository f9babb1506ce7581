/*
 * Plain auto-properties with no logic, so a new instance holds only type defaults: 0, false, null
 * and DateTime.MinValue. Because each property name is also the storage key, renaming a property
 * leaves its stored value behind under the old name.
 */
using System;

namespace MobileInventory.Models
{
    /// <summary>
    /// The app's settings; PreferencesHelpers stores each one under the name of its property here.
    /// </summary>
    public class AppSettings
    {
        public int BarcodeEndTrimBy { get; set; }
        public bool CloseListItemAddOnSave { get; set; }
        public int CurrentStorageId { get; set; }
        /// <summary>
        /// The string settings start as null, not as empty text, until they are assigned.
        /// </summary>
        public string DefaultInputMethod { get; set; }
        public bool DeleteItemsOnImport { get; set; }
        public bool DeleteListOnExport { get; set; }
        public string DeviceId { get; set; }
        public string EmailForSharing { get; set; }
        public string ExamineItemsFieldsConfiguration { get; set; }
        public string FocusedFieldOnNewListItem { get; set; }
        public string FocusedTabOnListDetail { get; set; }
        public bool HandleGtin14Barcodes { get; set; }
        public string ItemFieldsConfiguration { get; set; }
        public string ItemsCardFieldsCustomLayout { get; set; }
        public string KeepScanning { get; set; }
        public bool KeepScreenOn { get; set; }
        public string KeyboardSearchByFields { get; set; }
        /// <summary>
        /// Holds DateTime.MinValue until a date is assigned.
        /// </summary>
        public DateTime LastBackupDate { get; set; }
        public int LatestFixVersion { get; set; }
        public string ListsCardFieldsCustomLayout { get; set; }
        public int NumberOfResultsOnSearch { get; set; }
        public int PredefinedQuantity { get; set; }
        public bool RemoveGs1Separators { get; set; }
        public string ScannerSearchByFields { get; set; }
        public bool SearchItemsDirectlyOnDb { get; set; }
        public bool ShouldShowTips { get; set; }
        public bool ShowCameraFabOnListItemAdd { get; set; }
        public bool SumExistingListItemQuantity { get; set; }
        public bool SumQuantityOnExport { get; set; }
        public bool TrimLeadingZeros { get; set; }
        public bool UseDataWedge { get; set; }
        public bool UseItemPredefinedQuantity { get; set; }
        public bool UseItemPredefinedQuantityOnlyGtin { get; set; }
        public bool UseSuspendResumeForDataWedge { get; set; }
        public bool UseWildcardCharacterBarcode { get; set; }
        public bool ZebraInitialSetupDone { get; set; }
        /// <summary>
        /// This is the only lower-case property name, and as a storage key it must keep exactly
        /// this spelling.
        /// </summary>
        public string iOSPurchasedLicense { get; set; }
    }
}

/*
 * Reads and writes the app's settings through Xamarin.Essentials Preferences, with one getter per
 * key that also supplies the default returned when the key was never stored. GetAllPreferences
 * gathers current values through those getters into key-value items, and SetAllPreferences writes
 * such items back, converting each value to the type its key is stored as. The getters, the export
 * list and the import switch must agree on every key string, since a key spelled differently in
 * one place is simply not found there. The keep-scanning mode is read and written by its own pair
 * of methods and takes no part in the bulk export or import.
 */
using MobileInventory.Models;
using MobileInventory.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace MobileInventory.Helpers.Classes
{
    /// <summary>
    /// Holds no state of its own; every call goes straight to the platform preference store.
    /// </summary>
    public static class PreferencesHelpers
    {
        /// <summary>
        /// Storage id 1 is returned until another id has been saved under this key.
        /// </summary>
        public static int GetCurrentStorage() => Preferences.Get(nameof(AppSettings.CurrentStorageId), 1);
        /// <summary>
        /// These three keys are literal strings rather than AppSettings names, and the same
        /// literals in GetAllPreferences and SetAllPreferences must stay identical to them.
        /// </summary>
        public static bool GetAutoSaveNewItemsToList() => Preferences.Get("autoSaveNewItemsToList", true);
        public static bool GetAutoSaveNewItemsToItems() => Preferences.Get("autoSaveNewItemsToItems", true);
        public static bool GetAutoSaveNewItemsShowOptions() => Preferences.Get("autoSaveNewItemsShowOptions", true);
        /// <summary>
        /// The default is the enum member name as text, so a caller that needs the enum value must
        /// parse it back from this string.
        /// </summary>
        public static string GetDefaultInputMethod() => Preferences.Get(nameof(AppSettings.DefaultInputMethod), InputMethod.Keyboard.ToString());
        public static bool GetZebraInitialSetupDone() => Preferences.Get(nameof(AppSettings.ZebraInitialSetupDone), false);
        public static bool GetUseDataWedge() => Preferences.Get(nameof(AppSettings.UseDataWedge), false);
        public static bool GetUseSuspendResumeForDataWedge() => Preferences.Get(nameof(AppSettings.UseSuspendResumeForDataWedge), true);
        /// <summary>
        /// Returns an empty string when nothing has been saved.
        /// </summary>
        public static string GetiOSPurchasedLicense() => Preferences.Get(nameof(AppSettings.iOSPurchasedLicense), "");
        public static bool GetKeepScreenOn() => Preferences.Get(nameof(AppSettings.KeepScreenOn), true);
        public static bool GetCloseListItemAddOnSave() => Preferences.Get(nameof(AppSettings.CloseListItemAddOnSave), true);
        public static bool GetShowCameraFabOnListItemAdd() => Preferences.Get(nameof(AppSettings.ShowCameraFabOnListItemAdd), false);
        public static bool GetDeleteItemsOnImport() => Preferences.Get(nameof(AppSettings.DeleteItemsOnImport), true);
        /// <summary>
        /// Returns 0 when nothing has been saved.
        /// </summary>
        public static int GetBarcodeEndTrimBy() => Preferences.Get(nameof(AppSettings.BarcodeEndTrimBy), default(int));
        public static string GetEmailForSharing() => Preferences.Get(nameof(AppSettings.EmailForSharing), "");
        public static bool GetSearchItemsDirectlyOnDb() => Preferences.Get(nameof(AppSettings.SearchItemsDirectlyOnDb), false);
        /// <summary>
        /// Returns five until another count is stored.
        /// </summary>
        public static int GetNumberOfResultsOnSearch() => Preferences.Get(nameof(AppSettings.NumberOfResultsOnSearch), 5);
        /// <summary>
        /// One of the three flags QuantityHelpers consults, together with the two
        /// predefined-quantity flags further down.
        /// </summary>
        public static bool GetHandleGtin14Barcodes() => Preferences.Get(nameof(AppSettings.HandleGtin14Barcodes), false);
        /// <summary>
        /// Read by QuantityHelpers as the quantity used whenever the item's own quantity is not
        /// chosen.
        /// </summary>
        public static int GetPredefinedQuantity() => Preferences.Get(nameof(AppSettings.PredefinedQuantity), 1);
        public static bool GetSumQuantityOnExport() => Preferences.Get(nameof(AppSettings.SumQuantityOnExport), true);
        /// <summary>
        /// Until a DeviceId is stored, the current device model name is returned, and it is read
        /// fresh on each call rather than saved.
        /// </summary>
        public static string GetDeviceId() => Preferences.Get(nameof(AppSettings.DeviceId), DeviceInfo.Model);
        public static bool GetDeleteListOnExport() => Preferences.Get(nameof(AppSettings.DeleteListOnExport), false);
        public static bool GetSumExistingListItemQuantity() => Preferences.Get(nameof(AppSettings.SumExistingListItemQuantity), true);
        /// <summary>
        /// The default is a comma-separated list of Item property names, "Barcode,Name,Code" in
        /// that order, built with nameof so it follows renames of those properties.
        /// </summary>
        public static string GetKeyboardSearchByFields() => Preferences.Get(nameof(AppSettings.KeyboardSearchByFields), $"{nameof(Item.Barcode)},{nameof(Item.Name)},{nameof(Item.Code)}");
        /// <summary>
        /// Scanner searches default to the Barcode field alone, in the same comma-separated form.
        /// </summary>
        public static string GetScannerSearchByFields() => Preferences.Get(nameof(AppSettings.ScannerSearchByFields), $"{nameof(Item.Barcode)}");
        /// <summary>
        /// Returns 0 when nothing has been saved.
        /// </summary>
        public static int GetLatestFixVersion() => Preferences.Get(nameof(AppSettings.LatestFixVersion), default(int));
        public static bool GetShouldShowTips() => Preferences.Get(nameof(AppSettings.ShouldShowTips), true);
        /// <summary>
        /// An empty string means no configuration has been stored, and the same holds for the other
        /// layout strings below.
        /// </summary>
        public static string GetItemFieldsConfiguration() => Preferences.Get(nameof(AppSettings.ItemFieldsConfiguration), "");
        public static string GetExamineItemsFieldsConfiguration() => Preferences.Get(nameof(AppSettings.ExamineItemsFieldsConfiguration), "");
        /// <summary>
        /// DateTime.MinValue stands for no saved date, so callers can compare against it.
        /// </summary>
        public static DateTime GetLastBackupDate() => Preferences.Get(nameof(AppSettings.LastBackupDate), DateTime.MinValue);
        /// <summary>
        /// Returns false when nothing has been saved.
        /// </summary>
        public static bool GetTrimLeadingZeros() => Preferences.Get(nameof(AppSettings.TrimLeadingZeros), default(bool));
        public static string GetItemsCardFieldsCustomLayout() => Preferences.Get(nameof(AppSettings.ItemsCardFieldsCustomLayout), "");
        public static string GetListsCardFieldsCustomLayout() => Preferences.Get(nameof(AppSettings.ListsCardFieldsCustomLayout), "");
        /// <summary>
        /// When true, QuantityHelpers takes the item's own predefined quantity, or 1 if that is
        /// zero, instead of the global one.
        /// </summary>
        public static bool GetUseItemPredefinedQuantity() => Preferences.Get(nameof(AppSettings.UseItemPredefinedQuantity), false);
        /// <summary>
        /// Only consulted by QuantityHelpers while GetHandleGtin14Barcodes is true, where it limits
        /// the item's own quantity to GTIN-14 barcodes.
        /// </summary>
        public static bool GetUseItemPredefinedQuantityOnlyGtin() => Preferences.Get(nameof(AppSettings.UseItemPredefinedQuantityOnlyGtin), false);
        /// <summary>
        /// Default is the property name "Quantity" of ListItemAddViewModel.
        /// </summary>
        public static string GetFocusedFieldOnNewListItem() => Preferences.Get(nameof(AppSettings.FocusedFieldOnNewListItem), nameof(ListItemAddViewModel.Quantity));
        /// <summary>
        /// Returns false when nothing has been saved.
        /// </summary>
        public static bool GetRemoveGs1Separators() => Preferences.Get(nameof(AppSettings.RemoveGs1Separators), false);
        public static bool GetUseWildcardCharacterBarcode() => Preferences.Get(nameof(AppSettings.UseWildcardCharacterBarcode), false);
        /// <summary>
        /// Default is the name "Single".
        /// </summary>
        /// <summary>
        /// The keep-scanning mode: OFF stops after a scan, ONCE keeps on for the next scan.
        /// </summary>
        public enum KeepScanningMode
        {
            /// <summary>
            /// Members are stored by their names through ToString, so renaming one changes the
            /// stored text and values saved under the old name no longer match.
            /// </summary>
            OFF,
            ONCE
        }

        /// <summary>
        /// Returns true for any stored text other than "OFF", so "ONCE" gives true, and a missing
        /// key gives false through the "OFF" default.
        /// </summary>
        public static bool GetKeepScanning() => Preferences.Get(nameof(AppSettings.KeepScanning), KeepScanningMode.OFF.ToString()) != KeepScanningMode.OFF.ToString();
        /// <summary>
        /// Stores the member name, for example "ONCE", which GetKeepScanning then compares against
        /// "OFF".
        /// </summary>
        public static void SetKeepScanning(KeepScanningMode mode) => Preferences.Set(nameof(AppSettings.KeepScanning), mode.ToString());
        /// <summary>
        /// The default is the text "Single" produced by nameof, kept as a string rather than as a
        /// ListDetailTab value.
        /// </summary>
        public static string GetFocusedTabOnListDetail() => Preferences.Get(nameof(AppSettings.FocusedTabOnListDetail), nameof(ListDetailTab.Single));

        /// <summary>
        /// Builds a new list on each call, with one item for each of the 39 keys read by the
        /// getters above apart from the keep-scanning mode, in a fixed order. Each value is read
        /// through its getter, so a key that was never stored appears with its default.
        /// </summary>
        public static List<PreferencesItem> GetAllPreferences()
        {
            // Values are boxed as int, bool, string or DateTime according to each getter's return
            // type, and SetAllPreferences converts them back key by key.
            var preferencesItems = new List<PreferencesItem>
            {
                new PreferencesItem
                {
                    // Each key string here must match a case label in SetAllPreferences, or that
                    // entry is skipped when the list is written back.
                    Key = nameof(AppSettings.CurrentStorageId),
                    Value = GetCurrentStorage()
                },
                new PreferencesItem
                {
                    Key = "autoSaveNewItemsToList",
                    Value = GetAutoSaveNewItemsToList()
                },
                new PreferencesItem
                {
                    Key = "autoSaveNewItemsToItems",
                    Value = GetAutoSaveNewItemsToItems()
                },
                new PreferencesItem
                {
                    Key = "autoSaveNewItemsShowOptions",
                    Value = GetAutoSaveNewItemsShowOptions()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.DefaultInputMethod),
                    Value = GetDefaultInputMethod()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.ZebraInitialSetupDone),
                    Value = GetZebraInitialSetupDone()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.UseDataWedge),
                    Value = GetUseDataWedge()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.UseSuspendResumeForDataWedge),
                    Value = GetUseSuspendResumeForDataWedge()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.iOSPurchasedLicense),
                    Value = GetiOSPurchasedLicense()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.KeepScreenOn),
                    Value = GetKeepScreenOn()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.CloseListItemAddOnSave),
                    Value = GetCloseListItemAddOnSave()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.ShowCameraFabOnListItemAdd),
                    Value = GetShowCameraFabOnListItemAdd()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.DeleteItemsOnImport),
                    Value = GetDeleteItemsOnImport()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.BarcodeEndTrimBy),
                    Value = GetBarcodeEndTrimBy()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.EmailForSharing),
                    Value = GetEmailForSharing()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.SearchItemsDirectlyOnDb),
                    Value = GetSearchItemsDirectlyOnDb()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.NumberOfResultsOnSearch),
                    Value = GetNumberOfResultsOnSearch()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.HandleGtin14Barcodes),
                    Value = GetHandleGtin14Barcodes()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.PredefinedQuantity),
                    Value = GetPredefinedQuantity()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.SumQuantityOnExport),
                    Value = GetSumQuantityOnExport()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.DeviceId),
                    Value = GetDeviceId()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.DeleteListOnExport),
                    Value = GetDeleteListOnExport()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.SumExistingListItemQuantity),
                    Value = GetSumExistingListItemQuantity()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.KeyboardSearchByFields),
                    Value = GetKeyboardSearchByFields()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.ScannerSearchByFields),
                    Value = GetScannerSearchByFields()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.LatestFixVersion),
                    Value = GetLatestFixVersion()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.ShouldShowTips),
                    Value = GetShouldShowTips()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.ItemFieldsConfiguration),
                    Value = GetItemFieldsConfiguration()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.ExamineItemsFieldsConfiguration),
                    Value = GetExamineItemsFieldsConfiguration()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.LastBackupDate),
                    Value = GetLastBackupDate()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.TrimLeadingZeros),
                    Value = GetTrimLeadingZeros()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.ItemsCardFieldsCustomLayout),
                    Value = GetItemsCardFieldsCustomLayout()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.ListsCardFieldsCustomLayout),
                    Value = GetListsCardFieldsCustomLayout()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.UseItemPredefinedQuantity),
                    Value = GetUseItemPredefinedQuantity()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.UseItemPredefinedQuantityOnlyGtin),
                    Value = GetUseItemPredefinedQuantityOnlyGtin()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.FocusedFieldOnNewListItem),
                    Value = GetFocusedFieldOnNewListItem()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.RemoveGs1Separators),
                    Value = GetRemoveGs1Separators()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.UseWildcardCharacterBarcode),
                    Value = GetUseWildcardCharacterBarcode()
                },
                new PreferencesItem
                {
                    Key = nameof(AppSettings.FocusedTabOnListDetail),
                    Value = GetFocusedTabOnListDetail()
                }
            };

            // Changes the caller makes to this list do not reach the store unless the list is
            // passed to SetAllPreferences.
            return preferencesItems;
        }

        /// <summary>
        /// Writes the items in list order, so for a key given twice the later item wins. A null
        /// list or a null item throws NullReferenceException, and items written before a failure
        /// stay written.
        /// </summary>
        public static void SetAllPreferences(List<PreferencesItem> preferencesItems)
        {
            foreach (var preferenceItem in preferencesItems)
            {
                // Matching is exact and case-sensitive on the key string.
                switch (preferenceItem.Key)
                {
                    case nameof(AppSettings.CurrentStorageId):
                        // Convert.ToInt32 accepts a boxed int or long as well as numeric text, so
                        // "3" becomes 3, and a double is rounded to the nearest even value on a
                        // tie, so 2.5 becomes 2 and 3.5 becomes 4. Non-numeric text throws
                        // FormatException and stops the loop.
                        Preferences.Set(nameof(AppSettings.CurrentStorageId), Convert.ToInt32(preferenceItem.Value));
                        break;
                    case "autoSaveNewItemsToList":
                        // Convert.ToBoolean takes a boxed bool or the text "true" or "false" in
                        // any letter case, and a boxed number counts as true when it is nonzero.
                        // Other text such as "1" throws FormatException.
                        Preferences.Set("autoSaveNewItemsToList", Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case "autoSaveNewItemsToItems":
                        Preferences.Set("autoSaveNewItemsToItems", Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case "autoSaveNewItemsShowOptions":
                        Preferences.Set("autoSaveNewItemsShowOptions", Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.DefaultInputMethod):
                        // Convert.ToString turns a null value into an empty string, so a null is
                        // stored as empty text and the key is not removed.
                        Preferences.Set(nameof(AppSettings.DefaultInputMethod), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.ZebraInitialSetupDone):
                        // A null value converts to false here, and to 0 in the int cases.
                        Preferences.Set(nameof(AppSettings.ZebraInitialSetupDone), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.UseDataWedge):
                        Preferences.Set(nameof(AppSettings.UseDataWedge), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.UseSuspendResumeForDataWedge):
                        Preferences.Set(nameof(AppSettings.UseSuspendResumeForDataWedge), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.iOSPurchasedLicense):
                        // Stored as given, with no check of its contents.
                        Preferences.Set(nameof(AppSettings.iOSPurchasedLicense), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.KeepScreenOn):
                        Preferences.Set(nameof(AppSettings.KeepScreenOn), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.CloseListItemAddOnSave):
                        Preferences.Set(nameof(AppSettings.CloseListItemAddOnSave), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.ShowCameraFabOnListItemAdd):
                        Preferences.Set(nameof(AppSettings.ShowCameraFabOnListItemAdd), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.DeleteItemsOnImport):
                        Preferences.Set(nameof(AppSettings.DeleteItemsOnImport), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.BarcodeEndTrimBy):
                        // A long outside the int range throws OverflowException here.
                        Preferences.Set(nameof(AppSettings.BarcodeEndTrimBy), Convert.ToInt32(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.EmailForSharing):
                        Preferences.Set(nameof(AppSettings.EmailForSharing), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.SearchItemsDirectlyOnDb):
                        Preferences.Set(nameof(AppSettings.SearchItemsDirectlyOnDb), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.NumberOfResultsOnSearch):
                        // No range check is made, so 0 or a negative count is stored as given.
                        Preferences.Set(nameof(AppSettings.NumberOfResultsOnSearch), Convert.ToInt32(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.HandleGtin14Barcodes):
                        Preferences.Set(nameof(AppSettings.HandleGtin14Barcodes), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.PredefinedQuantity):
                        // Kept as int although QuantityHelpers returns decimal, so a fractional
                        // value is rounded on the way in, for example 1.5 becomes 2.
                        Preferences.Set(nameof(AppSettings.PredefinedQuantity), Convert.ToInt32(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.SumQuantityOnExport):
                        Preferences.Set(nameof(AppSettings.SumQuantityOnExport), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.DeviceId):
                        // Once written, this text replaces the device-model default that
                        // GetDeviceId falls back to, even when the text is empty.
                        Preferences.Set(nameof(AppSettings.DeviceId), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.DeleteListOnExport):
                        Preferences.Set(nameof(AppSettings.DeleteListOnExport), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.SumExistingListItemQuantity):
                        Preferences.Set(nameof(AppSettings.SumExistingListItemQuantity), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.KeyboardSearchByFields):
                        // The comma-separated field list is stored as received, without checking
                        // the names against Item.
                        Preferences.Set(nameof(AppSettings.KeyboardSearchByFields), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.ScannerSearchByFields):
                        Preferences.Set(nameof(AppSettings.ScannerSearchByFields), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.LatestFixVersion):
                        // Stored as an int like the other counters, with the same conversion
                        // rules.
                        Preferences.Set(nameof(AppSettings.LatestFixVersion), Convert.ToInt32(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.ShouldShowTips):
                        Preferences.Set(nameof(AppSettings.ShouldShowTips), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.ItemFieldsConfiguration):
                        Preferences.Set(nameof(AppSettings.ItemFieldsConfiguration), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.ExamineItemsFieldsConfiguration):
                        Preferences.Set(nameof(AppSettings.ExamineItemsFieldsConfiguration), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.LastBackupDate):
                        // Convert.ToDateTime reads text with the current culture's date format and
                        // turns a null value into DateTime.MinValue, which GetLastBackupDate
                        // treats as no saved date.
                        Preferences.Set(nameof(AppSettings.LastBackupDate), Convert.ToDateTime(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.TrimLeadingZeros):
                        Preferences.Set(nameof(AppSettings.TrimLeadingZeros), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.ItemsCardFieldsCustomLayout):
                        Preferences.Set(nameof(AppSettings.ItemsCardFieldsCustomLayout), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.ListsCardFieldsCustomLayout):
                        // Layout strings are stored unchanged, and an empty one brings back the
                        // no-configuration state.
                        Preferences.Set(nameof(AppSettings.ListsCardFieldsCustomLayout), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.UseItemPredefinedQuantity):
                        Preferences.Set(nameof(AppSettings.UseItemPredefinedQuantity), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.UseItemPredefinedQuantityOnlyGtin):
                        Preferences.Set(nameof(AppSettings.UseItemPredefinedQuantityOnlyGtin), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.FocusedFieldOnNewListItem):
                        Preferences.Set(nameof(AppSettings.FocusedFieldOnNewListItem), Convert.ToString(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.RemoveGs1Separators):
                        Preferences.Set(nameof(AppSettings.RemoveGs1Separators), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.UseWildcardCharacterBarcode):
                        // Converted with the same boolean rules as the other flags.
                        Preferences.Set(nameof(AppSettings.UseWildcardCharacterBarcode), Convert.ToBoolean(preferenceItem.Value));
                        break;
                    case nameof(AppSettings.FocusedTabOnListDetail):
                        // Any text is accepted here, not only the names of ListDetailTab members.
                        Preferences.Set(nameof(AppSettings.FocusedTabOnListDetail), Convert.ToString(preferenceItem.Value));
                        break;
                    // Unknown keys, the keep-scanning key among them, are ignored without error.
                    default:
                        break;
                }
            }
        }
    }
}

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace MobileInventory.Resources
{
	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode]
	[CompilerGenerated]
	public class AppResources
	{
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>		
		public static ResourceManager ResourceManager { get; } = new ResourceManager("MobileInventory.Resx.AppResources", typeof(AppResources).Assembly);

		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>	
        public static CultureInfo Culture { get; set; }

        #region Resources

        /// <summary>
        ///   Looks up a localized string similar to About Us.
        /// </summary>		
		public static string AboutUs => ResourceManager.GetString("AboutUs", Culture);

        /// <summary>
        /// Looks up a localized string similar to Account Not Registered.
        /// </summary>		
		public static string AccountNotRegistered => ResourceManager.GetString("AccountNotRegistered", Culture);

        /// <summary>
        /// Looks up a localized string similar to Add.
        /// </summary>		
		public static string Add => ResourceManager.GetString("Add", Culture);

        /// <summary>
        /// Looks up a localized string similar to Advertisement Mode.
        /// </summary>		
		public static string AdMode => ResourceManager.GetString("AdMode", Culture);

        /// <summary>
        /// Looks up a localized string similar to Download Update.
        /// </summary>		
		public static string AppUpdate => ResourceManager.GetString("AppUpdate", Culture);

        /// <summary>
        /// Looks up a localized string similar to Archives.
        /// </summary>		
		public static string Archives => ResourceManager.GetString("Archives", Culture);

        /// <summary>
        /// Looks up a localized string similar to Archive.
        /// </summary>		
		public static string Archive => ResourceManager.GetString("Archive", Culture);

        /// <summary>
        /// Looks up a localized string similar to Add To Library.
        /// </summary>		
		public static string AddToLibrary => ResourceManager.GetString("AddToLibrary", Culture);

        /// <summary>
        /// Looks up a localized string similar to Once a week.
        /// </summary>		
		public static string AfWeek => ResourceManager.GetString("AfWeek", Culture);

        /// <summary>
        /// Looks up a localized string similar to Once a month.
        /// </summary>		
		public static string AfMonth => ResourceManager.GetString("AfMonth", Culture);

        /// <summary>
        /// Looks up a localized string similar to Automatic.
        /// </summary>		
		public static string Automatic => ResourceManager.GetString("Automatic", Culture);

        /// <summary>
        /// Looks up a localized string similar to If you do not specify which item.
        /// </summary>		
		public static string AutomaticDesc => ResourceManager.GetString("AutomaticDesc", Culture);

        /// <summary>
        /// Looks up a localized string similar to Backup.
        /// </summary>		
		public static string Backup => ResourceManager.GetString("Backup", Culture);

        /// <summary>
        /// Looks up a localized string similar to Backup Database.
        /// </summary>		
		public static string BackupDatabase => ResourceManager.GetString("BackupDatabase", Culture);

        /// <summary>
        /// Looks up a localized string similar to Currently backing up your database....
        /// </summary>		
		public static string BackupDatabaseProgress => ResourceManager.GetString("BackupDatabaseProgress", Culture);

        /// <summary>
        /// Looks up a localized string similar to Your database has been successfully backed up.
        /// </summary>		
		public static string BackupDatabaseSuccessfullyCompleted => ResourceManager.GetString("BackupDatabaseSuccessfullyCompleted", Culture);

        /// <summary>
        /// Looks up a localized string similar to Barcode.
        /// </summary>		
		public static string Barcode => ResourceManager.GetString("Barcode", Culture);

        /// <summary>
        /// Looks up a localized string similar to Barcode Settings.
        /// </summary>		
		public static string BarcodeSetting => ResourceManager.GetString("BarcodeSetting", Culture);

        /// <summary>
        /// Looks up a localized string similar to Buy PRO Version.
        /// </summary>		
		public static string BuyProVersion => ResourceManager.GetString("BuyProVersion", Culture);

        /// <summary>
        /// Looks up a localized string similar to Cancel.
        /// </summary>		
		public static string Cancel => ResourceManager.GetString("Cancel", Culture);

        /// <summary>
        /// Looks up a localized string similar to Cloud.
        /// </summary>		
		public static string Cloud => ResourceManager.GetString("Cloud", Culture);

        /// <summary>
        /// Looks up a localized string similar to Could not complete purchase for unknown reason.
        /// </summary>		
		public static string Couldn_tCompletePurchaseForUnknownReason => ResourceManager.GetString("Couldn_tCompletePurchaseForUnknownReason", Culture);

        /// <summary>
        /// Looks up a localized string similar to Cost.
        /// </summary>		
		public static string Cost => ResourceManager.GetString("Cost", Culture);

        /// <summary>
        /// Looks up a localized string similar to Purchase Status.
        /// </summary>		
		public static string CouldNotImportData => ResourceManager.GetString("CouldNotImportData", Culture);

        /// <summary>
        /// Looks up a localized string similar to Could Not Import Data.
        /// </summary>		
		public static string CouldNotImportdata => ResourceManager.GetString("CouldNotImportdata", Culture);

        /// <summary>
        /// Looks up a localized string similar to Could not no internet.
        /// </summary>		
		public static string CouldNoInternet => ResourceManager.GetString("CouldNoInternet", Culture);

        /// <summary>
        /// Looks up a localized string similar to Create.
        /// </summary>		
		public static string Create => ResourceManager.GetString("Create", Culture);

        /// <summary>
        /// Looks up a localized string similar to Greetings.
        /// </summary>		
		public static string Greetings => ResourceManager.GetString("Greetings", Culture);

        /// <summary>
        /// Looks up a localized string similar to DeviceUniqueId.
        /// </summary>		
		public static string DeviceUniqueId => ResourceManager.GetString("DeviceUniqueId", Culture);

        /// <summary>
        /// Looks up a localized string similar to Create New.
        /// </summary>		
		public static string CreateNew => ResourceManager.GetString("CreateNew", Culture);

        /// <summary>
        /// Looks up a localized string similar to Created In Time.
        /// </summary>		
		public static string CreatedInTime => ResourceManager.GetString("CreatedInTime", Culture);

        /// <summary>
        /// Looks up a localized string similar to Daily.
        /// </summary>		
		public static string Daily => ResourceManager.GetString("Daily", Culture);

        /// <summary>
        /// Looks up a localized string similar to Data Synchronizer.
        /// </summary>		
		public static string DataSync => ResourceManager.GetString("DataSync", Culture);

        /// <summary>
        /// Looks up a localized string similar to Detail Report.
        /// </summary>		
		public static string DetailReport => ResourceManager.GetString("DetailReport", Culture);

        /// <summary>
        /// Looks up a localized string similar to Download Latest Update.
        /// </summary>		
		public static string DownloadLatestUpdate => ResourceManager.GetString("DownloadLatestUpdate", Culture);

        /// <summary>
        /// Looks up a localized string similar to Edit.
        /// </summary>		
		public static string Edit => ResourceManager.GetString("Edit", Culture);

        /// <summary>
        /// Looks up a localized string similar to Edit Product.
        /// </summary>		
		public static string EditProduct => ResourceManager.GetString("EditProduct", Culture);

        /// <summary>
        /// Looks up a localized string similar to Edit Template.
        /// </summary>		
		public static string EditTemplate => ResourceManager.GetString("EditTemplate", Culture);

        /// <summary>
        /// Looks up the localized message shown when sending e-mail is not supported.
        /// </summary>		
		public static string EmailNotSupported => ResourceManager.GetString("EmailNotSupported", Culture);

        /// <summary>
        /// Looks up a localized string similar to Error.
        /// </summary>		
		public static string Error => ResourceManager.GetString("Error", Culture);

        /// <summary>
        /// Looks up a localized string similar to Export Data.
        /// </summary>		
		public static string ExportData => ResourceManager.GetString("ExportData", Culture);

        /// <summary>
        /// Looks up a localized string similar to Export to Excel Failed.
        /// </summary>		
		public static string ExportoToExcelFailed => ResourceManager.GetString("ExportoToExcelFailed", Culture);

        /// <summary>
        /// Looks up a localized string similar to File Not Found.
        /// </summary>		
		public static string FileNotFound => ResourceManager.GetString("FileNotFound", Culture);

        /// <summary>
        /// Looks up a localized string similar to First Start.
        /// </summary>		
		public static string FirstStart => ResourceManager.GetString("FirstStart", Culture);

        /// <summary>
        /// Looks up a localized string similar to Custom.
        /// </summary>		
		public static string FoCustom => ResourceManager.GetString("FoCustom", Culture);

        /// <summary>
        /// Looks up a localized string similar to Selected date will be the last day of backup in backup frequency.
        /// </summary>		
		public static string FoCustomSubtitle => ResourceManager.GetString("FoCustomSubtitle", Culture);

        /// <summary>
        /// Looks up a localized string similar to Welcome To Service!.
        /// </summary>		
		public static string WelcomeToService => ResourceManager.GetString("WelcomeToService", Culture);

        /// <summary>
        /// Looks up a localized string similar to Happy Holidays!.
        /// </summary>		
		public static string Holiday => ResourceManager.GetString("Holiday", Culture);

        /// <summary>
        /// Looks up a localized string similar to Monthly.
        /// </summary>		
		public static string Monthly => ResourceManager.GetString("Monthly", Culture);

        /// <summary>
        /// Looks up a localized string similar to Google Drive Settings.
        /// </summary>		
		public static string GoogleDriveSettings => ResourceManager.GetString("GoogleDriveSettings", Culture);

        /// <summary>
        /// Looks up a localized string similar to Google Drive synchronization is not enabled in this moment, do you want to enable it.
        /// </summary>		
		public static string GoogleDriveSettingsNotset => ResourceManager.GetString("GoogleDriveSettingsNotset", Culture);

        /// <summary>
        /// Looks up a localized string similar to Hello.
        /// </summary>		
		public static string Hello => ResourceManager.GetString("Hello", Culture);

        /// <summary>
        /// Looks up a localized string similar to Help.
        /// </summary>		
		public static string Help => ResourceManager.GetString("Help", Culture);

        /// <summary>
        /// Looks up a localized string similar to Group.
        /// </summary>		
		public static string Group => ResourceManager.GetString("Group", Culture);

        /// <summary>
        /// Looks up a localized string similar to Import Data Successfully Completed.
        /// </summary>		
		public static string ImportDataSuccessfullyCompleted => ResourceManager.GetString("ImportDataSuccessfullyCompleted", Culture);

        /// <summary>
        /// Looks up a localized string similar to Import Export.
        /// </summary>		
		public static string ImportExport => ResourceManager.GetString("ImportExport", Culture);

        /// <summary>
        /// Looks up a localized string similar to OK.
        /// </summary>		
		public static string OK => ResourceManager.GetString("OK", Culture);

        /// <summary>
        /// Looks up a localized string similar to Price In Time.
        /// </summary>		
		public static string PiTime => ResourceManager.GetString("PiTime", Culture);

        /// <summary>
        /// Looks up a localized string similar to Price.
        /// </summary>		
		public static string Price => ResourceManager.GetString("Price", Culture);

        /// <summary>
        /// Looks up a localized string similar to Print.
        /// </summary>		
		public static string Print => ResourceManager.GetString("Print", Culture);

        /// <summary>
        /// Looks up a localized string similar to Product Report.
        /// </summary>		
		public static string ProductReport => ResourceManager.GetString("ProductReport", Culture);

        /// <summary>
        /// Looks up a localized string similar to Product.
        /// </summary>		
		public static string Product => ResourceManager.GetString("Product", Culture);

        /// <summary>
        /// Looks up a localized string similar to Purchased Successfully.
        /// </summary>		
		public static string PSuccessfully => ResourceManager.GetString("PSuccessfully", Culture);

        /// <summary>
        /// Looks up a localized string similar to Purchase was successful and pro version has been activated.
        /// </summary>		
		public static string PSuccessfully1 => ResourceManager.GetString("PSuccessfully1", Culture);

        /// <summary>
        /// Looks up a localized string similar to Recognition Data.
        /// </summary>		
		public static string RecognitionData => ResourceManager.GetString("RecognitionData", Culture);

        /// <summary>
        /// Looks up a localized string similar to Remove.
        /// </summary>		
		public static string Remove => ResourceManager.GetString("Remove", Culture);

        /// <summary>
        /// Looks up a localized string similar to Remove from library.
        /// </summary>		
		public static string RemoveFromLibrary => ResourceManager.GetString("RemoveFromLibrary", Culture);

        /// <summary>
        /// Looks up a localized string similar to Report.
        /// </summary>		
		public static string Report => ResourceManager.GetString("Report", Culture);

        /// <summary>
        /// Looks up a localized string similar to Reports.
        /// </summary>		
		public static string Reports => ResourceManager.GetString("Reports", Culture);

        /// <summary>
        /// Looks up a localized string similar to Report Details.
        /// </summary>		
		public static string ReportDetails => ResourceManager.GetString("ReportDetails", Culture);

        /// <summary>
        /// Looks up a localized string similar to Restore Database.
        /// </summary>		
		public static string RestoreDatabase => ResourceManager.GetString("RestoreDatabase", Culture);

        /// <summary>
        /// Looks up a localized string similar to No Backup Was Found.
        /// </summary>		
		public static string RestoreDatabaseNoBackups => ResourceManager.GetString("RestoreDatabaseNoBackups", Culture);

        /// <summary>
        /// Looks up a localized string similar to Please specify the date:.
        /// </summary>		
		public static string RestoreDate => ResourceManager.GetString("RestoreDate", Culture);

        /// <summary>
        /// Looks up a localized string similar to Currently restoring database....
        /// </summary>		
		public static string RestoreDatabaseProgress => ResourceManager.GetString("RestoreDatabaseProgress", Culture);

        /// <summary>
        /// Looks up a localized string similar to Your database has been successfully restored.
        /// </summary>		
		public static string RestoreDatabaseSuccessfullyCompleted => ResourceManager.GetString("RestoreDatabaseSuccessfullyCompleted", Culture);

        /// <summary>
        /// Looks up a localized string similar to Clear Selection.
        /// </summary>		
		public static string ClearSelection => ResourceManager.GetString("ClearSelection", Culture);

        /// <summary>
        /// Looks up a localized string similar to Grid View.
        /// </summary>		
		public static string GridView => ResourceManager.GetString("GridView", Culture);

        /// <summary>
        /// Looks up a localized string similar to Horizontal.
        /// </summary>		
		public static string Horizontal => ResourceManager.GetString("Horizontal", Culture);

        /// <summary>
        /// Looks up a localized string similar to Images Preview.
        /// </summary>		
		public static string ImagePreview => ResourceManager.GetString("ImagePreview", Culture);

        /// <summary>
        /// Looks up a localized string similar to List View.
        /// </summary>		
		public static string ListView => ResourceManager.GetString("ListView", Culture);

        /// <summary>
        /// Looks up a localized string similar to Marked Items.
        /// </summary>		
		public static string MarkedItems => ResourceManager.GetString("MarkedItems", Culture);

        /// <summary>
        /// Looks up a localized string similar to Mark Labels.
        /// </summary>		
		public static string MarkLabels => ResourceManager.GetString("MarkLabels", Culture);

        /// <summary>
        /// Looks up a localized string similar to More.
        /// </summary>		
		public static string More => ResourceManager.GetString("More", Culture);

        /// <summary>
        /// Looks up a localized string similar to My Scanner.
        /// </summary>		
		public static string MyScanner => ResourceManager.GetString("MyScanner", Culture);

        /// <summary>
        /// Looks up a localized string similar to New.
        /// </summary>		
		public static string New => ResourceManager.GetString("New", Culture);

        /// <summary>
        /// Looks up a localized string similar to New Products.
        /// </summary>		
		public static string NewProducts => ResourceManager.GetString("NewProducts", Culture);

        /// <summary>
        /// Looks up a localized string similar to No.
        /// </summary>		
		public static string No => ResourceManager.GetString("No", Culture);

        /// <summary>
        /// Looks up a localized string similar to No Data for Export.
        /// </summary>		
		public static string NoDataforExport => ResourceManager.GetString("NoDataforExport", Culture);

        /// <summary>
        /// Looks up a localized string similar to No Data Added Yet.
        /// </summary>		
		public static string NoDataAddedYet => ResourceManager.GetString("NoDataAddedYet", Culture);

        /// <summary>
        /// Looks up a localized string similar to No Data Available.
        /// </summary>		
		public static string NoDataAvailable => ResourceManager.GetString("NoDataAvailable", Culture);

        /// <summary>
        /// Looks up a localized string similar to No Data Found.
        /// </summary>		
		public static string NoDataFound => ResourceManager.GetString("NoDataFound", Culture);

        /// <summary>
        /// Looks up a localized string similar to No Purchases Found.
        /// </summary>		
		public static string NopFound => ResourceManager.GetString("NopFound", Culture);

        /// <summary>
        /// Looks up a localized string similar to Note.
        /// </summary>		
		public static string Note => ResourceManager.GetString("Note", Culture);

        /// <summary>
        /// Looks up a localized string similar to Resume Purchased.
        /// </summary>		
		public static string PurchaseNotCompleted => ResourceManager.GetString("PurchaseNotCompleted", Culture);

        /// <summary>
        /// Looks up a localized string similar to Purchase was not successfully completed, reason: {0}.
        /// </summary>		
		public static string PurchaseNotCompleted2 => ResourceManager.GetString("PurchaseNotCompleted2", Culture);

        /// <summary>
        /// Looks up a localized string similar to Purchase Not Completed!.
        /// </summary>		
		public static string PurchaseNotCompleted6 => ResourceManager.GetString("PurchaseNotCompleted6", Culture);

        /// <summary>
        /// Looks up a localized string similar to Purchasing......
        /// </summary>		
		public static string PurchasingPleaseWait => ResourceManager.GetString("PurchasingPleaseWait", Culture);

        /// <summary>
        /// Looks up a localized string similar to Quantity.
        /// </summary>		
		public static string Quantity => ResourceManager.GetString("Quantity", Culture);

        /// <summary>
        /// Looks up a localized string similar to Scan App QRcodes.
        /// </summary>		
		public static string QrAppInfo => ResourceManager.GetString("QrAppInfo", Culture);

        /// <summary>
        /// Looks up a localized string similar to More information.
        /// </summary>		
		public static string QrMoreInfo => ResourceManager.GetString("QrMoreInfo", Culture);

        /// <summary>
        /// Looks up a localized string similar to Last Scan.
        /// </summary>		
		public static string SLastScan => ResourceManager.GetString("SLastScan", Culture);

        /// <summary>
        /// Looks up a localized string similar to Search.
        /// </summary>		
		public static string Search => ResourceManager.GetString("Search", Culture);

        /// <summary>
        /// Looks up a localized string similar to Share this app with these applications.
        /// </summary>		
		public static string ShareApp => ResourceManager.GetString("ShareApp", Culture);

        /// <summary>
        /// Looks up a localized string similar to Show All.
        /// </summary>		
		public static string ShowAll => ResourceManager.GetString("ShowAll", Culture);

        /// <summary>
        /// Looks up a localized string similar to Show Last 10.
        /// </summary>		
		public static string ShowLast10 => ResourceManager.GetString("ShowLast10", Culture);

        /// <summary>
        /// Looks up a localized string similar to Sort and Filter.
        /// </summary>		
		public static string SortAndFilter => ResourceManager.GetString("SortAndFilter", Culture);

        /// <summary>
        /// Looks up a localized string similar to Standard Product List Report.
        /// </summary>		
		public static string StandardProductListReport => ResourceManager.GetString("StandardProductListReport", Culture);

        /// <summary>
        /// Looks up a localized string similar to Stock.
        /// </summary>		
		public static string Stock => ResourceManager.GetString("Stock", Culture);

        /// <summary>
        /// Looks up a localized string similar to Store Product Scan App is a professional and simple to use tool for inventory. No internet connection required, it works offline. Use QR codes to simplify inventory and stock control.
        ///
        ///Features:
        ///&#8226; Make a bar codes for free: Unlimited bar and QR codes
        ///&#8226; Connect bar code with product picture: Scanning bar code, phone camera &amp; selects the appropriate picture
        ///&#8226; For each product you can add mass product picture, product category, barcode, description, cost, price, number of pieces in stock no.
        ///&#8226; Report (from specified time period to specified time period)
        ///&#8226; Export to Excel.
        ///&#8226; For automatic backup to your personal Google drive turn on Setting on your Phone
        ///&#8226; Store Product Scan Free - Maximum 100 stored records
        ///&#8226; Custom fields
        ///&#8226; Sql Server And Postgresql Cloud Database.
        ///&#8226; And much more.
        ///
        ///Free version available if you not satisfied with performance don&#39;t purchase Pro All in one version.
        ///</summary>
		public static string ShortDescription => ResourceManager.GetString("ShortDescription", Culture);

        /// <summary>
        /// Looks up a localized string similar to How to use Google Drive?.
        /// </summary>		
		public static string SignInServices => ResourceManager.GetString("SignInServices", Culture);

        /// <summary>
        /// Looks up a localized string similar to Language.
        /// </summary>		
		public static string SLanguage => ResourceManager.GetString("SLanguage", Culture);

        /// <summary>
        /// Looks up a localized string similar to Loading Data.
        /// </summary>		
		public static string StartLoad => ResourceManager.GetString("StartLoad", Culture);

        /// <summary>
        /// Looks up a localized string similar to Stock.
        /// </summary>		
		public static string StockAlert => ResourceManager.GetString("StockAlert", Culture);

        /// <summary>
        /// Looks up a localized string similar to Supplier.
        /// </summary>		
		public static string Supplier => ResourceManager.GetString("Supplier", Culture);

        /// <summary>
        /// Looks up a localized string similar to Symbols.
        /// </summary>		
		public static string Symbols => ResourceManager.GetString("Symbols", Culture);

        /// <summary>
        /// Looks up a localized string similar to Take Picture.
        /// </summary>		
		public static string TakePicture => ResourceManager.GetString("TakePicture", Culture);

        /// <summary>
        /// Looks up a localized string similar to Tap on a tile to view full options.
        /// </summary>		
		public static string TapTileToOptions => ResourceManager.GetString("TapTileToOptions", Culture);

        /// <summary>
        /// Looks up a localized string similar to This Moth.
        /// </summary>		
		public static string TmOth => ResourceManager.GetString("TmOth", Culture);

        /// <summary>
        /// Looks up a localized string similar to Total.
        /// </summary>		
		public static string TotalAmmount => ResourceManager.GetString("TotalAmmount", Culture);

        /// <summary>
        /// Looks up a localized string similar to You need Internet connection for this operation.
        /// </summary>		
		public static string Toyi4tco => ResourceManager.GetString("Toyi4tco", Culture);

        /// <summary>
        /// Looks up a localized string similar to Unsupported version of database.
        /// </summary>		
		public static string UnsupportedVersionDatabase => ResourceManager.GetString("UnsupportedVersionDatabase", Culture);

        /// <summary>
        /// Looks up a localized string similar to Update Barcode.
        /// </summary>		
		public static string UpdateBarcode => ResourceManager.GetString("UpdateBarcode", Culture);

        /// <summary>
        /// Looks up a localized string similar to Update Settings.
        /// </summary>		
		public static string UpdateSettings => ResourceManager.GetString("UpdateSettings", Culture);

        /// <summary>
        /// Looks up a localized string similar to Barcode Definition.
        /// </summary>		
		public static string UpdateYourBarcode => ResourceManager.GetString("UpdateYourBarcode", Culture);

        /// <summary>
        /// Looks up a localized string similar to Versions.
        /// </summary>		
		public static string VeRsions => ResourceManager.GetString("VeRsions", Culture);

        /// <summary>
        /// Looks up a localized string similar to View Your Full Screen.
        /// </summary>		
		public static string ViewYourFullScreen => ResourceManager.GetString("ViewYourFullScreen", Culture);

        /// <summary>
        /// Looks up a localized string similar to Warning.
        /// </summary>		
		public static string Warning => ResourceManager.GetString("Warning", Culture);

        /// <summary>
        /// Looks up a localized string similar to We&#39;re sorry, But this isn&#39;t possible at the moment while searching is in progress.
        ///Please try again later.
        /// </summary>		
		public static string WeAreProcessingCurrentRequest => ResourceManager.GetString("WeAreProcessingCurrentRequest", Culture);

        /// <summary>
        /// Looks up a localized string similar to Yes.
        /// </summary>		
		public static string Yes => ResourceManager.GetString("Yes", Culture);

        #endregion
    }
}

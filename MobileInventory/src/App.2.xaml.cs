/*
 * Holds app-wide public static settings on App, a database file path, numeric limits and a flag,
 * which any code may read or overwrite.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileInventory.Services;
using MobileInventory.Views;
using MobileInventory.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using Syncfusion.Licensing;
using System.IO;

namespace MobileInventory
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Application
	{
		/// <summary>
		/// Built once, at static initialization of App, inside the platform's per-app local data
		/// folder.
		/// </summary>
		public static string DbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MobileInventoryDB.db3");
		public static int ListsLimit = 1;
		public static int ItemsLimit = 10;
		public static decimal MaxQuantity = 9999999M;
		public static bool ShouldCheckLicense = true;
	}
}

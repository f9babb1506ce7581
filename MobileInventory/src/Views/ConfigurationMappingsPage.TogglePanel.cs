/*
 * Extends the partial ConfigurationMappingsPage, a ContentPage whose XAML is compiled ahead of
 * time, with a ScanMasterDetailService field and a TogglePanel handler taking the standard sender
 * and EventArgs parameters.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using MobileInventory.ViewModels;
using MobileInventory.Services;
using MobileInventory.Models;

namespace MobileInventory.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfigurationMappingsPage : ContentPage
	{
		private ScanMasterDetailService service;

		#region panel

		private void TogglePanel(object sender, EventArgs e)
		{
		}
		#endregion
	}
}

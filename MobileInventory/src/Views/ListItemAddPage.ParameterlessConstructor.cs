/*
 * Sets up the page after its XAML loads: it hides the entry frame, takes focus off the search box
 * and builds, in code, the row template for the database items list, where a tappable effects view
 * hands its row's item to a command on ListItemAdd's BindingContext.
 */
using MobileInventory.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileInventory.ViewModels;
using MobileInventory.Services;
using MobileInventory.Models;
using ZXing.Net.Mobile.Forms;

namespace MobileInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListItemAddPage : ContentPage
    {
        public ListItemAddPage()
        {
            // Must run first, since the named elements used below are only assigned once the XAML
            // has loaded.
            InitializeComponent();
            this.entryFrame.IsVisible = false;
            this.searchEntry.Unfocus();
            this.itemsFromDbCollectionView.ItemTemplate = new DataTemplate(() =>
            {
                var sfEffectsView = new Syncfusion.XForms.EffectsView.SfEffectsView();
                // A row's binding context is its item, so the command is taken from ListItemAdd's
                // BindingContext instead.
                sfEffectsView.SetBinding(Syncfusion.XForms.EffectsView.SfEffectsView.TouchUpCommandProperty, new Binding()
                {
                    Path = "BindingContext.SelectItemFromDbOnTapCommand",
                    Source = this.ListItemAdd
                });
                // Path "." passes the whole row item as the command parameter.
                sfEffectsView.SetBinding(Syncfusion.XForms.EffectsView.SfEffectsView.TouchUpCommandParameterProperty, new Binding()
                { Path = "." });
                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "Name");
                sfEffectsView.Content = nameLabel;
                sfEffectsView.Padding = 8;
                sfEffectsView.CornerRadius = 0;
                return sfEffectsView;
            });
        }
    }
}

/*
 * Builds the page and, in code, a list item template: each item shows its Name, and a tap sends
 * that item to the page view model's selection command.
 */
using MobileInventory.ViewModels;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    public partial class ListDetailPage : ContentPage     //**PARTIAL
    {
        public ListDetailPage()
        {
            InitializeComponent();
        }


        #region item templates
        private DataTemplate CreateDbItemTemplate()
        {
            // The factory runs for each item view created, so every item gets its own effects view
            // and label.
            return new DataTemplate(() =>
            {
                var effectsView = new SfEffectsView
                {
                    Padding = new Thickness(8),
                    CornerRadius = new Thickness(0)
                };
                // Sourced from the page so the path reaches its view model rather than the item.
                effectsView.SetBinding(SfEffectsView.TouchUpCommandProperty,
                    new Binding("BindingContext.SelectItemFromDbOnTapCommand", source: this));
                // "." passes the whole tapped item as the command parameter.
                effectsView.SetBinding(SfEffectsView.TouchUpCommandParameterProperty, new Binding("."));

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                effectsView.Content = nameLabel;

                return effectsView;
            });
        }
        #endregion
    }
}

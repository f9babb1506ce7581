using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    /// <summary>
    /// The template the layout (ListItemAddPage.Layout) names for an item found in the database: its
    /// name, and a tap that picks it.
    /// </summary>
    public partial class ListItemAddPage
    {
        private object CreateItemFromDbTemplate()
        {
            var effectsView = new SfEffectsView { Padding = 8, CornerRadius = 0 };
            effectsView.SetBinding(SfEffectsView.TouchUpCommandProperty, new Binding("BindingContext.SelectItemFromDbOnTapCommand", source: ListItemAdd));
            effectsView.SetBinding(SfEffectsView.TouchUpCommandParameterProperty, new Binding("."));
            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, "Name");
            effectsView.Content = nameLabel;
            return effectsView;
        }
    }
}

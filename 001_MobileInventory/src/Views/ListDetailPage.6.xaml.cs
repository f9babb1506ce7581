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


        #region commands overrides
        protected override bool OnBackButtonPressed()
        {
            // Clearing the binding context before the base call lets the page drop its view model
            // (and the data it holds) when the user navigates back; the base result still decides
            // whether back navigation proceeds.
            BindingContext = null;
            return base.OnBackButtonPressed();
        }
        #endregion

        #region views controls event handlers
        private void ToggleMedia_Toggled(object sender, ToggledEventArgs e)
        {
            // The switch state is copied straight into the editor's expanded flag, so on expands
            // and off collapses.
            MediaEntriesEditor.IsMediaEntressListExpanded = e.Value;
        }
        #endregion 

        #region item templates
        private DataTemplate CreateDbItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var effectsView = new SfEffectsView
                {
                    Padding = new Thickness(8),
                    CornerRadius = new Thickness(0)
                };
                // The command is resolved from the page's binding context rather than the row's,
                // because each row's own binding context is the list entry, which is passed as the
                // parameter.
                effectsView.SetBinding(SfEffectsView.TouchUpCommandProperty,
                    new Binding("BindingContext.SelectItemFromDbOnTapCommand", source: this));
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

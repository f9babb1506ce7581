/*
 * Settings page that uses the settings view model as its binding context; each of its three
 * effects views flips its matching switch once the tap animation completes.
 */
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SettingsNonexistentItemOptionsPage : global::Xamarin.Forms.ContentPage {

        public SettingsNonexistentItemOptionsPage(ViewModels.SettingsViewModel viewModel)
        {
            // Assigned before InitializeComponent, so the bindings built there find the view model
            // already in place.
            BindingContext = viewModel;
            InitializeComponent();
        }

        private void showSaveItemOptionsSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            // Inverting IsToggled turns a tap on the effects view into a switch toggle, applied
            // only after the animation finishes.
            showSaveItemOptionsSwitch.IsToggled = !showSaveItemOptionsSwitch.IsToggled;
        }

        private void addNewItemToItemsSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            addNewItemToItemsSwitch.IsToggled = !addNewItemToItemsSwitch.IsToggled;
        }

        private void addNewItemToListSfEffectsView_AnimationCompleted(object sender, System.EventArgs e)
        {
            addNewItemToListSwitch.IsToggled = !addNewItemToListSwitch.IsToggled;
        }
    }
}

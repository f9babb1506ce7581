/*
 * Builds the page's view tree in code: a scrolling grid overlays the purchase lists, a no-internet
 * message and a spinner, shown or hidden through bindings on HasInternetAccess and IsLoading.
 */
using MobileInventory.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MobileInventory.Views {
    
    
    [QueryProperty("FlyoutDisabled", "flyoutDisabled")]
    public partial class PurchaseOptionsPage : Xamarin.Forms.ContentPage {
        
        private void InitializeComponent() {
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("PurchaseOptions", this);
            if (StyleId == null) {
                StyleId = "PurchaseOptions";
            }
            PurchaseOptions = this;

            Shell.SetTabBarIsVisible(this, false);
            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
            Title = (string)Translate("PurchaseOptions");
            BackgroundColor = Device.RuntimePlatform == Device.iOS
                ? (Color)GetResource("DarkerBackgroundColor")
                : Color.Default;

            var purchaseLayout = new StackLayout {
                Spacing = 0d
            };
            purchaseLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasInternetAccess"));

            var productsLayout = new StackLayout {
                Spacing = (double)GetResource("DefaultControlSpacing"),
                Padding = (Thickness)GetResource("DefaultLayoutMargin")
            };
            productsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Products"));
            BindableLayout.SetItemTemplate(productsLayout, new DataTemplate(LoadProductTemplate));
            purchaseLayout.Children.Add(productsLayout);

            var subscriptionsLayout = new StackLayout {
                Spacing = (double)GetResource("DefaultControlSpacing"),
                Padding = new Thickness(16d, 0d, 16d, 16d)
            };
            subscriptionsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Subscriptions"));
            BindableLayout.SetItemTemplate(subscriptionsLayout, new DataTemplate(LoadSubscriptionTemplate));
            purchaseLayout.Children.Add(subscriptionsLayout);

            var disclaimerLabel = new Label {
                Text = (string)Translate(Device.RuntimePlatform == Device.iOS ? "FreeTrialDisclaimerIos" : "FreeTrialDisclaimer"),
                Padding = new Thickness(16d, 0d)
            };
            purchaseLayout.Children.Add(disclaimerLabel);

            var termsLayout = new StackLayout {
                Spacing = 0d,
                Padding = new Thickness(16d, 0d),
                IsVisible = Device.RuntimePlatform == Device.iOS
            };
            termsLayout.Children.Add(new Label {
                Text = (string)Translate("StandardTermsOfUseApplies")
            });

            var termsOfUseLabel = new Label {
                Text = (string)Translate("TermsOfUse"),
                TextColor = (Color)GetResource("ContrastColor"),
                TextDecorations = TextDecorations.Underline,
                Padding = new Thickness(12d, 0d, 0d, 0d)
            };
            var termsOfUseTapGestureRecognizer = new TapGestureRecognizer();
            termsOfUseTapGestureRecognizer.Tapped += termsOfUseTapGestureRecognizer_Tapped;
            termsOfUseLabel.GestureRecognizers.Add(termsOfUseTapGestureRecognizer);
            termsLayout.Children.Add(termsOfUseLabel);
            purchaseLayout.Children.Add(termsLayout);

            var noInternetLayout = new StackLayout {
                VerticalOptions = LayoutOptions.Center,
                Padding = (Thickness)GetResource("BigLayoutMargin"),
                Spacing = (double)GetResource("DefaultControlSpacing")
            };
            noInternetLayout.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("HasInternetAccess", converter: (IValueConverter)GetResource("BoolToOpositeBoolConverter")));
            noInternetLayout.Children.Add(new Label {
                Text = (string)Translate("PurchaseOptionsNoInternet"),
                HorizontalTextAlignment = TextAlignment.Center
            });

            var loadingIndicator = new ActivityIndicator {
                Color = (Color)GetResource("PrimaryColor"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));

            var rootGrid = new Grid();
            rootGrid.Children.Add(purchaseLayout);
            rootGrid.Children.Add(noInternetLayout);
            rootGrid.Children.Add(loadingIndicator);

            var mainScrollView = new ScrollView {
                Content = rootGrid
            };
            Content = mainScrollView;
        }

        /// <summary>
        /// Runs the translation markup extension directly with no service provider, so the key is
        /// resolved outside XAML.
        /// </summary>
        private static object Translate(string key) {
            return ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Reads the application-wide resource dictionary, so callers' casts assume the key exists
        /// with that type.
        /// </summary>
        private static object GetResource(string key) {
            return Application.Current.Resources[key];
        }
    }
}

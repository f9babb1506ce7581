/*
 * Builds the Shell flyout header in code rather than XAML. The result is a five-row grid holding
 * an icon, the translated app title, a version line, a license line and a tappable storage row. A
 * new FlyoutHeaderViewModel is set as the root grid's BindingContext. Child bindings without a
 * Source (AppVersion, PurchasedOption, ShouldCheckLicense, StorageName) inherit it and resolve
 * against it. When the storage row's effect animation completes, control passes to
 * root.StorageSelectTapGestureRecognizer_Tapped.
 */
using MobileInventory.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory
{
    public partial class AppShell : Shell
    {
        private sealed partial class FlyoutHeaderLoader
        {
            /// <summary>
            /// Each call builds a fresh view tree with its own view model, so two headers built
            /// this way share no binding state; the declared return type is object but the value is
            /// always the root Grid.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Row 0 is fixed at 125 units for the icon, while rows 1 to 4 size to their
                // content; the resource lookup must yield a Color or the cast fails.
                var gridRoot = new Grid
                {
                    Padding = new Thickness(0),
                    BackgroundColor = (Color)App.Current.Resources["PrimaryColor"],
                    RowSpacing = 0,
                    BindingContext = new ViewModels.FlyoutHeaderViewModel(),
                    RowDefinitions =
                            {
                                new RowDefinition{ Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("125") },
                                new RowDefinition{ Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") },
                                new RowDefinition{ Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") },
                                new RowDefinition{ Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") },
                                new RowDefinition{ Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") },
                            }
                };

                // The glyph is drawn with the font named by the FontAwesomeLight resource at size
                // 75, centred inside the 125-unit row.
                var image = new Image
                {
                    Source = new FontImageSource { Glyph = "\uF464", FontFamily = (string)(App.Current.Resources["FontAwesomeLight"]), Color = Color.White, Size = (double)new FontSizeConverter().ConvertFromInvariantString("75") },
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                Grid.SetRow(image, 0);

                gridRoot.Children.Add(image);

                // The title text is fetched once through ProvideValue and assigned as a plain
                // string, not bound, so it keeps the value resolved at build time.
                var label = new Label
                {
                    Text = (string)new Services.TranslateExtension { Text = "MobileInventory" }.ProvideValue(null),
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("22"),
                    TextColor = Color.White,
                    Margin = new Thickness(14, 0, 0, 0)
                };
                Grid.SetRow(label, 1);

                gridRoot.Children.Add(label);

                var labelVersion = new Label
                {
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("14"),
                    TextColor = Color.WhiteSmoke,
                    Margin = new Thickness(14, 0, 0, 0)
                };
                Grid.SetRow(labelVersion, 2);
                // No Source is given, so the path is looked up on the inherited
                // FlyoutHeaderViewModel.
                labelVersion.SetBinding(Label.TextProperty, new Binding { Path = "AppVersion" });
                gridRoot.Children.Add(labelVersion);

                var labelLicenseActiveFor = new Label
                {
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("14"),
                    TextColor = Color.WhiteSmoke,
                    Margin = new Thickness(14, 0, 0, 0),
                };
                Grid.SetRow(labelLicenseActiveFor, 3);
                // Text and visibility come from separate properties, so the line can be hidden
                // through ShouldCheckLicense regardless of its PurchasedOption text.
                labelLicenseActiveFor.SetBinding(Label.TextProperty, new Binding { Path = "PurchasedOption" });
                labelLicenseActiveFor.SetBinding(Label.IsVisibleProperty, new Binding { Path = "ShouldCheckLicense" });
                gridRoot.Children.Add(labelLicenseActiveFor);
                // The effects view fills row 4 with a 6-unit gap above it and a white background
                // behind the storage row.
                var effectView = new Syncfusion.XForms.EffectsView.SfEffectsView
                {
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White,
                    CornerRadius = new Thickness(0),
                    Margin = new Thickness(0, 6, 0, 0),
                };
                Grid.SetRow(effectView, 4);
                // The handler is attached to AnimationCompleted rather than to a tap event, so it
                // runs only after the effect animation finishes.
                effectView.AnimationCompleted += root.StorageSelectTapGestureRecognizer_Tapped;

                // Column 0 is star-sized and takes the width left over for the storage name, while
                // column 1 fits labelArrow; the grid has no right padding because labelArrow
                // supplies 16 units itself.
                var effectViewGrid = new Grid
                {
                    Padding = new Thickness(16, 16, 0, 16),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                        new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto") },
                    }
                };

                var labelStorageIdHint = new Label
                {
                    TextColor = Color.Black,
                };
                Grid.SetColumn(labelStorageIdHint, 0);
                labelStorageIdHint.SetBinding(Label.TextProperty, new Binding { Path = "StorageName" });
                effectViewGrid.Children.Add(labelStorageIdHint);

                // The text is a font glyph, so it renders only with the font family named by the
                // FontAwesomeRegular resource.
                var labelArrow = new Label
                {
                    Text = "\uF054",
                    FontFamily = (string)(App.Current.Resources["FontAwesomeRegular"]),
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0, 0, 16, 0)
                };
                Grid.SetColumn(labelArrow, 1);
                effectViewGrid.Children.Add(labelArrow);

                effectView.Content = effectViewGrid;

                // The storage row joins the root grid only after its content is attached, as the
                // last of five children.
                gridRoot.Children.Add(effectView);

                return gridRoot;
            }
        }
    }
}

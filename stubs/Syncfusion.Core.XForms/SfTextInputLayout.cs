// Stand-in for Syncfusion.XForms.TextInputLayout.SfTextInputLayout: a layout that shows its input view with a hint,
// helper text and an optional trailing view.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ViewPosition
    {
        Inside,
        Outside
    }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout));
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false);

        private View inputView;
        private View trailingView;

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public string HelperText { get; set; }
        public bool ShowHelperText { get; set; }
        public string ErrorText { get; set; }
        public bool EnablePasswordVisibilityToggle { get; set; }
        public ViewPosition TrailingViewPosition { get; set; }

        public View InputView
        {
            get => inputView;
            set { inputView = value; Arrange(); }
        }

        public View TrailingView
        {
            get => trailingView;
            set { trailingView = value; Arrange(); }
        }

        /// <summary>
        /// Only the input and trailing views are laid out here; the hint, helper and error texts
        /// and the password toggle are held but never displayed, unlike SfTextInputLayout.
        /// </summary>
        private void Arrange()
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            if (inputView != null)
                row.Children.Add(inputView);
            if (trailingView != null)
                row.Children.Add(trailingView);
            Content = row;
        }
    }
}

/*
 * Decides on each focus whether to show or hide the software keyboard, based on
 * ShowVirtualKeyboardOnFocus. That property defaults to true, so the entry behaves like a plain
 * entry unless the property is turned off.
 */
using Xamarin.Forms;

namespace MobileInventory.Services
{
    /// <summary>
    /// Entry for scanners: while ShowVirtualKeyboardOnFocus is false, focusing it keeps the
    /// software keyboard hidden; ShowKeyboard and HideKeyboard ask the platform for it.
    /// </summary>
    public class CustomKeyboardlessEntry : Entry
    {
        public static readonly BindableProperty ShowVirtualKeyboardOnFocusProperty = BindableProperty.Create(nameof(ShowVirtualKeyboardOnFocus), typeof(bool), typeof(CustomKeyboardlessEntry), true);

        public CustomKeyboardlessEntry()
        {
            Focused += (sender, e) =>
            {
                if (ShowVirtualKeyboardOnFocus)
                    ShowKeyboard();
                else
                    HideKeyboard();
            };
        }

        public bool ShowVirtualKeyboardOnFocus
        {
            get => (bool)GetValue(ShowVirtualKeyboardOnFocusProperty);
            set => SetValue(ShowVirtualKeyboardOnFocusProperty, value);
        }

        /// <summary>
        /// Reflects only the last ShowKeyboard or HideKeyboard call made on this entry. A keyboard
        /// opened or closed any other way is not tracked.
        /// </summary>
        public bool IsKeyboardVisible { get; private set; }

        public void ShowKeyboard()
        {
            IsKeyboardVisible = true;
            // With no IVirtualKeyboard registered, the platform call is skipped, but
            // IsKeyboardVisible has already changed.
            DependencyService.Get<IVirtualKeyboard>()?.ShowKeyboard();
        }

        public void HideKeyboard()
        {
            IsKeyboardVisible = false;
            DependencyService.Get<IVirtualKeyboard>()?.HideKeyboard();
        }
    }
}

using System;

namespace MobileInventory.Services
{
    /// <summary>
    /// Raised when the software keyboard is shown, hidden or resized.
    /// </summary>
    public class SoftwareKeyboardEventArgs : EventArgs
    {
        public SoftwareKeyboardEventArgs(bool isVisible, double height)
        {
            IsVisible = isVisible;
            Height = height;
        }

        public bool IsVisible { get; }
        public double Height { get; }
    }
}

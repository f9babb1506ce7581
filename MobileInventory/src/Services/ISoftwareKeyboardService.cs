/*
 * Exposes a keyboard visibility flag and a height-change event.
 */
using System;

namespace MobileInventory.Services
{
    public interface ISoftwareKeyboardService
    {
        event EventHandler<SoftwareKeyboardEventArgs> KeyboardHeightChanged;

        bool IsKeyboardVisible { get; }
    }
}

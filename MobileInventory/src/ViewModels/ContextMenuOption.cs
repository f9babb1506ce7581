/*
 * Holds one context-menu entry as a name, an icon glyph string and a text colour, and raises
 * PropertyChanged for a property only when its setter receives a different value, naming that
 * property through CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable option of a context menu: its name, its icon glyph and the colour it is shown in.
    /// </summary>
    public class ContextMenuOption : INotifyPropertyChanged
    {
        private string name;
        private string icon;
        private Color textColor;

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Icon
        {
            get => icon;
            set
            {
                if (icon != value)
                {
                    icon = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color TextColor
        {
            get => textColor;
            set
            {
                // ContextMenuPopupPageViewModel sets black here unless an option passes its own
                // colour, such as red for deletions.
                if (textColor != value)
                {
                    textColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

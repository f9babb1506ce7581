/*
 * Holds the display state of one filter chip (its name, whether it is selected and its colours)
 * and reports changes to bindings. Each setter stores and notifies only when the value differs,
 * and nothing ties the colours to IsSelected, so the code that toggles a chip has to set them as
 * well.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable filter chip: a name that is selected or not, with its colours.
    /// </summary>
    public class ChipItem : INotifyPropertyChanged
    {
        private string name;
        private bool isSelected;
        private Color backgroundColor;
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

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // An unchanged selection raises nothing, so re-selecting a chip that is already
                // chosen gives bindings no event.
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (backgroundColor != value)
                {
                    backgroundColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color TextColor
        {
            get => textColor;
            set
            {
                if (textColor != value)
                {
                    textColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// [CallerMemberName] supplies the property name, so each setter calls this without
        /// arguments.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

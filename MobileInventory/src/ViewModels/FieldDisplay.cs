/*
 * Holds one bindable row of the focused-field settings list. It has six values, each kept in a
 * private field. Each setter raises PropertyChanged only when the new value differs from the
 * stored one. A bound view therefore redraws just the row whose value really changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable row for the focused-field settings list; FieldName is the ListItemAddViewModel property the row stands for.
    /// </summary>
    public class FieldDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// Every field below is written only through its property setter, so a change is always
        /// reported to bindings.
        /// </summary>
        private string fieldName;
        private string name;
        private string iconText;
        private bool isSelected;
        private Color iconBackgroundColor;
        private Color textColor;

        public string FieldName
        {
            get => fieldName;
            set
            {
                // Assigning the value the row already holds raises nothing, so pushing the same
                // selection state to every row costs no redraw for rows that stay the same.
                if (fieldName != value)
                {
                    fieldName = value;
                    OnPropertyChanged();
                }
            }
        }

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

        public string IconText
        {
            get => iconText;
            set
            {
                if (iconText != value)
                {
                    iconText = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Carries selection as plain state; the setter does not recolour the row, so whoever
        /// toggles it also sets IconBackgroundColor and TextColor.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color IconBackgroundColor
        {
            get => iconBackgroundColor;
            set
            {
                if (iconBackgroundColor != value)
                {
                    iconBackgroundColor = value;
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
        /// CallerMemberName fills in the calling property's name, so each setter above calls this
        /// with no argument and the event names exactly that property.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

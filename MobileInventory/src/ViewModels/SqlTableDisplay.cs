/*
 * Holds one table row for a selectable list: its name, a badge text, two selection flags and two
 * colors. Each setter raises PropertyChanged only when the value actually differs. Assigning an
 * equal value therefore refreshes no binding. IsSelected and NotSelected are stored independently,
 * so whoever sets one must set the other to keep them opposite. SqlTableSelectViewModel does this
 * when it builds its rows.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable row for one table of an SQL database.
    /// </summary>
    public class SqlTableDisplay : INotifyPropertyChanged
    {
        private string name;
        private string badgeText;
        private bool isSelected;
        /// <summary>
        /// Not computed from isSelected; it changes only when it is assigned itself.
        /// </summary>
        private bool notSelected;
        private Color iconBackgroundColor;
        private Color textColor;

        public string Name
        {
            get => name;
            set
            {
                // The string comparison is by value, so assigning an equal name raises nothing.
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public string BadgeText
        {
            get => badgeText;
            set
            {
                if (badgeText != value)
                {
                    badgeText = value;
                    OnPropertyChanged();
                }
            }
        }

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

        public bool NotSelected
        {
            get => notSelected;
            set
            {
                if (notSelected != value)
                {
                    notSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color IconBackgroundColor
        {
            get => iconBackgroundColor;
            set
            {
                // Color equality compares the color components, so the same color assigned again
                // raises nothing.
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
        /// CallerMemberName supplies the calling property's name, so each setter raises its own
        /// change.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Bindable row model for one tab choice, holding its key, label, icon letter, colors and selection
 * flag, and raising PropertyChanged whenever a setter receives a different value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    public class TabDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// Key compared against the stored preference, kept separate from the displayed Name.
        /// </summary>
        private string tabName;
        public string TabName
        {
            get
            {
                return tabName;
            }
            set
            {
                // Each setter skips equal values, so assigning the same value again raises no
                // notification; string != compares by value, not by reference.
                if (tabName !=value)
                {
                    tabName = value;
                    OnPropertyChanged(nameof(TabName));
                }
            }
        }
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        private Color iconBackgroundColor;
        public Color IconBackgroundColor
        {
            get
            {
                return iconBackgroundColor;
            }
            set
            {
                if (iconBackgroundColor != value)
                {
                    iconBackgroundColor = value;
                    OnPropertyChanged(nameof(IconBackgroundColor));
                }
            }
        }
        /// <summary>
        /// Set by the settings view model to mark the stored choice; a change raises an IsSelected
        /// notification for any bound view.
        /// </summary>
        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
        private string iconText;
        public string IconText
        {
            get
            {
                return iconText;
            }
            set
            {
                if (iconText != value)
                {
                    iconText = value;
                    OnPropertyChanged(nameof(IconText));
                }
            }
        }
        /// <summary>
        /// Nullable, so a row can leave its text color unset; null and any set color compare as
        /// different, so switching between them notifies.
        /// </summary>
        private Color? textColor;
        public Color? TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                if (textColor != value)
                {
                    textColor = value;
                    OnPropertyChanged(nameof(TextColor));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters pass the name explicitly; when called with no argument, CallerMemberName
        /// supplies the calling member's name. With no subscribers, the null-conditional invoke
        /// does nothing.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

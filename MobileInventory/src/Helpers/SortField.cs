/*
 * Holds one sort option as four properties whose setters store the value and raise PropertyChanged
 * only on a real change, so bindings refresh just when something differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MobileInventory.Helpers
{
    /// <summary>
    /// A field lists or items can be sorted by, or a sort order. Name is the property sorted by; IsActive marks the chosen one and IsDefault the one chosen at first.
    /// </summary>
    public class SortField : INotifyPropertyChanged
    {
        private string name;
        private string displayName;
        private bool isActive;
        private bool isDefault;

        public string Name
        {
            get => name;
            set
            {
                // String comparison is by value, so assigning the same text again, such as "Date"
                // twice, raises PropertyChanged only the first time.
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public string DisplayName
        {
            get => displayName;
            set
            {
                if (displayName != value)
                {
                    displayName = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsDefault
        {
            get => isDefault;
            set
            {
                if (isDefault != value)
                {
                    isDefault = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, so the bare
        /// OnPropertyChanged() in IsActive reports "IsActive".
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Holds one field of an item that the keyboard search can match against, with its display name and
 * whether it is chosen, and raises PropertyChanged for each property so a bound view updates. Each
 * setter stores the value and notifies only when it differs from the old one, so assigning the
 * same value raises no event.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable row for one item field the keyboard search looks in.
    /// </summary>
    public class KeyboardSearchByFieldDisplay : INotifyPropertyChanged
    {
        private string fieldName;
        private string name;
        private bool isSelected;

        public string FieldName
        {
            get => fieldName;
            set
            {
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

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, so setters pass
        /// nothing; with no subscribers the null-conditional call does nothing.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Binds one list-card field: FieldName is the key that gets saved, IsShown is its visibility and
 * Name is the text shown to the user. Each setter stores the value and raises PropertyChanged only
 * when the value differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MobileInventory.ViewModels
{
    public class ListsCardFieldDisplay : INotifyPropertyChanged
    {
        private string fieldName;
        public string FieldName
        {
            get { return fieldName; }
            set
            {
                if (fieldName != value)
                {
                    fieldName = value;
                    OnPropertyChanged(nameof(FieldName));
                }
            }
        }

        private bool isShown;
        public bool IsShown
        {
            get { return isShown; }
            set
            {
                // Setting IsShown to its current value raises nothing.
                if (isShown != value)
                {
                    isShown = value;
                    OnPropertyChanged(nameof(IsShown));
                }
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * A bindable row with three strings, FieldName, Name and FieldValue, each raising PropertyChanged
 * under its own name only when it changes. Nothing in the class links the three values; whoever
 * builds the row fills them in.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// One field of the item on the check screen: its name and the item's value for it.
    /// </summary>
    public class ExamineItemFieldDisplay : INotifyPropertyChanged
    {
        private string fieldName;
        private string name;
        private string fieldValue;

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

        /// <summary>
        /// Held as text whatever kind of field it belongs to, so numbers or dates have to be
        /// formatted to strings before assignment.
        /// </summary>
        public string FieldValue
        {
            get => fieldValue;
            set
            {
                if (fieldValue != value)
                {
                    fieldValue = value;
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

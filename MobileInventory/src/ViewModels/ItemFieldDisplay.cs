using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// One row of the item fields editor: FieldName is the stored key, such as "Price" or "Custom_7", Name the label shown and IsUsed whether the item form has the field.
    /// </summary>
    public class ItemFieldDisplay : INotifyPropertyChanged
    {
        private string fieldName;
        private string name;
        private bool isUsed;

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

        public bool IsUsed
        {
            get => isUsed;
            set
            {
                if (isUsed != value)
                {
                    isUsed = value;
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

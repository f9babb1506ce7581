/*
 * Holds one custom field's display state for data binding: its id, name, current value, keyboard,
 * position, and four flags for which input to show. Each setter compares the new value with the
 * stored one. Only when they differ does it store the value and raise PropertyChanged with that
 * property's name, so a bound view refreshes only on a real change. Nothing in the class ties the
 * flags together, so IsDatePicker, IsEntry, IsNumeric and IsScannable can all be true at once
 * unless the caller sets them consistently.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    public class CustomFieldDisplay : INotifyPropertyChanged
    {
        private int customFieldId;
        public int CustomFieldId
        {
            get => customFieldId;
            set
            {
                if (value != customFieldId)
                {
                    customFieldId = value;
                    OnPropertyChanged(nameof(CustomFieldId));
                }
            }
        }

        private string name;
        public string Name
        {
            get => name;
            set
            {
                // String != compares content, so assigning an equal string from another instance
                // raises no event, while null and an empty string count as different values.
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        private string cfValue;
        public string CFValue
        {
            get => cfValue;
            set
            {
                // Same content comparison as Name: setting the text the field already holds is a
                // no-op.
                if (value != cfValue)
                {
                    cfValue = value;
                    OnPropertyChanged(nameof(CFValue));
                }
            }
        }

        private Keyboard keyboard;
        public Keyboard Keyboard
        {
            get => keyboard;
            set
            {
                // Casting both sides to object makes this a reference comparison, so a different
                // Keyboard instance always counts as a change even if it behaves the same.
                if ((object)value != (object)keyboard)
                {
                    keyboard = value;
                    OnPropertyChanged(nameof(Keyboard));
                }
            }
        }

        private int customFieldIndex;
        public int CustomFieldIndex
        {
            get => customFieldIndex;
            set
            {
                if (value != customFieldIndex)
                {
                    customFieldIndex = value;
                    OnPropertyChanged(nameof(CustomFieldIndex));
                }
            }
        }

        private bool isDatePicker;
        public bool IsDatePicker
        {
            get => isDatePicker;
            set
            {
                if (value != isDatePicker)
                {
                    isDatePicker = value;
                    OnPropertyChanged(nameof(IsDatePicker));
                }
            }
        }

        private bool isEntry;
        public bool IsEntry
        {
            get => isEntry;
            set
            {
                if (value != isEntry)
                {
                    isEntry = value;
                    OnPropertyChanged(nameof(IsEntry));
                }
            }
        }

        private bool isNumeric;
        public bool IsNumeric
        {
            get => isNumeric;
            set
            {
                if (value != isNumeric)
                {
                    isNumeric = value;
                    OnPropertyChanged(nameof(IsNumeric));
                }
            }
        }

        private bool isScannable;
        public bool IsScannable
        {
            get => isScannable;
            set
            {
                if (value != isScannable)
                {
                    isScannable = value;
                    OnPropertyChanged(nameof(IsScannable));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName only fills the name when no argument is given; every setter here passes
        /// nameof explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * A bindable radio row for a custom-field type that holds an Id and a display Name; each setter
 * raises PropertyChanged only on an actual change. Turning IsSelected on publishes
 * "CloseCustomFieldTypeSelectPopup" with the Name, not the Id. MessagingCenter keys subscriptions
 * by sender type as well as by message text. So this message reaches subscribers of
 * CustomFieldTypeDisplay and not those of CustomFieldForDisplay, even though both classes use the
 * same text.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable radio row of the custom-field type popup; checking it tells the popup which type was chosen.
    /// </summary>
    public class CustomFieldTypeDisplay : INotifyPropertyChanged
    {
        private int id;
        private string name;
        private SfRadioGroupKey groupKey;
        private bool isSelected;

        public int Id
        {
            get => id;
            set
            {
                if (id != value)
                {
                    id = value;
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

        public SfRadioGroupKey GroupKey
        {
            get => groupKey;
            set
            {
                if (groupKey != value)
                {
                    groupKey = value;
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
                    // Only the false-to-true change sends the message, and it sends once per
                    // change, since an equal value returns before this point.
                    if (isSelected)
                        MessagingCenter.Send(this, "CloseCustomFieldTypeSelectPopup", Name);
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

/*
 * Holds one choosable input method for a radio list: its label, the radio group it joins and
 * whether it is checked. Each setter raises PropertyChanged only on a real change. Checking a row
 * also broadcasts its Name over MessagingCenter.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable radio row of the input-method popup; checking it tells the popup which method was chosen.
    /// </summary>
    public class InputMethodDisplay : INotifyPropertyChanged
    {
        private string name;
        /// <summary>
        /// The group key the bound radio button joins; rows given the same key belong to one group.
        /// </summary>
        private SfRadioGroupKey groupKey;
        private bool isSelected;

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
                    // Only a change to true sends the message, so unchecking a row or setting true
                    // again sends nothing; the payload is Name as it is at that moment.
                    if (isSelected)
                        MessagingCenter.Send(this, "CloseInputMethodSelectPopup", Name);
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

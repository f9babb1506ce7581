/*
 * Gives view models two bool flags that raise PropertyChanged only when the assigned value differs
 * from the stored one, so assigning the same value twice raises no second notice.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace MobileInventory.ViewModels.BaseViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool isBusy;
        private bool isViewLocked;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if(isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsViewLocked
        {
            get => isViewLocked;
            set
            {
                if (isViewLocked != value)
                {
                    isViewLocked = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument;
        /// the null-conditional call does nothing when no handler is attached.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Holds the display state of one item row of a list as bindable properties, each raising
 * PropertyChanged only when its value actually changes. The row keeps two identifiers, Id and
 * ListItemId, next to the name, quantity, image and field text it shows. Selection flags, colours
 * and the tap effect are plain values that no setter derives from another, so whoever updates the
 * row sets each one itself.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable row for one item of a list; ItemFields is the text of the fields the card shows.
    /// </summary>
    public class ListItemDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// Id and ListItemId are set independently; neither setter touches the other.
        /// </summary>
        private int id;
        private int listItemId;
        private string name;
        /// <summary>
        /// decimal keeps fractional quantities exact, for example 0.1 + 0.2 equals 0.3, so the
        /// inequality test does not fire on rounding noise.
        /// </summary>
        private decimal quantity;
        /// <summary>
        /// ImageSource is a reference type, so the setter compares references: assigning a new
        /// source object for the same image still raises the event.
        /// </summary>
        private ImageSource image;
        private string itemFields;
        /// <summary>
        /// As on the list card, IsSelected and NotSelected are independent fields, and keeping them
        /// opposite is up to the caller.
        /// </summary>
        private bool isSelected;
        private bool notSelected;
        private Color backgroundColor;
        private Color iconBackgroundColor;
        private SfEffects touchDownEffect;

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

        public int ListItemId
        {
            get => listItemId;
            set
            {
                if (listItemId != value)
                {
                    listItemId = value;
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

        public decimal Quantity
        {
            get => quantity;
            set
            {
                if (quantity != value)
                {
                    quantity = value;
                    OnPropertyChanged();
                }
            }
        }

        public ImageSource Image
        {
            get => image;
            set
            {
                if (image != value)
                {
                    image = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ItemFields
        {
            get => itemFields;
            set
            {
                if (itemFields != value)
                {
                    itemFields = value;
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

        public bool NotSelected
        {
            get => notSelected;
            set
            {
                if (notSelected != value)
                {
                    notSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (backgroundColor != value)
                {
                    backgroundColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color IconBackgroundColor
        {
            get => iconBackgroundColor;
            set
            {
                if (iconBackgroundColor != value)
                {
                    iconBackgroundColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public SfEffects TouchDownEffect
        {
            get => touchDownEffect;
            set
            {
                if (touchDownEffect != value)
                {
                    touchDownEffect = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, and the null-conditional invoke
        /// skips the event when no binding has subscribed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

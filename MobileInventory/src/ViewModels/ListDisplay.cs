/*
 * Holds the display state of one inventory list card as bindable properties, each backed by a
 * private field. Every setter compares the new value with the stored one and raises
 * PropertyChanged only on a real change, so bindings refresh without redundant events. The
 * property name comes from CallerMemberName, so each setter passes no argument and the event
 * carries that property's own name. No setter updates any other property, so selection state,
 * colours and the touch effect are each set on their own by whoever builds or updates the card.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable card for one inventory list; Date is the list's date as text and ListFields the text of the fields the card shows.
    /// </summary>
    public class ListDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// Identifies the list the card stands for; it stays zero until a value is assigned.
        /// </summary>
        private int listId;
        private string title;
        private string date;
        /// <summary>
        /// Unlike the document row, the stock change is kept here as ready-made text rather than as
        /// an enum value.
        /// </summary>
        private string stockChange;
        private string listIcon;
        private string user;
        private string type;
        private int itemCount;
        private string listFields;
        private bool isDeleted;
        private bool isExported;
        /// <summary>
        /// IsSelected and NotSelected are stored separately and neither setter updates the other,
        /// so code that toggles selection must set both to keep them opposite, as the measurement
        /// unit screen's ToggleSelection does for its rows.
        /// </summary>
        private bool isSelected;
        private bool notSelected;
        /// <summary>
        /// Color is a value type, so the setter's inequality test compares colour components, and
        /// assigning an equal colour raises no event.
        /// </summary>
        private Color backgroundColor;
        private Color iconBackgroundColor;
        /// <summary>
        /// Bound per card, so each card can carry its own tap effect; the measurement unit screen,
        /// for example, gives its rows the ripple effect.
        /// </summary>
        private SfEffects touchDownEffect;

        public int ListId
        {
            get => listId;
            set
            {
                // Skipping equal values means re-assigning the same id triggers no binding
                // refresh.
                if (listId != value)
                {
                    listId = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Date
        {
            get => date;
            set
            {
                if (date != value)
                {
                    date = value;
                    OnPropertyChanged();
                }
            }
        }

        public string StockChange
        {
            get => stockChange;
            set
            {
                if (stockChange != value)
                {
                    stockChange = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ListIcon
        {
            get => listIcon;
            set
            {
                if (listIcon != value)
                {
                    listIcon = value;
                    OnPropertyChanged();
                }
            }
        }

        public string User
        {
            get => user;
            set
            {
                if (user != value)
                {
                    user = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Type
        {
            get => type;
            set
            {
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The count starts at zero, and nothing in this class keeps it in step with the items of
        /// the list.
        /// </summary>
        public int ItemCount
        {
            get => itemCount;
            set
            {
                if (itemCount != value)
                {
                    itemCount = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ListFields
        {
            get => listFields;
            set
            {
                if (listFields != value)
                {
                    listFields = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsDeleted
        {
            get => isDeleted;
            set
            {
                if (isDeleted != value)
                {
                    isDeleted = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsExported
        {
            get => isExported;
            set
            {
                if (isExported != value)
                {
                    isExported = value;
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

        /// <summary>
        /// Raised once per changed property, with the card itself as sender.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so outside code can also raise a change for a given name; with no argument,
        /// CallerMemberName fills in the calling member's name, and with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

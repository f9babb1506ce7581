/*
 * Holds one item's data and display state for a bound list row. Each setter stores its value and
 * raises PropertyChanged with the property's name only when the new value differs from the stored
 * one, so reassigning the same value causes no redraw. The class computes nothing itself: the
 * field text, colours and selection flags are all set from outside.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable row for one catalogue item: the fields of ItemFull plus its selection state. Image is the photo's path.
    /// </summary>
    public class ItemDisplay : INotifyPropertyChanged
    {
        private int itemId;
        private string name;
        private string barcode;
        private string code;
        /// <summary>
        /// Stock, Price and PredefinedQuantity are decimals compared by value, so 1.0 and 1.00
        /// count as equal and setting one after the other raises no event although their text
        /// differs.
        /// </summary>
        private decimal stock;
        private decimal price;
        private string measurementUnit;
        private string note;
        /// <summary>
        /// Null means no category; a change between null and an id raises the event like any other
        /// change.
        /// </summary>
        private int? categoryId;
        /// <summary>
        /// One string as given; the class does not split or check it.
        /// </summary>
        private string tags;
        /// <summary>
        /// Path of the photo, stored as given, including null or empty.
        /// </summary>
        private string image;
        private decimal predefinedQuantity;
        private string itemFields;
        private bool isSelected;
        private bool notSelected;
        private Color backgroundColor;
        private Color iconBackgroundColor;

        public int ItemId
        {
            get => itemId;
            set
            {
                if (itemId != value)
                {
                    itemId = value;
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

        public string Barcode
        {
            get => barcode;
            set
            {
                if (barcode != value)
                {
                    barcode = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Code
        {
            get => code;
            set
            {
                if (code != value)
                {
                    code = value;
                    OnPropertyChanged();
                }
            }
        }

        public decimal Stock
        {
            get => stock;
            set
            {
                if (stock != value)
                {
                    stock = value;
                    OnPropertyChanged();
                }
            }
        }

        public decimal Price
        {
            get => price;
            set
            {
                if (price != value)
                {
                    price = value;
                    OnPropertyChanged();
                }
            }
        }

        public string MeasurementUnit
        {
            get => measurementUnit;
            set
            {
                if (measurementUnit != value)
                {
                    measurementUnit = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Note
        {
            get => note;
            set
            {
                if (note != value)
                {
                    note = value;
                    OnPropertyChanged();
                }
            }
        }

        public int? CategoryId
        {
            get => categoryId;
            set
            {
                if (categoryId != value)
                {
                    categoryId = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Tags
        {
            get => tags;
            set
            {
                if (tags != value)
                {
                    tags = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Image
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

        /// <summary>
        /// The text of the fields the items card layout shows.
        /// </summary>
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

        public decimal PredefinedQuantity
        {
            get => predefinedQuantity;
            set
            {
                if (predefinedQuantity != value)
                {
                    predefinedQuantity = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// IsSelected and NotSelected are separate fields that both start false; nothing here keeps
        /// one the opposite of the other, so callers set both.
        /// </summary>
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

        /// <summary>
        /// Set from outside, for example to reflect the selection; only a different colour raises
        /// the event.
        /// </summary>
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

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so a caller can raise the event for any name it passes; passing null explicitly
        /// is the usual way to tell bindings that every property changed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * A bindable menu row whose setters raise PropertyChanged only when the value changes.
 * DataSetsViewModel creates one row per data set in a fixed list. Its SelectedFlyoutItemCommand
 * sends the row's DataSet with "GoToSelected". Its CheckIfInExpand resets every row's
 * BackgroundColor to transparent, then gives the row of the page being shown a highlight colour.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Bindable row of the flyout's data sets menu: the data set it opens, its icon glyph and name, highlighted while that data set is shown.
    /// </summary>
    public class DataSetDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// The DataSets value also names the page that CheckIfInExpand matches: its name plus
        /// "Page", except Documents, which maps to ListTypesPage.
        /// </summary>
        private DataSets dataSet;
        private string icon;
        private string name;
        private Color backgroundColor;

        public DataSets DataSet
        {
            get => dataSet;
            set
            {
                if (dataSet != value)
                {
                    dataSet = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Icon
        {
            get => icon;
            set
            {
                if (icon != value)
                {
                    icon = value;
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
        /// Color is compared by value here, so assigning the same colour again raises nothing.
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

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

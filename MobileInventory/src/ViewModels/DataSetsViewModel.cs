using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MobileInventory.Resources;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Backs the flyout's "Data sets" expander: the data sets it lists, whether it is open, and
    /// which data set is being shown. Choosing one sends "GoToSelected" for the shell to open it.
    /// </summary>
    public class DataSetsViewModel : INotifyPropertyChanged
    {
        private bool isExpanded;

        public ObservableCollection<DataSetDisplay> FlyoutItems { get; } = new ObservableCollection<DataSetDisplay>
        {
            new DataSetDisplay { DataSet = DataSets.CustomFields, Icon = "\uF0CA", Name = AppResources.CustomFields },
            new DataSetDisplay { DataSet = DataSets.Categories, Icon = "\uF5FD", Name = AppResources.Categories },
            new DataSetDisplay { DataSet = DataSets.Tags, Icon = "\uF02C", Name = AppResources.Tags },
            new DataSetDisplay { DataSet = DataSets.Documents, Icon = "\uF15C", Name = AppResources.Documents },
            new DataSetDisplay { DataSet = DataSets.MeasurementUnits, Icon = "\uF545", Name = AppResources.MeasurementUnits },
            new DataSetDisplay { DataSet = DataSets.Storages, Icon = "\uF494", Name = AppResources.Storages },
            new DataSetDisplay { DataSet = DataSets.Users, Icon = "\uF007", Name = AppResources.Users }
        };

        public Command SelectedFlyoutItemCommand { get; }

        public DataSetsViewModel()
        {
            SelectedFlyoutItemCommand = new Command<DataSetDisplay>(item =>
            {
                Shell.Current.FlyoutIsPresented = false;
                MessagingCenter.Send(this, "GoToSelected", item.DataSet);
            });
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(ExpandIcon));
                }
            }
        }

        /// <summary>
        /// Chevron up while open, down while closed.
        /// </summary>
        public string ExpandIcon => IsExpanded ? "\uF077" : "\uF078";

        /// <summary>
        /// Highlights the data set whose page the shell now shows (its location ends with the
        /// page's route) and keeps the menu open while one is shown.
        /// </summary>
        public void CheckIfInExpand(string location)
        {
            foreach (var item in FlyoutItems)
                item.BackgroundColor = Color.Transparent;
            var shown = FlyoutItems.FirstOrDefault(item => location != null && location.Contains(PageName(item.DataSet)));
            if (shown != null)
            {
                shown.BackgroundColor = Color.FromHex("#EEEEEE");
                IsExpanded = true;
            }
        }

        private static string PageName(DataSets dataSet) => dataSet == DataSets.Documents ? "ListTypesPage" : dataSet + "Page";

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

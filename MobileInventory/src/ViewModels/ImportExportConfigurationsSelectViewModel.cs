/*
 * Lets the user pick one configuration, optionally only import ones or only export and update
 * ones, and marks the current choice. The constructor loads the configurations from the service
 * into ConfigurationsList. Show then copies the rows whose name matches SearchText into a new
 * Configurations collection. Each change of SearchText runs Show again. Tapping, long-pressing or
 * tapping the badge of a row all send the same pair of messages, CleanUpOnExit first and then
 * ConfigurationSelected with the row.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Picks the configuration of an import (isImportSelect true), of an export or update (false),
    /// or any (null). The current one is marked.
    /// </summary>
    public class ImportExportConfigurationsSelectViewModel : INotifyPropertyChanged
    {
        private readonly ConfigurationDisplay _currentSelection;
        /// <summary>
        /// Null lists every configuration; true keeps only Import; false keeps Export and Update.
        /// </summary>
        private readonly bool? _isImportSelect;
        private bool isSearch, isCollectionEmpty;
        private string searchText;

        /// <summary>
        /// Plain field with no change event; it stops a second tap on add from sending the
        /// navigation message again, and nothing here resets it.
        /// </summary>
        public bool IsBusy;
        /// <summary>
        /// The full filtered list; Configurations is the part of it that matches the search and is
        /// what the view shows.
        /// </summary>
        public List<ConfigurationDisplay> ConfigurationsList { get; set; } = new List<ConfigurationDisplay>();
        public ObservableCollection<ConfigurationDisplay> Configurations { get; set; } = new ObservableCollection<ConfigurationDisplay>();
        public Command AddImportExportConfigurationCommand { get; }
        public Command CollectionViewTapCommand { get; }
        public Command CollectionViewLongPressCommand { get; }
        public Command BadgeTapCommand { get; }

        public bool IsVisibleClearSearch => !string.IsNullOrEmpty(SearchText);
        public bool IsSearch { get => isSearch; set { isSearch = value; OnPropertyChanged(); } }
        public bool IsCollectionEmpty { get => isCollectionEmpty; set { isCollectionEmpty = value; OnPropertyChanged(); } }

        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsVisibleClearSearch));
                // Filtering runs on every change of the text, so the list narrows as the user
                // types.
                Show();
            }
        }

        public ImportExportConfigurationsSelectViewModel(ConfigurationDisplay currentSelection, bool? isImportSelect)
        {
            _currentSelection = currentSelection;
            _isImportSelect = isImportSelect;
            AddImportExportConfigurationCommand = new Command(() =>
            {
                if (IsBusy)
                    return;
                IsBusy = true;
                // Sends the same add-page message as the configurations list page does.
                MessagingCenter.Send(this, "GoToImportExportConfigurationAddPage");
            });
            CollectionViewTapCommand = new Command<ConfigurationDisplay>(Select);
            CollectionViewLongPressCommand = new Command<ConfigurationDisplay>(Select);
            BadgeTapCommand = new Command<ConfigurationDisplay>(Select);
            LoadImportExportConfigurations();
        }

        /// <summary>
        /// The three row gestures share this method, so on this page a long press selects exactly
        /// like a tap.
        /// </summary>
        private void Select(ConfigurationDisplay configuration)
        {
            // CleanUpOnExit goes out before the selection, so listeners can finish their cleanup
            // before they act on the choice.
            MessagingCenter.Send(this, "CleanUpOnExit");
            MessagingCenter.Send(this, "ConfigurationSelected", configuration);
        }

        public async void LoadImportExportConfigurations()
        {
            var response = await DependencyService.Get<IConfigurationsService>().GetConfigurations();
            // On a failed response the lists keep their current contents, which start out empty.
            if (response.ResponseType != ResponseType.Success)
                return;
            ConfigurationsList = ((List<Configuration>)response.ResponseObject)
                .Where(c => _isImportSelect == null || (_isImportSelect.Value ? c.Type == ImportExportConfigurationType.Import : c.Type != ImportExportConfigurationType.Import))
                .Select(ImportExportConfigurationsViewModel.Display).ToList();
            // The current choice is found by ConfigurationId, not by reference, because the rows
            // are new objects built from the service's data.
            foreach (var configuration in ConfigurationsList.Where(c => c.ConfigurationId == _currentSelection?.ConfigurationId))
            {
                configuration.IsSelected = true;
                configuration.NotSelected = false;
            }
            Show();
        }

        private void Show()
        {
            // Matching is case-insensitive and by substring. For example, "csv" matches "My CSV
            // export". A row with no name is treated as empty, so it shows only when the search is
            // empty.
            var shown = string.IsNullOrEmpty(SearchText) ? ConfigurationsList : ConfigurationsList.Where(c => (c.Name ?? "").ToLower().Contains(SearchText.ToLower()));
            // A new collection is assigned instead of changing the old one, so the extra change
            // event below is what makes the view rebind.
            Configurations = new ObservableCollection<ConfigurationDisplay>(shown);
            OnPropertyChanged(nameof(Configurations));
            IsCollectionEmpty = Configurations.Count == 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

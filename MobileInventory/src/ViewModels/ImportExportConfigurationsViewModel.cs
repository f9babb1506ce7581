/*
 * Backs the page that lists all import/export configurations. LoadImportExportConfigurations
 * fetches them, turns each into a ConfigurationDisplay row and clears any selection. Show then
 * fills the visible collection from the rows that match the search. A tap opens the edit page,
 * unless selection mode is on. In selection mode, a tap, long press or badge tap toggles the row.
 * The count of selected rows decides between IsSelection and NotSelection. Delete, copy, set
 * default and JSON import all finish by calling the load again, which rebuilds every row. JSON
 * export writes a file to app data and hands it to the share sheet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// The import/export configurations: search, selection, copy, delete, default of each type,
    /// and a configuration shared to or taken from a JSON file.
    /// </summary>
    public class ImportExportConfigurationsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// notSelection starts true because nothing is selected when the page opens.
        /// </summary>
        private bool isSelection, notSelection = true, isSearch, isCollectionEmpty;
        private int selectedCount;
        private string searchText;
        /// <summary>
        /// Set by a long press so the next tap is swallowed once, and a long press does not also
        /// toggle or open the row.
        /// </summary>
        private bool _isLongPress;

        /// <summary>
        /// Guards the add and edit gestures against a second navigation; this class clears it only
        /// when fetching a row for editing fails.
        /// </summary>
        public bool IsNavigating;
        public bool IsBusy;
        public bool IsToastShowing;
        public List<ConfigurationDisplay> ConfigurationsList { get; set; } = new List<ConfigurationDisplay>();
        public ObservableCollection<ConfigurationDisplay> Configurations { get; set; } = new ObservableCollection<ConfigurationDisplay>();

        public Command AddImportExportConfigurationCommand { get; }
        public Command ImportConfigurationCommand { get; }
        public Command EndSelectionCommand { get; }
        public Command CollectionViewTapCommand { get; }
        public Command CollectionViewLongPressCommand { get; }
        public Command BadgeTapCommand { get; }

        public bool IsContextMenuButtonVisible => true;
        public bool IsVisibleClearSearch => !string.IsNullOrEmpty(SearchText);
        public bool IsSelection { get => isSelection; set { isSelection = value; OnPropertyChanged(); } }
        public bool NotSelection { get => notSelection; set { notSelection = value; OnPropertyChanged(); } }
        public bool IsSearch { get => isSearch; set { isSearch = value; OnPropertyChanged(); } }
        public bool IsCollectionEmpty { get => isCollectionEmpty; set { isCollectionEmpty = value; OnPropertyChanged(); } }
        public int SelectedCount { get => selectedCount; set { selectedCount = value; OnPropertyChanged(); } }

        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsVisibleClearSearch));
                Show();
            }
        }

        public ImportExportConfigurationsViewModel()
        {
            AddImportExportConfigurationCommand = new Command(() =>
            {
                if (IsNavigating)
                    return;
                IsNavigating = true;
                MessagingCenter.Send(this, "GoToImportExportConfigurationAddPage");
            });
            // Errors during import are caught inside ImportConfiguration, so this command shows
            // them through a message rather than throwing.
            ImportConfigurationCommand = new Command(async () => await ImportConfiguration());
            EndSelectionCommand = new Command(() => ExecuteEndSelectionCommand());
            CollectionViewTapCommand = new Command<ConfigurationDisplay>(async item =>
            {
                if (_isLongPress)
                    _isLongPress = false;
                else if (IsSelection)
                    ToggleSelection(item);
                else if (!IsNavigating)
                {
                    IsNavigating = true;
                    // The row only carries summary fields, so the full configuration is fetched by
                    // id before the edit page gets it.
                    var configuration = await GetConfigurationById(item.ConfigurationId.Value);
                    if (configuration != null)
                        MessagingCenter.Send(this, "GoToImportExportConfigurationEdit", configuration);
                    else
                        IsNavigating = false;
                }
            });
            CollectionViewLongPressCommand = new Command<ConfigurationDisplay>(item =>
            {
                _isLongPress = true;
                ToggleSelection(item);
            });
            BadgeTapCommand = new Command<ConfigurationDisplay>(ToggleSelection);
            LoadImportExportConfigurations();
        }

        /// <summary>
        /// The row of a configuration: its provider's logo, and its kind and default marks.
        /// </summary>
        public static ConfigurationDisplay Display(Configuration configuration)
        {
            return new ConfigurationDisplay
            {
                ConfigurationId = configuration.ConfigurationId,
                Name = configuration.Name,
                Note = configuration.Note,
                Type = configuration.Type,
                Provider = configuration.Provider,
                IsDefault = configuration.IsDefault,
                BadgeIcon = ImageSource.FromFile(configuration.Provider.ToString().ToLower() + ".png"),
                TypeIcon = configuration.Type == ImportExportConfigurationType.Import ? "\uF56F" : configuration.Type == ImportExportConfigurationType.Export ? "\uF56E" : "\uF2F1",
                NotSelected = true,
                BackgroundColor = Color.White,
                IconBackgroundColor = Color.WhiteSmoke,
                TextColor = Color.Black
            };
        }

        public async void LoadImportExportConfigurations()
        {
            var response = await DependencyService.Get<IConfigurationsService>().GetConfigurations();
            if (response.ResponseType != ResponseType.Success)
                return;
            // All rows are rebuilt unselected, which is why the selection count and flags below
            // are reset to match.
            ConfigurationsList = ((List<Configuration>)response.ResponseObject).Select(Display).ToList();
            SelectedCount = 0;
            IsSelection = false;
            NotSelection = true;
            Show();
        }

        private void Show()
        {
            // Same filter as the picker page: a case-insensitive substring match on the name, with
            // nameless rows hidden while searching.
            var shown = string.IsNullOrEmpty(SearchText) ? ConfigurationsList : ConfigurationsList.Where(c => (c.Name ?? "").ToLower().Contains(SearchText.ToLower()));
            Configurations = new ObservableCollection<ConfigurationDisplay>(shown);
            OnPropertyChanged(nameof(Configurations));
            IsCollectionEmpty = Configurations.Count == 0;
        }

        public async Task<Configuration> GetConfigurationById(int configurationId)
        {
            var response = await DependencyService.Get<IConfigurationsService>().GetConfiguration(configurationId);
            return response.ResponseObject as Configuration;
        }

        public void ToggleSelection(ConfigurationDisplay item)
        {
            // Flips one row and keeps NotSelected its opposite. The row's colours follow the new
            // state.
            item.IsSelected = !item.IsSelected;
            item.NotSelected = !item.IsSelected;
            item.BackgroundColor = item.IsSelected ? Color.Transparent : Color.White;
            item.IconBackgroundColor = item.IsSelected ? Color.FromHex("#E1F5FE") : Color.WhiteSmoke;
            // The count moves by one per toggle. For example, with two rows selected, deselecting
            // one leaves 1 and IsSelection stays true; deselecting the last gives 0 and ends
            // selection mode.
            SelectedCount += item.IsSelected ? 1 : -1;
            IsSelection = SelectedCount > 0;
            NotSelection = !IsSelection;
            // Listeners get the row with a select or deselect message, so they can follow the
            // count themselves.
            MessagingCenter.Send(this, item.IsSelected ? "ImportExportConfigurationsSelectItem" : "ImportExportConfigurationsDeselectItem", item);
        }

        public void ExecuteEndSelectionCommand()
        {
            // Works on the selected rows of the shown collection, copied with ToList first. It
            // then sets the count to zero and sends one deselect-all message.
            foreach (var item in Configurations.Where(c => c.IsSelected).ToList())
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
            }
            SelectedCount = 0;
            IsSelection = false;
            NotSelection = true;
            MessagingCenter.Send(this, "ImportExportConfigurationsDeselectAllItems");
        }

        public async void DeleteImportExportConfiguration(int configurationId)
        {
            await DependencyService.Get<IConfigurationsService>().DeleteConfiguration(configurationId);
            // Reloads after the delete, whatever the service returned, so the list and selection
            // match the stored data again.
            LoadImportExportConfigurations();
        }

        public async void DeleteSelectedImportExportConfigurations()
        {
            // Deletes the selected rows one at a time, each awaited before the next. The list is
            // reloaded only after the last one.
            foreach (var item in Configurations.Where(c => c.IsSelected).ToList())
                await DependencyService.Get<IConfigurationsService>().DeleteConfiguration(item.ConfigurationId.Value);
            LoadImportExportConfigurations();
        }

        /// <summary>
        /// A copy under the same name, which is not the default.
        /// </summary>
        public async void CopyImportExportConfiguration(int configurationId)
        {
            var configuration = await GetConfigurationById(configurationId);
            if (configuration == null)
                return;
            // The fetched object is inserted again with id 0 and with its default flag cleared.
            // The copy never takes the default away from the original.
            configuration.ConfigurationId = 0;
            configuration.IsDefault = false;
            await DependencyService.Get<IConfigurationsService>().InsertConfiguration(configuration);
            LoadImportExportConfigurations();
        }

        /// <summary>
        /// Makes the configuration the default of its type; the previous default stops being it.
        /// </summary>
        public async void SetDefault(int configurationId, ImportExportConfigurationType type)
        {
            var service = DependencyService.Get<IConfigurationsService>();
            // Only configurations of the given type are read, so defaults of other types stay as
            // they are.
            var response = await service.GetConfigurations(type);
            // If the response holds no list, the loop runs over an empty list: nothing is saved,
            // but the page still reloads.
            foreach (var configuration in response.ResponseObject as List<Configuration> ?? new List<Configuration>())
            {
                // Only rows whose flag is wrong are written. For example, if A is the default and
                // B is chosen, A is saved as false and B as true, and the rest are not touched.
                if (configuration.IsDefault != (configuration.ConfigurationId == configurationId))
                {
                    configuration.IsDefault = configuration.ConfigurationId == configurationId;
                    await service.UpdateConfiguration(configuration);
                }
            }
            LoadImportExportConfigurations();
        }

        /// <summary>
        /// Writes the configuration to a JSON file and hands it to the share sheet.
        /// </summary>
        public async void ExportConfiguration(int configurationId)
        {
            var configuration = await GetConfigurationById(configurationId);
            if (configuration == null)
                return;
            // The file is named after the configuration, or after the word for a configuration
            // when it has no name. File.WriteAllText replaces an earlier file of that name.
            var path = Path.Combine(FileSystem.AppDataDirectory, (configuration.Name ?? AppResources.Configuration) + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(configuration));
            await Share.RequestAsync(new ShareFileRequest { Title = configuration.Name, File = new ShareFile(path) });
        }

        /// <summary>
        /// Adds a configuration from a JSON file that ExportConfiguration wrote.
        /// </summary>
        private async Task ImportConfiguration()
        {
            try
            {
                var file = await FilePicker.PickAsync();
                // A cancelled picker returns null, and the method ends with nothing added.
                if (file == null)
                    return;
                using (var reader = new StreamReader(await file.OpenReadAsync()))
                {
                    var configuration = JsonConvert.DeserializeObject<Configuration>(await reader.ReadToEndAsync());
                    // Like a copy, an imported configuration goes in with id 0 and not as a
                    // default, whatever the file says.
                    configuration.ConfigurationId = 0;
                    configuration.IsDefault = false;
                    await DependencyService.Get<IConfigurationsService>().InsertConfiguration(configuration);
                }
                LoadImportExportConfigurations();
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(this, "DisplayError", ex.Message);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Drives the first page of adding or editing an import/export configuration. It holds the chosen
 * type, provider and note. The constructor fills these from the configuration passed in, or uses
 * defaults when that is null. Next checks that a provider is shown and locks the view. It then
 * builds the configuration to pass on, either reusing the given object or making a new one. Last,
 * it sends a MessagingCenter message naming the provider's details page, with that configuration
 * as argument.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MobileInventory.Models;
using MobileInventory.Resources;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// First step of adding or editing an import/export configuration: its type (import, export or
    /// update), its provider and a note. Next goes on to the provider's own details page.
    /// </summary>
    public class ImportExportConfigurationAddViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null when adding; otherwise the configuration being edited, which Next reuses only while
        /// its provider and type stay the same.
        /// </summary>
        private readonly Configuration _configuration;
        private bool isImportChecked;
        private bool isExportChecked;
        private bool isUpdateChecked;
        private bool isViewLocked;
        private bool isVisibleProviderLabel;
        private bool isProviderRequiredVisible;
        private string note;
        private ImportExportConfigurationProviderDisplay selectedProvider;

        public Command NextCommand { get; }
        public string ViewTitle { get; }

        public bool IsImportChecked { get => isImportChecked; set { isImportChecked = value; OnPropertyChanged(); } }
        public bool IsExportChecked { get => isExportChecked; set { isExportChecked = value; OnPropertyChanged(); } }
        public bool IsUpdateChecked { get => isUpdateChecked; set { isUpdateChecked = value; OnPropertyChanged(); } }
        /// <summary>
        /// Set by Next before it sends its navigation message, so later taps do nothing; this class
        /// never clears it.
        /// </summary>
        public bool IsViewLocked { get => isViewLocked; set { isViewLocked = value; OnPropertyChanged(); } }
        /// <summary>
        /// Next treats this flag as proof that a provider has been chosen; the constructor sets it
        /// only in the edit path.
        /// </summary>
        public bool IsVisibleProviderLabel { get => isVisibleProviderLabel; set { isVisibleProviderLabel = value; OnPropertyChanged(); } }
        public bool IsProviderRequiredVisible { get => isProviderRequiredVisible; set { isProviderRequiredVisible = value; OnPropertyChanged(); } }
        public string Note { get => note; set { note = value; OnPropertyChanged(); } }

        public ImportExportConfigurationProviderDisplay SelectedProvider
        {
            get => selectedProvider;
            set
            {
                selectedProvider = value;
                // Choosing any provider hides the required-provider warning that Next may have
                // shown.
                IsProviderRequiredVisible = false;
                OnPropertyChanged();
            }
        }

        public ImportExportConfigurationAddViewModel(bool isAddExport, Configuration configuration)
        {
            _configuration = configuration;
            // Picks the "add" or "edit" title format by whether a configuration came in, and fills
            // its parameter with the word for a configuration.
            ViewTitle = string.Format(configuration == null ? AppResources.AddWithParameter : AppResources.EditWithParameter, AppResources.Configuration);
            NextCommand = new Command(() => ExecuteNextCommand());
            if (configuration == null)
            {
                // A new configuration starts as export or import according to the caller's flag;
                // update is never preselected here.
                IsExportChecked = isAddExport;
                IsImportChecked = !isAddExport;
                // Placeholder row that shows the word "Provider" in grey; its Provider keeps the
                // enum's default value until the user picks one.
                selectedProvider = new ImportExportConfigurationProviderDisplay { Name = AppResources.Provider, TextColor = Color.FromHex("9E9E9E") };
            }
            else
            {
                IsImportChecked = configuration.Type == ImportExportConfigurationType.Import;
                IsExportChecked = configuration.Type == ImportExportConfigurationType.Export;
                IsUpdateChecked = configuration.Type == ImportExportConfigurationType.Update;
                // Passing true asks the provider picker's Display for the row of the saved
                // provider, so the edit page opens with it shown.
                selectedProvider = ConfigurationProviderSelectViewModel.Display(configuration.Provider, true);
                IsVisibleProviderLabel = true;
                Note = configuration.Note;
            }
        }

        public void ExecuteNextCommand()
        {
            if (IsViewLocked)
                return;
            // With no provider shown, Next only reveals the warning and returns, leaving the view
            // unlocked so the user can pick one and retry.
            if (!IsVisibleProviderLabel)
            {
                IsProviderRequiredVisible = true;
                return;
            }
            IsViewLocked = true;
            // Export wins over update, and import is the fallback. For example, with both export
            // and update checked the type is Export, and with none checked it is Import.
            var type = IsExportChecked ? ImportExportConfigurationType.Export : IsUpdateChecked ? ImportExportConfigurationType.Update : ImportExportConfigurationType.Import;
            // Changing provider or type gives a fresh Configuration that keeps only the id, name
            // and default flag, so details of the old provider are not carried over. Editing an
            // Excel export into a CSV export, for instance, yields a new object with the same
            // ConfigurationId.
            var configuration = _configuration != null && _configuration.Provider == SelectedProvider.Provider && _configuration.Type == type
                ? _configuration
                : new Configuration { ConfigurationId = _configuration?.ConfigurationId ?? 0, Name = _configuration?.Name, IsDefault = _configuration?.IsDefault ?? false };
            configuration.Type = type;
            configuration.Provider = SelectedProvider.Provider;
            configuration.Note = Note;
            switch (SelectedProvider.Provider)
            {
                case ImportExportConfigurationProvider.Excel:
                    MessagingCenter.Send(this, type == ImportExportConfigurationType.Export ? "GoToExcelExportConfigurationDetails" : "GoToExcelImportConfigurationDetails", configuration);
                    break;
                case ImportExportConfigurationProvider.Csv:
                    MessagingCenter.Send(this, type == ImportExportConfigurationType.Export ? "GoToCsvExportConfigurationDetails" : "GoToExcelImportConfigurationDetails", configuration);
                    break;
                case ImportExportConfigurationProvider.Json:
                    MessagingCenter.Send(this, "GoToJsonExportConfigurationDetails", configuration);
                    break;
                default:
                    // Any other provider keeps existing SQL details, or gets an empty
                    // ConfigurationSQL when the specific part is missing or of another kind.
                    configuration.ConfigurationSpecific = configuration.ConfigurationSpecific as ConfigurationSQL ?? new ConfigurationSQL();
                    // Only this branch has an update page: export, update and import each get
                    // their own SQL message name.
                    MessagingCenter.Send(this, type == ImportExportConfigurationType.Export ? "GoToSQLExportConfigurationDetails" : type == ImportExportConfigurationType.Update ? "GoToSQLUpdateConfigurationDetails" : "GoToSQLImportConfigurationDetails", configuration);
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

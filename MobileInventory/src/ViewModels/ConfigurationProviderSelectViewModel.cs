/*
 * Lists the providers a configuration type may use as selectable rows and reports the user's pick
 * through MessagingCenter as ProviderSelected. The constructor filters the provider list, builds
 * each row with Display and marks one as selected by comparing with the row passed in. The tap,
 * long-press and badge commands all send the picked row; a shared flag keeps a long press from
 * also being reported as a tap.
 */
using System.Collections.ObjectModel;
using System.Linq;
using MobileInventory.Models;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Picks the provider of an import/export configuration among those its type can use: files
    /// (Excel, CSV, JSON for export) and SQL servers; an update goes to an SQL server only.
    /// </summary>
    public class ConfigurationProviderSelectViewModel
    {
        private bool _isLongPress;

        public ObservableCollection<ImportExportConfigurationProviderDisplay> Providers { get; }
        public ImportExportConfigurationProviderDisplay SelectedProvider { get; set; }
        public Command CollectionViewTapCommand { get; }
        public Command CollectionViewLongPressCommand { get; }
        public Command BadgeTapCommand { get; }

        public ConfigurationProviderSelectViewModel(ImportExportConfigurationProviderDisplay selectedProvider, ImportExportConfigurationType configurationType)
        {
            // Update offers the three SQL servers only; Import gets Excel, CSV and the SQL
            // servers; Export gets JSON as well.
            var providers = configurationType == ImportExportConfigurationType.Update
                ? new[] { ImportExportConfigurationProvider.MSSQL, ImportExportConfigurationProvider.MySQL, ImportExportConfigurationProvider.PostgreSQL }
                : new[] { ImportExportConfigurationProvider.Excel, ImportExportConfigurationProvider.Csv, ImportExportConfigurationProvider.Json, ImportExportConfigurationProvider.MSSQL, ImportExportConfigurationProvider.MySQL, ImportExportConfigurationProvider.PostgreSQL }
                    .Where(p => p != ImportExportConfigurationProvider.Json || configurationType == ImportExportConfigurationType.Export).ToArray();
            // A row is marked only when both its provider and its localized name match the row
            // passed in; a null row marks nothing.
            Providers = new ObservableCollection<ImportExportConfigurationProviderDisplay>(providers.Select(provider => Display(provider, selectedProvider?.Provider == provider && selectedProvider.Name == provider.GetLocalizedEnum())));
            // The first marked row, or null when none is marked.
            SelectedProvider = Providers.FirstOrDefault(p => p.IsSelected);
            CollectionViewTapCommand = new Command<ImportExportConfigurationProviderDisplay>(provider =>
            {
                // After a long press the next tap only clears the flag: the long press sends once,
                // the tap that follows it sends nothing, and a later tap sends again.
                if (_isLongPress)
                    _isLongPress = false;
                else
                    MessagingCenter.Send(this, "ProviderSelected", provider);
            });
            CollectionViewLongPressCommand = new Command<ImportExportConfigurationProviderDisplay>(provider =>
            {
                _isLongPress = true;
                MessagingCenter.Send(this, "ProviderSelected", provider);
            });
            BadgeTapCommand = new Command<ImportExportConfigurationProviderDisplay>(provider => MessagingCenter.Send(this, "ProviderSelected", provider));
        }

        /// <summary>
        /// The row of a provider, with its logo.
        /// </summary>
        public static ImportExportConfigurationProviderDisplay Display(ImportExportConfigurationProvider provider, bool isSelected = false)
        {
            // The logo file is the enum name in lower case plus .png, e.g. MySQL gives mysql.png.
            // NotSelected is set as the opposite of isSelected here; BackgroundColor is left at
            // its default.
            return new ImportExportConfigurationProviderDisplay
            {
                Provider = provider,
                Name = provider.GetLocalizedEnum(),
                BadgeIcon = ImageSource.FromFile(provider.ToString().ToLower() + ".png"),
                IsSelected = isSelected,
                NotSelected = !isSelected,
                IconBackgroundColor = Color.WhiteSmoke,
                TextColor = Color.Black
            };
        }
    }
}

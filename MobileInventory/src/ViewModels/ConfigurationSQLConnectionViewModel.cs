/*
 * Backs a screen for entering a SQL database connection, either as separate server, database,
 * username and password fields or as one custom connection string, and checks it by opening a real
 * connection. The constructor loads saved values from the configuration's SQL-specific part and
 * picks the mode. Each text property clears IsCorrectDataEntered when edited, so an earlier
 * successful test stops counting. Both commands share a view lock and busy flag and run
 * ValidateInputs, then TestConnection. TestConnection writes the entered values into the
 * ConfigurationSQL object and opens a connection with the client matching the configured provider.
 * Results reach the user as a toast or a "DisplayError" message, and NextCommand sends
 * "GotoSqlQuery" only after a successful test.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using MobileInventory.Helpers;
using MobileInventory.Models;
using MobileInventory.Resources;
using MobileInventory.Services;
using MobileInventory.ViewModels.BaseViewModels;
using Npgsql;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    public class ConfigurationSQLConnectionViewModel : BaseViewModel
    {
        #region Fields

        private string server;
        private bool isServerEntryEmpty;
        private string database;
        private bool isDatabaseEntryEmpty;
        private string username;
        private bool isUsernameEntryEmpty;
        private string password;
        private bool isPasswordEntryEmpty;
        /// <summary>
        /// True only after TestConnection has opened a connection with the current inputs; any text
        /// setter resets it to false.
        /// </summary>
        private bool isCorrectDataEntered;
        /// <summary>
        /// TestConnection and ValidateInputs check predefined mode before custom mode, so
        /// predefined wins if both flags are true.
        /// </summary>
        private bool isPredefinedSelected;
        private bool isCustomSelected;
        private string customConnectionString;
        private bool isCustomConnectionStringEntryEmpty;
        /// <summary>
        /// The configuration being edited; TestConnection writes the entered values into its
        /// ConfigurationSpecific object.
        /// </summary>
        private Configuration _configuration;
        /// <summary>
        /// True when the configuration already has a nonzero ConfigurationId.
        /// </summary>
        public bool IsEdit;

        #endregion

        #region Properties

        public string Server
        {
            set
            {
                if (server != value)
                {
                    server = value;
                    OnPropertyChanged(nameof(Server));
                    // Editing invalidates a previous successful test, so NextCommand will test
                    // again instead of moving on with untested values.
                    IsCorrectDataEntered = false;
                    // Keeps the empty flag in step while typing: clearing "srv" to "" sets
                    // IsServerEntryEmpty to true, and null counts as empty too.
                    IsServerEntryEmpty = string.IsNullOrEmpty(server) ? true : false;
                }
            }
            get
            {
                return server;
            }
        }

        /// <summary>
        /// The empty flags raise a change notification only when their value actually changes.
        /// </summary>
        public bool IsServerEntryEmpty
        {
            set
            {
                if (this.isServerEntryEmpty != value)
                {
                    this.isServerEntryEmpty = value;
                    OnPropertyChanged(nameof(IsServerEntryEmpty));
                }
            }
            get
            {
                return this.isServerEntryEmpty;
            }
        }

        public string Database
        {
            set
            {
                if (database != value)
                {
                    database = value;
                    OnPropertyChanged(nameof(Database));
                    IsCorrectDataEntered = false;
                    IsDatabaseEntryEmpty = string.IsNullOrEmpty(database) ? true : false;
                }
            }
            get
            {
                return database;
            }
        }

        public bool IsDatabaseEntryEmpty
        {
            set
            {
                if (this.isDatabaseEntryEmpty != value)
                {
                    this.isDatabaseEntryEmpty = value;
                    OnPropertyChanged(nameof(IsDatabaseEntryEmpty));
                }
            }
            get
            {
                return this.isDatabaseEntryEmpty;
            }
        }

        public string Username
        {
            set
            {
                if (username != value)
                {
                    username = value;
                    OnPropertyChanged(nameof(Username));
                    IsCorrectDataEntered = false;
                    IsUsernameEntryEmpty = string.IsNullOrEmpty(username) ? true : false;
                }
            }
            get
            {
                return username;
            }
        }

        public bool IsUsernameEntryEmpty
        {
            set
            {
                if (this.isUsernameEntryEmpty != value)
                {
                    this.isUsernameEntryEmpty = value;
                    OnPropertyChanged(nameof(IsUsernameEntryEmpty));
                }
            }
            get
            {
                return this.isUsernameEntryEmpty;
            }
        }

        public string Password
        {
            set
            {
                if (password != value)
                {
                    password = value;
                    OnPropertyChanged(nameof(Password));
                    IsCorrectDataEntered = false;
                    IsPasswordEntryEmpty = string.IsNullOrEmpty(password) ? true : false;
                }
            }
            get
            {
                return password;
            }
        }

        public bool IsPasswordEntryEmpty
        {
            set
            {
                if (this.isPasswordEntryEmpty != value)
                {
                    this.isPasswordEntryEmpty = value;
                    OnPropertyChanged(nameof(IsPasswordEntryEmpty));
                }
            }
            get
            {
                return this.isPasswordEntryEmpty;
            }
        }

        /// <summary>
        /// Set by TestConnection on success and cleared by the text setters; NextCommand reads it
        /// to decide whether to navigate.
        /// </summary>
        public bool IsCorrectDataEntered
        {
            set
            {
                if (this.isCorrectDataEntered != value)
                {
                    this.isCorrectDataEntered = value;
                    OnPropertyChanged(nameof(IsCorrectDataEntered));
                }
            }
            get
            {
                return this.isCorrectDataEntered;
            }
        }

        public bool IsPredefinedSelected
        {
            set
            {
                if (this.isPredefinedSelected != value)
                {
                    this.isPredefinedSelected = value;
                    OnPropertyChanged(nameof(IsPredefinedSelected));
                }
            }
            get
            {
                return this.isPredefinedSelected;
            }
        }

        public bool IsCustomSelected
        {
            set
            {
                if (this.isCustomSelected != value)
                {
                    this.isCustomSelected = value;
                    OnPropertyChanged(nameof(IsCustomSelected));
                }
            }
            get
            {
                return this.isCustomSelected;
            }
        }

        public string CustomConnectionString
        {
            set
            {
                if (customConnectionString != value)
                {
                    customConnectionString = value;
                    OnPropertyChanged(nameof(CustomConnectionString));
                    IsCorrectDataEntered = false;
                    // Same rule as the field setters: an edited custom string must be tested
                    // again.
                    IsCustomConnectionStringEntryEmpty = string.IsNullOrEmpty(customConnectionString) ? true : false;
                }
            }
            get
            {
                return customConnectionString;
            }
        }

        public bool IsCustomConnectionStringEntryEmpty
        {
            set
            {
                if (this.isCustomConnectionStringEntryEmpty != value)
                {
                    this.isCustomConnectionStringEntryEmpty = value;
                    OnPropertyChanged(nameof(IsCustomConnectionStringEntryEmpty));
                }
            }
            get
            {
                return this.isCustomConnectionStringEntryEmpty;
            }
        }

        public Command TestConnectionCommand { get; set; }
        public Command NextCommand { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Writes backing fields directly, so no change notifications fire and IsCorrectDataEntered
        /// starts false even for a saved configuration.
        /// </summary>
        public ConfigurationSQLConnectionViewModel(Configuration configuration)
        {
            _configuration = configuration;
            isPredefinedSelected = true;

            if (_configuration != null)
            {
                // The cast throws InvalidCastException unless ConfigurationSpecific holds a
                // ConfigurationSQL.
                ConfigurationSQL c = (ConfigurationSQL)_configuration.ConfigurationSpecific;
                server = c.Server;
                database = c.Database;
                username = c.Username;
                password = c.Password;
                customConnectionString = c.CustomConnectionString;
                // Custom mode is chosen whenever a non-empty custom string was saved, and
                // predefined mode is then cleared so the custom string is used.
                isCustomSelected = !string.IsNullOrEmpty(customConnectionString);
                isPredefinedSelected = !isCustomSelected;
            }

            IsEdit = _configuration.ConfigurationId != 0;

            // Both commands call async void methods, so the command returns before the connection
            // test finishes.
            TestConnectionCommand = new Command(() => ExecuteTestConnectionCommand());
            NextCommand = new Command(() => ExecuteNextCommand());
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Tests the current inputs without navigating; the result is only reported.
        /// </summary>
        private async void ExecuteTestConnectionCommand()
        {
            // While one test is awaiting, another tap returns here instead of starting a second
            // test.
            if (IsViewLocked)
                return;

            IsViewLocked = true;
            IsBusy = true;

            if (ValidateInputs())
            {
                string connectionResult = await TestConnection();

                // Success is detected by comparing the returned text with
                // AppResources.ConnectionSuccess, so TestConnection's messages also serve as its
                // status.
                if (connectionResult == AppResources.ConnectionSuccess)
                    DependencyService.Get<IToastService>().ShowToast(connectionResult);
                else
                    MessagingCenter.Send(this, "DisplayError", connectionResult);
            }
            else
                DependencyService.Get<IToastService>().ShowToast(AppResources.FillRequiredFields);

            IsBusy = false;
            IsViewLocked = false;
        }

        /// <summary>
        /// Tests the connection if needed, then asks the view to go on to the query step.
        /// </summary>
        private async void ExecuteNextCommand()
        {
            if (IsViewLocked)
                return;

            IsViewLocked = true;
            IsBusy = true;

            // The keyboard is hidden before any toast or dialog can appear.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            // A test that already succeeded, with no edit since, is not repeated.
            if (!isCorrectDataEntered)
            {
                if (ValidateInputs())
                {
                    string connectionResult = await TestConnection();

                    if (connectionResult == AppResources.ConnectionSuccess)
                        DependencyService.Get<IToastService>().ShowToast(connectionResult);
                    else
                        MessagingCenter.Send(this, "DisplayError", connectionResult);
                }
                else
                    DependencyService.Get<IToastService>().ShowToast(AppResources.FillRequiredFields);
            }

            // Read again after the test, because TestConnection may have just set it to true.
            if (isCorrectDataEntered)
                MessagingCenter.Send(this, "GotoSqlQuery");

            IsBusy = false;
            IsViewLocked = false;
        }

        /// <summary>
        /// Builds the connection string for the selected mode, stores the inputs on the
        /// configuration, and tries to open a connection with the provider's client.
        /// </summary>
        private async Task<string> TestConnection()
        {
            ConfigurationSQL c = (ConfigurationSQL)_configuration.ConfigurationSpecific;
            // Stays empty when neither mode is selected.
            string connectionString = "";

            // In predefined mode the saved custom string is cleared, so the stored configuration
            // no longer holds a custom string and the constructor would pick predefined mode.
            if (IsPredefinedSelected)
            {
                c.Server = server;
                c.Database = database;
                c.Username = username;
                c.Password = password;
                c.CustomConnectionString = "";

                // The helper receives the whole configuration, which now holds the entered fields.
                connectionString = SqlConnectionHelpers.GetConnectionString(_configuration);
            }
            else if (IsCustomSelected)
            {
                // Only the custom string is stored here; the separate fields in c keep their
                // earlier values.
                c.CustomConnectionString = customConnectionString;
                connectionString = customConnectionString;
            }

            // Test connection
            if (_configuration.Provider == ImportExportConfigurationProvider.MSSQL)
            {
                try
                {
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    {
                        // Open runs on a worker thread so the UI stays responsive; the using block
                        // closes the connection at once, as only reachability is being tested.
                        await Task.Run(() => connection.Open());
                    }

                    // The success flag is set only after Open returned without throwing.
                    IsCorrectDataEntered = true;

                    return AppResources.ConnectionSuccess;
                }
                catch (Exception e)
                {
                    IsBusy = false;
                    // The error text is the resource message, a line break, then the exception
                    // message, as shown by the "DisplayError" handler.
                    return AppResources.ConnectionTestFailes + Environment.NewLine + e.Message;
                }
            }
            else if (_configuration.Provider == ImportExportConfigurationProvider.MySQL)
            {
                try
                {
                    // MySQL connections use the MySqlConnector client with the same open-and-close
                    // test.
                    using (MySqlConnector.MySqlConnection connection = new MySqlConnector.MySqlConnection(connectionString))
                    {
                        await Task.Run(() => connection.Open());
                    }

                    IsCorrectDataEntered = true;

                    return AppResources.ConnectionSuccess;
                }
                catch (Exception e)
                {
                    IsBusy = false;
                    return AppResources.ConnectionTestFailes + Environment.NewLine + e.Message;
                }
            }
            else if (_configuration.Provider == ImportExportConfigurationProvider.PostgreSQL)
            {
                try
                {
                    // PostgreSQL connections use Npgsql with the same open-and-close test.
                    using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
                    {
                        await Task.Run(() => connection.Open());
                    }

                    IsCorrectDataEntered = true;

                    return AppResources.ConnectionSuccess;
                }
                catch (Exception e)
                {
                    IsBusy = false;
                    return AppResources.ConnectionTestFailes + Environment.NewLine + e.Message;
                }
            }

            // Reached when the provider is none of the three above; no connection is tried and
            // IsCorrectDataEntered is left unchanged.
            return AppResources.ProviderRequired;
        }

        /// <summary>
        /// Recomputes the empty flags for every field of the active mode, so the view can mark all
        /// missing fields at once, even ones never edited; returns false when neither mode is
        /// selected.
        /// </summary>
        private bool ValidateInputs()
        {
            if (IsPredefinedSelected)
            {
                IsServerEntryEmpty = string.IsNullOrEmpty(server);
                IsDatabaseEntryEmpty = string.IsNullOrEmpty(database);
                IsUsernameEntryEmpty = string.IsNullOrEmpty(username);
                IsPasswordEntryEmpty = string.IsNullOrEmpty(password);

                // All four fields are required: server "srv" with an empty database returns false.
                if (IsServerEntryEmpty || IsDatabaseEntryEmpty || IsUsernameEntryEmpty || IsPasswordEntryEmpty)
                    return false;
                else
                    return true;
            }
            else if (IsCustomSelected)
            {
                IsCustomConnectionStringEntryEmpty = string.IsNullOrEmpty(customConnectionString);

                if (IsCustomConnectionStringEntryEmpty)
                    return false;
                else
                    return true;
            }

            return false;
        }

        #endregion
    }
}

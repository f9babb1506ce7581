/*
 * Drives the SQL step of an import, export or update configuration, where the user picks one
 * source: a typed query, an existing table, or a new table the app creates. ExecuteNextCommand
 * checks the chosen source and writes the result into the configuration's ConfigurationSQL. The
 * check runs the query, or a one-row probe of the table, or creates the table, and collects column
 * names into Columns. It then sends those names with the "GoToMappings" message; failures go out
 * as "DisplayError" and missing input as a toast. ExecuteCreateTableCommand sets
 * isNewTableCreated, which the NewTableName setter clears and which lets the next step skip
 * creating the table again.
 */
using MobileInventory.Helpers;
using MobileInventory.Resources;
using MobileInventory.Services;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    public class ConfigurationSQLQueryViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds either a real table name in black text or a placeholder named AppResources.Table
        /// in grey; ExecuteNextCommand treats that placeholder name as "no table chosen".
        /// </summary>
        private SqlTableDisplay selectedTable;
        private bool isVisibleTableLabel;
        private string query;
        private bool isQueryEntryEmpty;
        private bool isQuerySelected;
        private bool isTableSelected;
        private bool isVisibleClearQuery;
        private string helperText;
        private bool isNewTableSelected;
        private bool isQueryVisible;
        private bool isTableVisible;
        private bool isNewTableVisible;
        private string subtitleText;
        private string newTableName;
        private bool isTableEntryEmpty;
        /// <summary>
        /// The timeout in seconds for probe queries; the constructor turns a stored 0 into 30, and
        /// ParseQuery applies the same fallback again.
        /// </summary>
        private int commandTimeout;

        /// <summary>
        /// Its ConfigurationSpecific is cast to ConfigurationSQL wherever it is used.
        /// ExecuteNextCommand writes the chosen query, table, fields and timeout straight into that
        /// object.
        /// </summary>
        private Models.Configuration _configuration;
        /// <summary>
        /// Set by the constructor: true when the configuration already has a non-zero
        /// ConfigurationId.
        /// </summary>
        public bool IsEdit = false;

        /// <summary>
        /// Set to true only after ExecuteCreateTableCommand succeeds, and reset by the NewTableName
        /// setter. While it is true, ExecuteNextCommand reuses newTableColumns instead of issuing
        /// CREATE TABLE again.
        /// </summary>
        private bool isNewTableCreated;
        public event PropertyChangedEventHandler PropertyChanged;
        public SqlTableDisplay SelectedTable
        {
            get => selectedTable;
            set
            {
                if(selectedTable != value)
                {
                    selectedTable = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsVisibleTableLabel
        {
            get => isVisibleTableLabel;
            set
            {
                if (isVisibleTableLabel != value)
                {
                    isVisibleTableLabel = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Query
        {
            get => query;
            set
            {
                if(query != value)
                {
                    query = value;
                    OnPropertyChanged();
                    // The clear button and the empty-entry flag both follow the text. For example,
                    // setting Query to "" hides the clear button and sets IsQueryEntryEmpty to
                    // true.
                    IsVisibleClearQuery = !string.IsNullOrEmpty(query);
                    IsQueryEntryEmpty = string.IsNullOrEmpty(query) ? true : false;
                }
            }
        }

        public bool IsQueryEntryEmpty
        {
            get => isQueryEntryEmpty;
            set
            {
                if (isQueryEntryEmpty != value)
                {
                    isQueryEntryEmpty = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsQuerySelected
        {
            get => isQuerySelected;
            set
            {
                if (isQuerySelected != value)
                {
                    isQuerySelected = value;
                    OnPropertyChanged();
                    // The helper text changes only when this mode is switched on; switching it off
                    // leaves the text as it is, and this setter does not clear the other two mode
                    // flags.
                    if (isQuerySelected)
                    {
                        HelperText = AppResources.EnterQueryHelperText;
                    }
                }
            }
        }
        public bool IsTableSelected
        {
            get => isTableSelected;
            set
            {
                if (isTableSelected != value)
                {
                    isTableSelected = value;
                    OnPropertyChanged();
                    if (isTableSelected)
                    {
                        // Needs _configuration, which the constructor sets before any binding can
                        // call this. Any type other than Import, Update included, gets the export
                        // helper text.
                        HelperText = _configuration.Type == Models.ImportExportConfigurationType.Import ? AppResources.SelectSqlTableHelperText : AppResources.SelectSqlTableExportHelperText;
                    }
                }
            }
        }
        public bool IsVisibleClearQuery
        {
            get => isVisibleClearQuery;
            set
            {
                if (isVisibleClearQuery != value)
                {
                    isVisibleClearQuery = value;
                    OnPropertyChanged();
                }
            }
        }
        public string HelperText
        {
            get => helperText;
            set
            {
                if(helperText != value)
                {
                    helperText = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsNewTableSelected
        {
            get => isNewTableSelected;
            set
            {
                if (isNewTableSelected != value)
                {
                    isNewTableSelected = value;
                    OnPropertyChanged();
                    if (isNewTableSelected)
                    {
                        HelperText = AppResources.CreateSqlTableHelperText;
                    }
                }
            }
        }

        public bool IsQueryVisible
        {
            get => isQueryVisible;
            set
            {
                if(isQueryVisible != value)
                {
                    isQueryVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsTableVisible
        {
            get => isTableVisible;
            set
            {
                if (isTableVisible != value)
                {
                    isTableVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsNewTableVisible
        {
            get => isNewTableVisible;
            set
            {
                if (isNewTableVisible != value)
                {
                    isNewTableVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        public string SubtitleText
        {
            get => subtitleText;
            set
            {
                if(subtitleText != value)
                {
                    subtitleText = value;
                    OnPropertyChanged();
                }
            }
        }

        public string NewTableName
        {
            get => newTableName;
            set
            {
                if(newTableName != value)
                {
                    newTableName = value;
                    // A changed name invalidates any earlier creation, so the next step creates a
                    // table under the new name instead of reusing the old one.
                    isNewTableCreated = false;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsTableEntryEmpty
        {
            get => isTableEntryEmpty;
            set
            {
                if(isTableEntryEmpty != value)
                {
                    isTableEntryEmpty = value;
                    OnPropertyChanged();
                }
            }
        }

        public int CommandTimeout
        {
            get => commandTimeout;
            set
            {
                if(commandTimeout != value)
                {
                    commandTimeout = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Replaced with a new list by each ParseQuery call and by the new-table branch of
        /// ExecuteNextCommand. The same list object is then stored in UploadedFields and sent with
        /// "GoToMappings".
        /// </summary>
        public List<string> Columns { get; set; }

        /// <summary>
        /// Filled by GetNewTableColumns during table creation; ExecuteNextCommand reads it back to
        /// list column names once isNewTableCreated is true.
        /// </summary>
        private List<NewTableColumn> newTableColumns { get; set; }

        public Command NextCommand { get; set; }
        public Command ParseQueryCommand { get; set; }

        public Command CreateTableCommand { get; set; }

        /// <summary>
        /// Mode flags and texts are first set by configuration type, then overridden by what is
        /// stored. A stored table selects table mode; otherwise the stored query is restored, in
        /// query mode unless the type defaults to table mode. Backing fields are assigned
        /// directly, so no PropertyChanged is raised and the HelperText side effects of the
        /// setters do not run during construction.
        /// </summary>
        public ConfigurationSQLQueryViewModel(Models.Configuration configuration)
        {
            _configuration = configuration;

            // The default helper text, which stays in place if the type matches none of the three
            // branches below.
            helperText = AppResources.EnterQueryHelperText;
            if (configuration.Type == Models.ImportExportConfigurationType.Import)
            {
                subtitleText = AppResources.SelectInputType;
                helperText = AppResources.EnterQueryHelperText;

                isQuerySelected = true;
                isQueryVisible = true;
                isTableVisible = true;
            }
            else if (configuration.Type == Models.ImportExportConfigurationType.Export)
            {
                subtitleText = AppResources.SelectOutputType;
                helperText = AppResources.SelectSqlTableExportHelperText;

                isTableSelected = true;
                isTableVisible = true;
                isNewTableVisible = true;
            }
            else if(configuration.Type == Models.ImportExportConfigurationType.Update)
            {
                subtitleText = AppResources.EnterUpdateQuery;
                helperText = AppResources.EnterUpdateQueryHelperText;
                isQuerySelected = true;
            }

            if(configuration != null)
            {
                // A direct cast, so a ConfigurationSpecific that is not a ConfigurationSQL throws
                // InvalidCastException here.
                Models.ConfigurationSQL configurationSQL = (Models.ConfigurationSQL)_configuration.ConfigurationSpecific;
                // A stored table name takes priority over a stored query and forces table mode
                // whatever the type chose above.
                if (configurationSQL.Table != null)
                {
                    selectedTable = new SqlTableDisplay
                    {
                        Name = configurationSQL.Table,
                        TextColor = Color.Black
                    };
                    isVisibleTableLabel = true;
                    isTableSelected = true;
                    isQuerySelected = false;
                }
                else
                {
                    query = configurationSQL.Query;
                    selectedTable = new SqlTableDisplay
                    {
                        Name = AppResources.Table,
                        TextColor = Color.FromHex("9E9E9E")
                    };
                    isVisibleTableLabel = false;
                    // The type defaults decide the mode here. Export already set isTableSelected,
                    // so query mode stays off; Import and Update leave it false, so query mode
                    // turns on.
                    isQuerySelected = !isTableSelected;
                }
                commandTimeout = configurationSQL.CommandTimeout;
            }
            // A stored value of 0 becomes 30, while a stored 60 stays 60.
            commandTimeout = commandTimeout != 0 ? commandTimeout : 30;

            IsEdit = configuration.ConfigurationId == 0 ? false : true;

            // The commands are created last, after all state they read is in place.
            NextCommand = new Command(() => ExecuteNextCommand());
            ParseQueryCommand = new Command(() => ExecuteParseQueryCommand());
            CreateTableCommand = new Command(() => ExecuteCreateTableCommand());
        }

        /// <summary>
        /// Runs as async void, so exceptions outside ParseQuery's and CreateTable's own try blocks
        /// are not caught here. The modes are checked in order: query, then existing table, then
        /// new table, and only the first one that is set is handled. Each path that succeeds writes
        /// to configurationSql before sending "GoToMappings".
        /// </summary>
        private async void ExecuteNextCommand()
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            Models.ConfigurationSQL configurationSql = (Models.ConfigurationSQL)_configuration.ConfigurationSpecific;
            if (IsQuerySelected)
            {
                // Recomputed here so that the empty-field state shows even when the Query setter
                // never ran, for example after the constructor assigned the field directly.
                IsQueryEntryEmpty = string.IsNullOrEmpty(query);
                if(!IsQueryEntryEmpty)
                {
                    string responseMessage = await ParseQuery(query);
                    // Success is recognised only by an exact match with the resource string. Any
                    // other text, including an exception message, counts as an error and is shown
                    // through "DisplayError".
                    if(responseMessage == AppResources.QueryParsedSuccessfully)
                    {
                        DependencyService.Get<IToastService>().ShowToast(responseMessage);
                        configurationSql.Query = query;
                        configurationSql.UploadedFields = Columns;
                        // The timeout is saved only in this query branch; the table branches leave
                        // the stored CommandTimeout unchanged.
                        configurationSql.CommandTimeout = commandTimeout;
                        MessagingCenter.Send(this, "GoToMappings", Columns);
                    }
                    else
                    {
                        MessagingCenter.Send(this, "DisplayError", responseMessage);
                    }
                }
                else
                {
                    DependencyService.Get<IToastService>().ShowToast(AppResources.FillRequiredFields);
                }
            }
            else if(IsTableSelected)
            {
                // A name equal to the placeholder text means no table has been picked yet.
                if (!(selectedTable.Name == AppResources.Table))
                {
                    // If Provider is none of the three handled below, tableQuery stays empty. For
                    // Import or Export, ParseQuery then returns ProviderRequired before it would
                    // use the query.
                    string tableQuery = "";
                    if(_configuration.Provider ==  Models.ImportExportConfigurationProvider.MSSQL)
                    {
                        // TOP(1) here and LIMIT 1 below keep the probe to at most one row, since
                        // only the column names of the result are needed.
                        tableQuery = "SELECT TOP(1) * FROM " + selectedTable.Name;
                    }
                    else if(_configuration.Provider == Models.ImportExportConfigurationProvider.MySQL)
                    {
                        tableQuery = "SELECT * FROM " + selectedTable.Name + " LIMIT 1";
                    }
                    else if (_configuration.Provider == Models.ImportExportConfigurationProvider.PostgreSQL)
                    {
                        // The table is qualified with Database. For example, Database "inv" and
                        // table "items" give "SELECT * FROM inv.items LIMIT 1".
                        tableQuery = "SELECT * FROM " + configurationSql.Database + "." + selectedTable.Name +  " LIMIT 1";
                    }

                    string responseMessage = await ParseQuery(tableQuery);
                    if (responseMessage == AppResources.QueryParsedSuccessfully)
                    {
                        DependencyService.Get<IToastService>().ShowToast(responseMessage);
                        // The one-row probe query is stored as the configuration's query,
                        // alongside the table name.
                        configurationSql.Query = tableQuery;
                        configurationSql.Table = selectedTable.Name;
                        configurationSql.UploadedFields = Columns;
                        MessagingCenter.Send(this, "GoToMappings", Columns);
                    }
                    else
                    {
                        MessagingCenter.Send(this, "DisplayError", responseMessage);
                    }
                }
                else
                {
                    DependencyService.Get<IToastService>().ShowToast(AppResources.SelectTable);
                }
            }
            else if(IsNewTableSelected)
            {
                IsTableEntryEmpty = string.IsNullOrEmpty(newTableName);
                if(!IsTableEntryEmpty)
                {
                    // Only a table not yet created by ExecuteCreateTableCommand under the current
                    // name is created here.
                    if (!isNewTableCreated)
                    {
                        // Builds the column list fresh, which fetches custom fields again, and
                        // then runs CREATE TABLE with it.
                        newTableColumns = await GetNewTableColumns();
                        string responseMessage = await CreateTable(newTableName, newTableColumns);
                        if (responseMessage == AppResources.TableCreatedSuccessfully)
                        {
                            configurationSql.Table = newTableName;
                            // The column names come from the column definitions just built, not
                            // from reading the database.
                            Columns = new List<string>();
                            foreach (NewTableColumn column in newTableColumns)
                            {
                                Columns.Add(column.Name);
                            }
                            configurationSql.UploadedFields = Columns;
                            MessagingCenter.Send(this, "GoToMappings", Columns);
                        }
                        else
                        {
                            MessagingCenter.Send(this, "DisplayError", responseMessage);
                        }
                    }
                    else
                    {
                        // The table already exists from an earlier ExecuteCreateTableCommand. This
                        // branch makes no database call and lists the columns kept from that call.
                        configurationSql.Table = newTableName;
                        Columns = new List<string>();
                        foreach (NewTableColumn column in newTableColumns)
                        {
                            Columns.Add(column.Name);
                        }
                        configurationSql.UploadedFields = Columns;
                        MessagingCenter.Send(this, "GoToMappings", Columns);
                    }
                }
                else
                {
                    DependencyService.Get<IToastService>().ShowToast(AppResources.FillRequiredFields);
                }
            }
        }

        /// <summary>
        /// Only checks the query and reports the result; nothing is written to the configuration.
        /// ParseQuery still replaces Columns as it runs.
        /// </summary>
        private async void ExecuteParseQueryCommand()
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            IsQueryEntryEmpty = string.IsNullOrEmpty(query);
            if (!IsQueryEntryEmpty)
            {
                string responseMessage = await ParseQuery(query);
                if (responseMessage == AppResources.QueryParsedSuccessfully)
                {
                    DependencyService.Get<IToastService>().ShowToast(responseMessage);
                }
                else
                {
                    MessagingCenter.Send(this, "DisplayError", responseMessage);
                }
            }
            else
            {
                DependencyService.Get<IToastService>().ShowToast(AppResources.FillRequiredFields);
            }
        }

        /// <summary>
        /// Clears Columns first and fills it as it goes, so a failure partway through leaves only
        /// the names read before the error. For Import and Export the query is really executed
        /// against the database. For Update it is only scanned as text.
        /// </summary>
        private async Task<string> ParseQuery(string query)
        {
            Columns = new List<string>();
            if (_configuration.Type == Models.ImportExportConfigurationType.Import || _configuration.Type == Models.ImportExportConfigurationType.Export)
            {
                // The connection string is built from _configuration, and the provider then
                // decides which client library below opens it.
                string connectionString = SqlConnectionHelpers.GetConnectionString(_configuration);
                if(_configuration.Provider == Models.ImportExportConfigurationProvider.MSSQL)
                {
                    using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                    {
                        try
                        {
                            // Task.Run moves the blocking Open and ExecuteReader off the caller's
                            // thread. The using block disposes the connection after the await
                            // completes or throws.
                            await Task.Run(() =>
                            {
                                connection.Open();
                                using(var command = new System.Data.SqlClient.SqlCommand(query, connection))
                                {
                                    // Reads the property, so a timeout of 0 falls back to 30
                                    // seconds here too.
                                    command.CommandTimeout = CommandTimeout != 0 ? CommandTimeout : 30;
                                    using(var dataReader = command.ExecuteReader())
                                    {
                                        // FieldCount and GetName describe the result's shape, so
                                        // column names are collected without reading any rows.
                                        for(int i = 0; i < dataReader.FieldCount; i++)
                                        {
                                            Columns.Add(dataReader.GetName(i));
                                        }
                                    }
                                }
                            });
                            return AppResources.QueryParsedSuccessfully;
                        }
                        catch (Exception ex)
                        {
                            // The driver's exception message becomes the response, which callers
                            // show through "DisplayError".
                            return ex.Message;
                        }
                    }
                }
                else if(_configuration.Provider == Models.ImportExportConfigurationProvider.MySQL)
                {
                    // Same steps as the SQL Server branch, using the MySqlConnector client.
                    using (var connection = new MySqlConnector.MySqlConnection(connectionString))
                    {
                        try
                        {
                            await Task.Run(() =>
                            {
                                connection.Open();
                                using (var command = new MySqlConnector.MySqlCommand(query, connection))
                                {
                                    command.CommandTimeout = CommandTimeout != 0 ? CommandTimeout : 30;
                                    using (var dataReader = command.ExecuteReader())
                                    {
                                        for (int i = 0; i < dataReader.FieldCount; i++)
                                        {
                                            Columns.Add(dataReader.GetName(i));
                                        }
                                    }
                                }
                            });
                            return AppResources.QueryParsedSuccessfully;
                        }
                        catch (Exception ex)
                        {
                            return ex.Message;
                        }
                    }
                }
                else if(_configuration.Provider == Models.ImportExportConfigurationProvider.PostgreSQL)
                {
                    // Same steps again, using the Npgsql client.
                    using (var connection = new NpgsqlConnection(connectionString))
                    {
                        try
                        {
                            await Task.Run(() =>
                            {
                                connection.Open();
                                using (var command = new Npgsql.NpgsqlCommand(query, connection))
                                {
                                    command.CommandTimeout = CommandTimeout != 0 ? CommandTimeout : 30;
                                    using (var dataReader = command.ExecuteReader())
                                    {
                                        for (int i = 0; i < dataReader.FieldCount; i++)
                                        {
                                            Columns.Add(dataReader.GetName(i));
                                        }
                                    }
                                }
                            });
                            return AppResources.QueryParsedSuccessfully;
                        }
                        catch (Exception ex)
                        {
                            return ex.Message;
                        }
                    }
                }
                else
                {
                    // No database is contacted when the provider is not one of the three.
                    return AppResources.ProviderRequired;
                }
            }
            else if(_configuration.Type == Models.ImportExportConfigurationType.Update)
            {
                // Every token containing '@' counts as a parameter name. For example, "UPDATE t
                // SET qty=@qty WHERE id=@id" gives Columns ["@qty", "@id"]. A character not in the
                // split list, such as ';', stays attached to the token, and a parameter used twice
                // is added twice.
                string[] splittedByChar = query.Split(new char[] { ' ', '\n', '\t', '=', ',', '(', ')', '.' });
                List<string> fields = splittedByChar.Where(x => x.Contains('@')).ToList();
                foreach (string field in fields)
                {
                    Columns.Add(field);
                }
                return AppResources.QueryParsedSuccessfully;
            }
            // Reached for any other type; callers treat the null result as a failure.
            return null;
        }

        /// <summary>
        /// Creates the table on demand and marks it created, so that the next step can go on
        /// without creating it again. On its own it never navigates to the mappings.
        /// </summary>
        private async void ExecuteCreateTableCommand()
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            IsTableEntryEmpty = string.IsNullOrEmpty(newTableName);
            if (!IsTableEntryEmpty)
            {
                newTableColumns = await GetNewTableColumns();
                string responseMessage = await CreateTable(newTableName, newTableColumns);
                if (responseMessage == AppResources.TableCreatedSuccessfully)
                {
                    DependencyService.Get<IToastService>().ShowToast(responseMessage);
                    // Assigns the backing field directly, because it has no property and no
                    // binding.
                    isNewTableCreated = true;
                }
                else
                {
                    MessagingCenter.Send(this, "DisplayError", responseMessage);
                }
            }
            else
            {
                DependencyService.Get<IToastService>().ShowToast(AppResources.FillRequiredFields);
            }
        }

        /// <summary>
        /// Each branch builds the same statement shape, "CREATE TABLE name ( col type, col type
        /// );". For example, columns Title varchar(255) and Date date give "CREATE TABLE t ( Title
        /// varchar(255), Date date );".
        /// </summary>
        private async Task<string> CreateTable(string tableName, List<NewTableColumn> columns)
        {
            string connectionString = SqlConnectionHelpers.GetConnectionString(_configuration);
            if (_configuration.Provider == Models.ImportExportConfigurationProvider.MSSQL)
            {
                using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    try
                    {
                        await Task.Run(() =>
                        {
                            connection.Open();
                            // Names and types are joined into the SQL text as they are, with no
                            // quoting.
                            string query = "CREATE TABLE " + tableName + " ( ";
                            foreach (var column in columns)
                            {
                                query += column.Name + " " + column.Type;
                                // The comma is added after every column except the one equal to
                                // the list's last element.
                                if (column != columns.Last())
                                {
                                    query += ", ";
                                }
                            }
                            query += " );";

                            using(var command = new System.Data.SqlClient.SqlCommand(query, connection))
                            {
                                command.ExecuteNonQuery();
                            }
                        });
                        // Reported as success only when ExecuteNonQuery did not throw; any driver
                        // error is returned as its message instead.
                        return AppResources.TableCreatedSuccessfully;
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
                }
            }
            else if(_configuration.Provider == Models.ImportExportConfigurationProvider.MySQL)
            {
                // Same steps as the SQL Server branch, using the MySqlConnector client.
                using (var connection = new MySqlConnector.MySqlConnection(connectionString))
                {
                    try
                    {
                        await Task.Run(() =>
                        {
                            connection.Open();
                            string query = "CREATE TABLE " + tableName + " ( ";
                            foreach (var column in columns)
                            {
                                query += column.Name + " " + column.Type;
                                if (column != columns.Last())
                                {
                                    query += ", ";
                                }
                            }
                            query += " );";

                            using(var command = new MySqlConnector.MySqlCommand(query, connection))
                            {
                                command.ExecuteNonQuery();
                            }
                        });
                        return AppResources.TableCreatedSuccessfully;
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
                }
            }
            else if (_configuration.Provider == Models.ImportExportConfigurationProvider.PostgreSQL)
            {
                using (var connection = new NpgsqlConnection(connectionString))
                {
                    try
                    {
                        await Task.Run(() =>
                        {
                            connection.Open();
                            // Cast with 'as', so a different ConfigurationSpecific type yields
                            // null here and the next line throws, which the catch turns into a
                            // message.
                            Models.ConfigurationSQL configurationSql = _configuration.ConfigurationSpecific as Models.ConfigurationSQL;
                            // The table is qualified with Database in the same way as the
                            // PostgreSQL query in ExecuteNextCommand, and a name without a schema
                            // goes to public, as the bare name the export inserts into does.
                            string query = "CREATE TABLE " + configurationSql.Database + "." + (tableName.Contains(".") ? "" : "public.") + tableName + " ( ";
                            foreach (var column in columns)
                            {
                                query += column.Name + " " + column.Type;
                                if (column != columns.Last())
                                {
                                    query += ", ";
                                }
                            }
                            query += " );";

                            using (var command = new Npgsql.NpgsqlCommand(query, connection))
                            {
                                command.ExecuteNonQuery();
                            }
                        });
                        return AppResources.TableCreatedSuccessfully;
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
                }
            }
            // Reached only when Provider is none of the three handled above.
            return AppResources.ProviderRequired;
        }

        /// <summary>
        /// Builds the columns in a fixed order: five list columns, then the list's custom fields,
        /// then nine item columns, then the item's custom fields. Names come from localized
        /// resource texts or custom field names with all whitespace removed, so a text such as "Due
        /// date" becomes "Duedate". Custom fields are fetched from the service on every call.
        /// </summary>
        private async Task<List<NewTableColumn>> GetNewTableColumns()
        {
            List<NewTableColumn> newTableColumns = new List<NewTableColumn>();
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(AppResources.Title, @"\s+", ""),
                Type = "varchar(255)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(AppResources.Date, @"\s+", ""),
                Type = "date"
            });

            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(AppResources.ListUser, @"\s+", ""),
                Type = "varchar(255)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(AppResources.Note, @"\s+", ""),
                Type = "varchar(255)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(AppResources.DeviceId, @"\s+", ""),
                Type = "varchar(255)"
            });

            Models.ServiceResponse response = await DependencyService.Get<Data.Interfaces.ICustomFieldsService>().GetCustomFields(Models.CustomFieldFor.List);
            // If the service call does not succeed, the list custom fields are skipped without any
            // error and the table is built without them.
            if(response.ResponseType == Models.ResponseType.Success)
            {
                List<Models.CustomField> customFields = (List<Models.CustomField>)response.ResponseObject;
                foreach (Models.CustomField customField in customFields)
                {
                    var newColumn = new NewTableColumn
                    {
                        Name = Regex.Replace(customField.Name, @"\s+", "")
                    };
                    // A custom field of any type other than Text, Number or Date keeps Type unset.
                    if (customField.Type == Models.CustomFieldType.Text)
                    {
                        newColumn.Type = "varchar(255)";
                    }
                    else if (customField.Type == Models.CustomFieldType.Number)
                    {
                        newColumn.Type = "decimal(10,2)";
                    }
                    else if (customField.Type == Models.CustomFieldType.Date)
                    {
                        newColumn.Type = "date";
                    }
                    newTableColumns.Add(newColumn);
                }
            }

            // Item columns format ItemWithParameter with the lowercased resource text and then
            // strip whitespace. This keeps them distinct from the list columns above, such as the
            // list's Note column.
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(string.Format(AppResources.ItemWithParameter, AppResources.Name.ToLower()), @"\s+", ""),
                Type = "varchar(255)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(string.Format(AppResources.ItemWithParameter, AppResources.Barcode.ToLower()), @"\s+", ""),
                Type = "varchar(255)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(string.Format(AppResources.ItemWithParameter, AppResources.Code.ToLower()), @"\s+", ""),
                Type = "varchar(255)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(string.Format(AppResources.ItemWithParameter, AppResources.MeasurementUnit.ToLower()), @"\s+", ""),
                Type = "varchar(255)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(string.Format(AppResources.ItemWithParameter, AppResources.Price.ToLower()), @"\s+", ""),
                Type = "decimal(10,2)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(string.Format(AppResources.ItemWithParameter, AppResources.Note.ToLower()), @"\s+", ""),
                Type = "varchar(255)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(string.Format(AppResources.ItemWithParameter, AppResources.Quantity.ToLower()), @"\s+", ""),
                Type = "decimal(10,2)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(string.Format(AppResources.ItemWithParameter, AppResources.Stock.ToLower()), @"\s+", ""),
                Type = "decimal(10,2)"
            });
            newTableColumns.Add(new NewTableColumn
            {
                Name = Regex.Replace(string.Format(AppResources.ItemWithParameter, AppResources.PredefinedQuantity.ToLower()), @"\s+", ""),
                Type = "decimal(10,2)"
            });
            // The same service is called again, now for item custom fields, and a failure likewise
            // just skips them.
            response = await DependencyService.Get<Data.Interfaces.ICustomFieldsService>().GetCustomFields(Models.CustomFieldFor.Item);

            if (response.ResponseType == Models.ResponseType.Success)
            {
                List<Models.CustomField> customFields = (List<Models.CustomField>)response.ResponseObject;
                foreach (Models.CustomField customField in customFields)
                {
                    var newColumn = new NewTableColumn
                    {
                        Name = Regex.Replace(customField.Name, @"\s+", "")
                    };
                    if (customField.Type == Models.CustomFieldType.Text)
                    {
                        newColumn.Type = "varchar(255)";
                    }
                    else if (customField.Type == Models.CustomFieldType.Number)
                    {
                        newColumn.Type = "decimal(10,2)";
                    }
                    else if (customField.Type == Models.CustomFieldType.Date)
                    {
                        newColumn.Type = "date";
                    }
                    newTableColumns.Add(newColumn);
                }
            }

            return newTableColumns;
        }
        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so setters can call this
        /// without passing any argument.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

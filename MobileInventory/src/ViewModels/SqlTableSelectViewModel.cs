/*
 * The constructor wires the commands and starts LoadTables, which is async void. LoadTables opens
 * a provider-specific connection on a worker thread and reads the "Tables" schema. It drops views
 * and keeps only the configured MySQL database. It then builds TablesList, marking the row whose
 * name equals the current selection. ShowTables derives the bound Tables collection from
 * TablesList, filtered by SearchText, whenever the text changes or loading finishes. Selecting a
 * row does not set SelectedTable: it sends "CleanUpOnClose" and then "TableSelected" with that
 * row. Any load failure is reported through a "DisplayError" message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MobileInventory.Helpers;
using MobileInventory.Models;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Picks a table of the configuration's SQL database: the tables are read from the server's
    /// schema. SearchText filters by name; a connection error is shown to the user.
    /// </summary>
    public class SqlTableSelectViewModel : INotifyPropertyChanged
    {
        private readonly Configuration _configuration;
        /// <summary>
        /// Only its Name is used, to mark the matching row; it may be null.
        /// </summary>
        private readonly SqlTableDisplay _currentSelection;
        private bool isSearch;
        private string searchText;
        private SqlTableDisplay selectedTable;
        /// <summary>
        /// A long press selects at once; the first tap that arrives afterwards only clears this
        /// flag, so that tap does not send a second selection.
        /// </summary>
        private bool _isLongPress;

        /// <summary>
        /// Holds the full, unfiltered table list; Tables is rebuilt from it.
        /// </summary>
        public List<SqlTableDisplay> TablesList { get; set; } = new List<SqlTableDisplay>();
        public ObservableCollection<SqlTableDisplay> Tables { get; set; } = new ObservableCollection<SqlTableDisplay>();
        public Command CollectionViewTapCommand { get; }
        public Command CollectionViewLongPressCommand { get; }
        public Command BadgeTapCommand { get; }

        public bool IsVisibleClearSearch => !string.IsNullOrEmpty(SearchText);

        public bool IsSearch
        {
            get => isSearch;
            set { isSearch = value; OnPropertyChanged(); }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsVisibleClearSearch));
                    // The list is refiltered on every change of the text, such as each keystroke.
                    ShowTables();
                }
            }
        }

        public SqlTableDisplay SelectedTable
        {
            get => selectedTable;
            set { selectedTable = value; OnPropertyChanged(); }
        }

        public SqlTableSelectViewModel(Configuration configuration, SqlTableDisplay currentSelection)
        {
            _configuration = configuration;
            _currentSelection = currentSelection;
            CollectionViewTapCommand = new Command<SqlTableDisplay>(table =>
            {
                if (_isLongPress)
                    _isLongPress = false;
                else
                    Select(table);
            });
            CollectionViewLongPressCommand = new Command<SqlTableDisplay>(table =>
            {
                _isLongPress = true;
                Select(table);
            });
            // A badge tap selects directly and ignores the long-press flag.
            BadgeTapCommand = new Command<SqlTableDisplay>(Select);
            LoadTables();
        }

        private void Select(SqlTableDisplay table)
        {
            // The clean-up message is sent before the selection message, so listeners receive them
            // in that order.
            MessagingCenter.Send(this, "CleanUpOnClose");
            MessagingCenter.Send(this, "TableSelected", table);
        }

        public async void LoadTables()
        {
            try
            {
                // Opening the connection and reading the schema both block, so they run on a
                // worker thread and only the name list comes back.
                var names = await Task.Run(() =>
                {
                    using (DbConnection connection = Connect())
                    {
                        connection.Open();
                        // A row is kept when the provider reports no TABLE_TYPE column, or when
                        // its type does not contain "VIEW"; for example, "SYSTEM VIEW" is dropped.
                        return connection.GetSchema("Tables").Rows.Cast<DataRow>()
                            .Where(row => !row.Table.Columns.Contains("TABLE_TYPE") || !row["TABLE_TYPE"].ToString().Contains("VIEW"))
                            // MariaDB lists every database's tables; only the configuration's are offered.
                            .Where(row => _configuration.Provider != ImportExportConfigurationProvider.MySQL || row["TABLE_SCHEMA"].ToString() == connection.Database)
                            // PostgreSQL tables keep their schema: SqlService reads them as Database.Table.
                            .Select(row => _configuration.Provider == ImportExportConfigurationProvider.PostgreSQL ? row["TABLE_SCHEMA"] + "." + row["TABLE_NAME"] : row["TABLE_NAME"].ToString())
                            .ToList();
                    }
                });
                // The badge is the name's first letter in upper case, for example "orders" becomes
                // "O" and "public.orders" becomes "P". With no current selection, every row gets
                // IsSelected false and NotSelected true.
                TablesList = names.Select(name => new SqlTableDisplay
                {
                    Name = name,
                    BadgeText = name.First().ToString().ToUpper(),
                    IsSelected = name == _currentSelection?.Name,
                    NotSelected = name != _currentSelection?.Name,
                    IconBackgroundColor = Color.WhiteSmoke,
                    TextColor = Color.Black
                }).ToList();
                ShowTables();
            }
            catch (Exception ex)
            {
                // Only the exception message is passed on; TablesList and Tables keep what they
                // held before.
                MessagingCenter.Send(this, "DisplayError", ex.Message);
            }
        }

        private DbConnection Connect()
        {
            var connectionString = SqlConnectionHelpers.GetConnectionString(_configuration);
            switch (_configuration.Provider)
            {
                // The default branch serves PostgreSQL and any other provider value.
                case ImportExportConfigurationProvider.MSSQL: return new System.Data.SqlClient.SqlConnection(connectionString);
                case ImportExportConfigurationProvider.MySQL: return new MySqlConnector.MySqlConnection(connectionString);
                default: return new Npgsql.NpgsqlConnection(connectionString);
            }
        }

        private void ShowTables()
        {
            // Both sides are lowered, so the match ignores case: "ORD" matches "public.orders".
            var shown = string.IsNullOrEmpty(SearchText) ? TablesList : TablesList.Where(t => t.Name.ToLower().Contains(SearchText.ToLower()));
            // The selected table comes first, then the rest alphabetically. A new collection
            // replaces the old one, so the Tables change must be raised for bindings to pick it
            // up.
            Tables = new ObservableCollection<SqlTableDisplay>(shown.OrderByDescending(t => t.IsSelected).ThenBy(t => t.Name));
            OnPropertyChanged(nameof(Tables));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

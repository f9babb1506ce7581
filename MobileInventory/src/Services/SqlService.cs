/*
 * Looks up inventory items in an external SQL Server, MySQL or PostgreSQL database described by a
 * Configuration, and turns each result row into an Item. GetItem matches one barcode exactly, and
 * GetItems searches by name, barcode and, when mapped, code. Both methods pick a provider branch,
 * open a new connection, deserialize the ConfigurationSQL JSON, build the SQL from either a table
 * name or a base query, and run it on a thread-pool thread. Fields and ConnectedFields are
 * parallel lists: the Item property named at Fields[i] is filled from the result column named at
 * ConnectedFields[i], with Price and Stock parsed by GetDecimalValue. Failures inside each
 * branch's try come back as an Error response that carries the exception message.
 */
using System;
using MobileInventory.Models;
using System.Threading.Tasks;
using System.Data;
using System.Linq;
using MobileInventory.Helpers;
using MobileInventory.Services;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using MySqlConnector;
using Npgsql;
using NpgsqlTypes;
using System.Data.SqlClient;

namespace MobileInventory.Services
{
    /// <summary>
    /// Has no fields, so calls share no state: each call opens, uses and disposes its own
    /// connection.
    /// </summary>
    public class SqlService : ISqlService
    {
        public SqlService()
        {
        }

        /// <summary>
        /// Puts the first matching row into ResponseObject as an Item, or null when no row matches;
        /// the response is still Success in that case. Fields must contain "Barcode" with a column
        /// named in ConnectedFields. Otherwise the index is -1, the indexer throws inside the try,
        /// and an Error response is returned.
        /// </summary>
        public async Task<ServiceResponse> GetItem(Configuration configuration, string barcode)
        {
            var serviceResponse = new ServiceResponse();
            // Runs before the provider check and outside any try, so an exception from building
            // the connection string or constructing the connection reaches the caller instead of
            // becoming an Error response.
            var connectionString = SqlConnectionHelpers.GetConnectionString(configuration);
            // The three branches take the same steps and differ only in the ADO.NET types and in
            // how the barcode parameter is bound; any other provider falls through to the Error
            // response at the end.
            if (configuration.Provider == ImportExportConfigurationProvider.MSSQL)
            {
                // The return statements sit inside this using block, so the connection is disposed
                // after the response is built, whether the try returned or the catch did.
                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    try
                    {
                        var items = new List<Item>();
                        // Open, ExecuteReader and DataTable.Load are blocking calls, so they run
                        // on the thread pool to keep the caller's thread free; an exception thrown
                        // in the lambda comes out at the await and reaches the catch below.
                        await Task.Run(() =>
                        {
                            // The connection is opened before the JSON is parsed, so an
                            // unreachable database is reported before any configuration error.
                            sqlConnection.Open();
                            // The configuration is deserialized again on every call, so a change
                            // to ConfigurationJson takes effect on the next lookup.
                            var configurationSQL = JsonConvert.DeserializeObject<ConfigurationSQL>(configuration.ConfigurationJson);
                            // FirstOrDefault yields "Barcode" or null, and IndexOf turns that into
                            // a position or -1. For example, Fields ["Code","Barcode","Name"]
                            // gives 1, and ConnectedFields[1] names the column that is compared.
                            var MobileInventoryConfigurationFieldsIndex = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Barcode").FirstOrDefault());

                            var query = "";
                            // A configured Table gets a plain SELECT; without one, the configured
                            // Query is extended with the barcode condition.
                            if (configurationSQL.Table != null)
                            {
                                // With Table "Products" and barcode column "BarcodeCol" this
                                // builds "SELECT * FROM Products WHERE BarcodeCol = @barcode". The
                                // table and column names go into the text as they are, and only
                                // the scanned value is bound as a parameter.
                                query = $"SELECT * FROM {configurationSQL.Table} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @barcode";
                            }
                            else
                            {
                                // The case-insensitive substring check decides how the filter is
                                // joined. "SELECT * FROM Items WHERE Active = 1" becomes "...
                                // WHERE Active = 1 AND BarcodeCol = @barcode", and a query without
                                // those letters gets " WHERE BarcodeCol = @barcode" instead. Any
                                // occurrence of "where" in the text picks the AND form.
                                query = configurationSQL.Query.ToLower().Contains("where") ? $"{configurationSQL.Query} AND {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @barcode" : $"{configurationSQL.Query} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @barcode";
                            }
                            using (SqlCommand sqlCommand = new SqlCommand(query, sqlConnection))
                            {
                                // A CommandTimeout of 0 counts as unset and becomes 30 seconds.
                                // The 0 that ADO.NET reads as "no limit" therefore never reaches
                                // the command.
                                sqlCommand.CommandTimeout = configurationSQL.CommandTimeout != 0 ? configurationSQL.CommandTimeout : 30;
                                // A null barcode is bound as an empty string, so the parameter
                                // always has a value; a blank lookup then matches only rows whose
                                // barcode column is ''.
                                sqlCommand.Parameters.AddWithValue("@barcode", barcode ?? "");
                                using (var sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    var result = new DataTable();
                                    // The whole result is loaded into memory, and every row is
                                    // turned into an Item below, although only the first one is
                                    // returned.
                                    result.Load(sqlDataReader);
                                    foreach (DataRow row in result.Rows)
                                    {
                                        var item = new Item();
                                        // The loop indexes ConnectedFields with the same i as
                                        // Fields, so ConnectedFields needs at least as many
                                        // entries as Fields. A null entry marks a field with no
                                        // column, which is skipped.
                                        for (int i = 0; i < configurationSQL.Fields.Count; i++)
                                        {
                                            if (configurationSQL.ConnectedFields[i] != null)
                                            {
                                                // The row indexer throws when the result has no
                                                // column with that name. A database NULL arrives as
                                                // DBNull, which Convert.ToString turns into "".
                                                var value = Convert.ToString(row[configurationSQL.ConnectedFields[i]]);
                                                // Price and Stock are set through GetProperty
                                                // without a null check. Other names are set only
                                                // when Item has a matching property, so a field name
                                                // Item lacks is skipped. A NULL price becomes "",
                                                // fails to parse, and is stored as 0.
                                                if (configurationSQL.Fields[i] == "Price" || configurationSQL.Fields[i] == "Stock")
                                                {
                                                    var numericValue = GetDecimalValue(value);
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, numericValue, null);
                                                }
                                                else if (item.GetType().GetProperty(configurationSQL.Fields[i]) != null)
                                                {
                                                    // Only trailing whitespace is removed; leading
                                                    // spaces in the column value are kept.
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, value.TrimEnd(), null);
                                                }
                                            }
                                        }
                                        items.Add(item);
                                    }
                                }
                            }
                        });
                        serviceResponse.ResponseType = ResponseType.Success;
                        // The first row in reader order wins. No ORDER BY is added, so when
                        // several rows share a barcode, the database decides which one is
                        // returned.
                        serviceResponse.ResponseObject = items.FirstOrDefault();
                        return serviceResponse;
                    }
                    catch (Exception exc)
                    {
                        // Only the message is passed back; the exception type and stack trace are
                        // dropped.
                        serviceResponse.ResponseType = ResponseType.Error;
                        serviceResponse.ErrorMessage = exc.Message;
                        return serviceResponse;
                    }
                }
            }
            else if (configuration.Provider == ImportExportConfigurationProvider.MySQL)
            {
                // The MySQL branch follows the SQL Server steps above with MySqlConnector types;
                // the @barcode placeholder is used as it stands.
                using (MySqlConnection sqlConnection = new MySqlConnection(connectionString))
                {
                    try
                    {
                        var items = new List<Item>();
                        await Task.Run(() =>
                        {
                            sqlConnection.Open();
                            var configurationSQL = JsonConvert.DeserializeObject<ConfigurationSQL>(configuration.ConfigurationJson);
                            // This branch also needs "Barcode" in Fields; a missing entry makes
                            // the ConnectedFields lookup throw and produces an Error response.
                            var MobileInventoryConfigurationFieldsIndex = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Barcode").FirstOrDefault());

                            var query = "";
                            if (configurationSQL.Table != null)
                            {
                                query = $"SELECT * FROM {configurationSQL.Table} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @barcode";
                            }
                            else
                            {
                                // The same "where" substring test picks between appending AND and
                                // appending WHERE to the configured MySQL query.
                                query = configurationSQL.Query.ToLower().Contains("where") ? $"{configurationSQL.Query} AND {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @barcode" : $"{configurationSQL.Query} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @barcode";
                            }
                            using (MySqlCommand sqlCommand = new MySqlCommand(query, sqlConnection))
                            {
                                // As in the other branches, 0 maps to a 30-second timeout.
                                sqlCommand.CommandTimeout = configurationSQL.CommandTimeout != 0 ? configurationSQL.CommandTimeout : 30;
                                // MySqlConnector binds the value from AddWithValue, with a null
                                // barcode again replaced by "".
                                sqlCommand.Parameters.AddWithValue("@barcode", barcode ?? "");
                                using (var sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    var result = new DataTable();
                                    result.Load(sqlDataReader);
                                    foreach (DataRow row in result.Rows)
                                    {
                                        var item = new Item();
                                        for (int i = 0; i < configurationSQL.Fields.Count; i++)
                                        {
                                            if (configurationSQL.ConnectedFields[i] != null)
                                            {
                                                var value = Convert.ToString(row[configurationSQL.ConnectedFields[i]]);
                                                if (configurationSQL.Fields[i] == "Price" || configurationSQL.Fields[i] == "Stock")
                                                {
                                                    var numericValue = GetDecimalValue(value);
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, numericValue, null);
                                                }
                                                else if (item.GetType().GetProperty(configurationSQL.Fields[i]) != null)
                                                {
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, value.TrimEnd(), null);
                                                }
                                            }
                                        }
                                        items.Add(item);
                                    }
                                }
                            }
                        });
                        serviceResponse.ResponseType = ResponseType.Success;
                        // The Item from the first row, or null with Success when nothing matched.
                        serviceResponse.ResponseObject = items.FirstOrDefault();
                        return serviceResponse;
                    }
                    catch (Exception exc)
                    {
                        serviceResponse.ResponseType = ResponseType.Error;
                        serviceResponse.ErrorMessage = exc.Message;
                        return serviceResponse;
                    }
                }
            }
            else if (configuration.Provider == ImportExportConfigurationProvider.PostgreSQL)
            {
                // The PostgreSQL branch uses Npgsql types and binds the barcode with an explicit
                // parameter object instead of AddWithValue.
                using (NpgsqlConnection sqlConnection = new NpgsqlConnection(connectionString))
                {
                    try
                    {
                        var items = new List<Item>();
                        await Task.Run(() =>
                        {
                            sqlConnection.Open();
                            var configurationSQL = JsonConvert.DeserializeObject<ConfigurationSQL>(configuration.ConfigurationJson);
                            var MobileInventoryConfigurationFieldsIndex = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Barcode").FirstOrDefault());

                            var query = "";
                            if (configurationSQL.Table != null)
                            {
                                // This lookup uses Table on its own, while the PostgreSQL branch
                                // of GetItems puts configurationSQL.Database in front of it.
                                query = $"SELECT * FROM {configurationSQL.Table} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @barcode";
                            }
                            else
                            {
                                query = configurationSQL.Query.ToLower().Contains("where") ? $"{configurationSQL.Query} AND {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @barcode" : $"{configurationSQL.Query} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @barcode";
                            }
                            using (NpgsqlCommand sqlCommand = new NpgsqlCommand(query, sqlConnection))
                            {
                                sqlCommand.CommandTimeout = configurationSQL.CommandTimeout != 0 ? configurationSQL.CommandTimeout : 30;
                                // NpgsqlDbType.Unknown sends the value as text with no declared
                                // type, so PostgreSQL infers the type from the column it is
                                // compared with, for example a numeric barcode column.
                                sqlCommand.Parameters.Add(new NpgsqlParameter("@barcode", NpgsqlDbType.Unknown) { Value = barcode ?? "" });
                                using (var sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    var result = new DataTable();
                                    result.Load(sqlDataReader);
                                    foreach (DataRow row in result.Rows)
                                    {
                                        var item = new Item();
                                        for (int i = 0; i < configurationSQL.Fields.Count; i++)
                                        {
                                            if (configurationSQL.ConnectedFields[i] != null)
                                            {
                                                // NULL columns again come through as "" before any
                                                // property is set.
                                                var value = Convert.ToString(row[configurationSQL.ConnectedFields[i]]);
                                                if (configurationSQL.Fields[i] == "Price" || configurationSQL.Fields[i] == "Stock")
                                                {
                                                    var numericValue = GetDecimalValue(value);
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, numericValue, null);
                                                }
                                                else if (item.GetType().GetProperty(configurationSQL.Fields[i]) != null)
                                                {
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, value.TrimEnd(), null);
                                                }
                                            }
                                        }
                                        items.Add(item);
                                    }
                                }
                            }
                        });
                        serviceResponse.ResponseType = ResponseType.Success;
                        // Same result shape as the other providers: a single Item or null.
                        serviceResponse.ResponseObject = items.FirstOrDefault();
                        return serviceResponse;
                    }
                    catch (Exception exc)
                    {
                        serviceResponse.ResponseType = ResponseType.Error;
                        serviceResponse.ErrorMessage = exc.Message;
                        return serviceResponse;
                    }
                }
            }
            // Reached only for a provider without a branch above; no ErrorMessage is assigned
            // here.
            serviceResponse.ResponseType = ResponseType.Error;
            return serviceResponse;
        }

        /// <summary>
        /// Returns all rows whose name column contains searchText, whose barcode column equals it,
        /// or whose code column equals it when a code column is mapped, as a List of Item in
        /// ResponseObject; the list is empty when nothing matches. Fields must contain "Barcode",
        /// "Name" and "Code", Code even when unmapped, because a -1 index makes the ConnectedFields
        /// lookups throw.
        /// </summary>
        public async Task<ServiceResponse> GetItems(Configuration configuration, string searchText)
        {
            var serviceResponse = new ServiceResponse();
            var connectionString = SqlConnectionHelpers.GetConnectionString(configuration);
            if (configuration.Provider == ImportExportConfigurationProvider.MSSQL)
            {
                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    try
                    {
                        var items = new List<Item>();
                        await Task.Run(() =>
                        {
                            sqlConnection.Open();
                            var configurationSQL = JsonConvert.DeserializeObject<ConfigurationSQL>(configuration.ConfigurationJson);
                            var MobileInventoryConfigurationFieldsIndex = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Barcode").FirstOrDefault());
                            // The Code index is read only to decide whether to add a third OR
                            // condition; its ConnectedFields entry may be null or empty.
                            var MobileInventoryConfigurationFieldsIndexCode = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Code").FirstOrDefault());
                            var MobileInventoryConfigurationFieldsIndexName = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Name").FirstOrDefault());

                            var query = "";
                            if (configurationSQL.Table != null)
                            {
                                // With Table "Products", name column "ItemName", barcode column
                                // "BarcodeCol" and code column "Sku", this builds "SELECT * FROM
                                // Products WHERE ItemName LIKE @searchLike OR BarcodeCol =
                                // @searchText OR Sku = @searchText". An empty code mapping drops
                                // the last condition.
                                query = $"SELECT * FROM {configurationSQL.Table} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexName]} LIKE @searchLike OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @searchText{(!string.IsNullOrEmpty(configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]) ? $" OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]} = @searchText" : "")}";
                            }
                            else
                            {
                                // When the base query already filters, the OR group is wrapped in
                                // parentheses after AND so that a match on name, barcode or code
                                // cannot return rows the base filter excludes. In the WHERE form
                                // the OR group is the only condition, so no parentheses are
                                // needed.
                                query = configurationSQL.Query.ToLower().Contains("where") ? $"{configurationSQL.Query} AND ({configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexName]} LIKE @searchLike OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @searchText{(!string.IsNullOrEmpty(configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]) ? $" OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]} = @searchText" : "")})" : $"{configurationSQL.Query} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexName]} LIKE @searchLike OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @searchText{(!string.IsNullOrEmpty(configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]) ? $" OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]} = @searchText" : "")}";
                            }
                            using (SqlCommand sqlCommand = new SqlCommand(query, sqlConnection))
                            {
                                sqlCommand.CommandTimeout = configurationSQL.CommandTimeout != 0 ? configurationSQL.CommandTimeout : 30;
                                // The exact-match parameter is bound as "" when searchText is
                                // null.
                                sqlCommand.Parameters.AddWithValue("@searchText", searchText ?? "");
                                // The LIKE pattern wraps searchText in '%', so "milk" becomes
                                // "%milk%". A null searchText concatenates as empty and gives
                                // "%%", which matches every non-null name. Characters in
                                // searchText are not escaped, so '%' or '_' typed by the user keep
                                // their LIKE meaning.
                                sqlCommand.Parameters.AddWithValue("@searchLike", "%" + searchText + "%");
                                using (var sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    var result = new DataTable();
                                    result.Load(sqlDataReader);
                                    foreach (DataRow row in result.Rows)
                                    {
                                        var item = new Item();
                                        for (int i = 0; i < configurationSQL.Fields.Count; i++)
                                        {
                                            if (configurationSQL.ConnectedFields[i] != null)
                                            {
                                                // A missing column throws here and becomes an Error
                                                // response; NULL values become "".
                                                var value = Convert.ToString(row[configurationSQL.ConnectedFields[i]]);
                                                if (configurationSQL.Fields[i] == "Price" || configurationSQL.Fields[i] == "Stock")
                                                {
                                                    var numericValue = GetDecimalValue(value);
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, numericValue, null);
                                                }
                                                else if (item.GetType().GetProperty(configurationSQL.Fields[i]) != null)
                                                {
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, value.TrimEnd(), null);
                                                }
                                            }
                                        }
                                        items.Add(item);
                                    }
                                }

                            }
                        });
                        serviceResponse.ResponseType = ResponseType.Success;
                        // Unlike GetItem, the whole list is returned, possibly empty.
                        serviceResponse.ResponseObject = items;
                        return serviceResponse;
                    }
                    catch (Exception exc)
                    {
                        serviceResponse.ResponseType = ResponseType.Error;
                        serviceResponse.ErrorMessage = exc.Message;
                        return serviceResponse;
                    }
                }
            }
            else if (configuration.Provider == ImportExportConfigurationProvider.MySQL)
            {
                // The MySQL search takes the same steps as the SQL Server search above, with
                // MySqlConnector types.
                using (MySqlConnection sqlConnection = new MySqlConnection(connectionString))
                {
                    try
                    {
                        var items = new List<Item>();
                        await Task.Run(() =>
                        {
                            sqlConnection.Open();
                            var configurationSQL = JsonConvert.DeserializeObject<ConfigurationSQL>(configuration.ConfigurationJson);
                            var MobileInventoryConfigurationFieldsIndex = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Barcode").FirstOrDefault());
                            var MobileInventoryConfigurationFieldsIndexCode = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Code").FirstOrDefault());
                            var MobileInventoryConfigurationFieldsIndexName = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Name").FirstOrDefault());

                            var query = "";
                            if (configurationSQL.Table != null)
                            {
                                query = $"SELECT * FROM {configurationSQL.Table} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexName]} LIKE @searchLike OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @searchText{(!string.IsNullOrEmpty(configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]) ? $" OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]} = @searchText" : "")}";
                            }
                            else
                            {
                                // The same parentheses rule applies to a MySQL base query that
                                // already contains a filter.
                                query = configurationSQL.Query.ToLower().Contains("where") ? $"{configurationSQL.Query} AND ({configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexName]} LIKE @searchLike OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @searchText{(!string.IsNullOrEmpty(configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]) ? $" OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]} = @searchText" : "")})" : $"{configurationSQL.Query} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexName]} LIKE @searchLike OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @searchText{(!string.IsNullOrEmpty(configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]) ? $" OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]} = @searchText" : "")}";
                            }
                            using (MySqlCommand sqlCommand = new MySqlCommand(query, sqlConnection))
                            {
                                sqlCommand.CommandTimeout = configurationSQL.CommandTimeout != 0 ? configurationSQL.CommandTimeout : 30;
                                sqlCommand.Parameters.AddWithValue("@searchText", searchText ?? "");
                                // The pattern is built the same way, so a null search again
                                // matches every row with a non-null name.
                                sqlCommand.Parameters.AddWithValue("@searchLike", "%" + searchText + "%");
                                using (var sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    var result = new DataTable();
                                    result.Load(sqlDataReader);
                                    foreach (DataRow row in result.Rows)
                                    {
                                        var item = new Item();
                                        for (int i = 0; i < configurationSQL.Fields.Count; i++)
                                        {
                                            if (configurationSQL.ConnectedFields[i] != null)
                                            {
                                                var value = Convert.ToString(row[configurationSQL.ConnectedFields[i]]);
                                                if (configurationSQL.Fields[i] == "Price" || configurationSQL.Fields[i] == "Stock")
                                                {
                                                    var numericValue = GetDecimalValue(value);
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, numericValue, null);
                                                }
                                                else if (item.GetType().GetProperty(configurationSQL.Fields[i]) != null)
                                                {
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, value.TrimEnd(), null);
                                                }
                                            }

                                        }
                                        // Items are added in the order the rows were read; no
                                        // sorting is applied here.
                                        items.Add(item);
                                    }
                                }
                            }

                        });
                        serviceResponse.ResponseType = ResponseType.Success;
                        // Success with the full list, empty when no row matched.
                        serviceResponse.ResponseObject = items;
                        return serviceResponse;
                    }
                    catch (Exception exc)
                    {
                        serviceResponse.ResponseType = ResponseType.Error;
                        serviceResponse.ErrorMessage = exc.Message;
                        return serviceResponse;
                    }
                }
            }

            else if (configuration.Provider == ImportExportConfigurationProvider.PostgreSQL)
            {
                // The PostgreSQL search binds both parameters as untyped values and qualifies the
                // table name with Database.
                using (NpgsqlConnection sqlConnection = new NpgsqlConnection(connectionString))
                {
                    try
                    {
                        var items = new List<Item>();
                        await Task.Run(() =>
                        {
                            sqlConnection.Open();
                            var configurationSQL = JsonConvert.DeserializeObject<ConfigurationSQL>(configuration.ConfigurationJson);
                            var MobileInventoryConfigurationFieldsIndex = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Barcode").FirstOrDefault());
                            var MobileInventoryConfigurationFieldsIndexCode = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Code").FirstOrDefault());
                            var MobileInventoryConfigurationFieldsIndexName = configurationSQL.Fields.IndexOf(configurationSQL.Fields.Where(c => c == "Name").FirstOrDefault());

                            var query = "";
                            if (configurationSQL.Table != null)
                            {
                                // With Database "inventory" and Table "items" the query reads
                                // "SELECT * FROM inventory.items WHERE ...", which PostgreSQL
                                // resolves as schema.table. In PostgreSQL, LIKE is case-sensitive,
                                // so "milk" does not find "Milk".
                                query = $"SELECT * FROM {configurationSQL.Database}.{configurationSQL.Table} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexName]} LIKE @searchLike OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @searchText{(!string.IsNullOrEmpty(configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]) ? $" OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]} = @searchText" : "")}";
                            }
                            else
                            {
                                query = configurationSQL.Query.ToLower().Contains("where") ? $"{configurationSQL.Query} AND ({configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexName]} LIKE @searchLike OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @searchText{(!string.IsNullOrEmpty(configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]) ? $" OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]} = @searchText" : "")})" : $"{configurationSQL.Query} WHERE {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexName]} LIKE @searchLike OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndex]} = @searchText{(!string.IsNullOrEmpty(configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]) ? $" OR {configurationSQL.ConnectedFields[MobileInventoryConfigurationFieldsIndexCode]} = @searchText" : "")}";
                            }
                            using (NpgsqlCommand sqlCommand = new NpgsqlCommand(query, sqlConnection))
                            {
                                sqlCommand.CommandTimeout = configurationSQL.CommandTimeout != 0 ? configurationSQL.CommandTimeout : 30;
                                // Bound without a declared type, as in GetItem, so PostgreSQL
                                // infers it from the compared columns.
                                sqlCommand.Parameters.Add(new NpgsqlParameter("@searchText", NpgsqlDbType.Unknown) { Value = searchText ?? "" });
                                // The "%" + searchText + "%" pattern also goes as untyped text; a
                                // null search yields "%%".
                                sqlCommand.Parameters.Add(new NpgsqlParameter("@searchLike", NpgsqlDbType.Unknown) { Value = "%" + searchText + "%" });
                                using (var sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    var result = new DataTable();
                                    result.Load(sqlDataReader);
                                    foreach (DataRow row in result.Rows)
                                    {
                                        var item = new Item();
                                        for (int i = 0; i < configurationSQL.Fields.Count; i++)
                                        {
                                            if (configurationSQL.ConnectedFields[i] != null)
                                            {
                                                // Column lookup by the configured name; this throws
                                                // when the query does not return that column.
                                                var value = Convert.ToString(row[configurationSQL.ConnectedFields[i]]);
                                                if (configurationSQL.Fields[i] == "Price" || configurationSQL.Fields[i] == "Stock")
                                                {
                                                    var numericValue = GetDecimalValue(value);
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, numericValue, null);
                                                }
                                                else if (item.GetType().GetProperty(configurationSQL.Fields[i]) != null)
                                                {
                                                    item.GetType().GetProperty(configurationSQL.Fields[i]).SetValue(item, value.TrimEnd(), null);
                                                }
                                            }

                                        }
                                        // Each row becomes one Item, whatever the number of rows
                                        // returned.
                                        items.Add(item);
                                    }
                                }
                            }

                        });
                        serviceResponse.ResponseType = ResponseType.Success;
                        // The whole list is returned, as in the other providers.
                        serviceResponse.ResponseObject = items;
                        return serviceResponse;
                    }
                    catch (Exception exc)
                    {
                        // As elsewhere, only the exception message reaches the caller.
                        serviceResponse.ResponseType = ResponseType.Error;
                        serviceResponse.ErrorMessage = exc.Message;
                        return serviceResponse;
                    }
                }
            }
            // Reached only when no provider branch matched; ResponseType is Error and no message
            // is assigned.
            serviceResponse.ResponseType = ResponseType.Error;
            return serviceResponse;
        }

        /// <summary>
        /// Takes an object, but the callers above always pass the string from Convert.ToString.
        /// Stray '-' signs are kept wherever they stand, so "-3" gives -3 while "1-2" fails to
        /// parse.
        /// </summary>
        decimal GetDecimalValue(object value)
        {
            try
            {
                // Every character except digits, '.', ',' and '-' is removed before parsing, so "€
                // 12.50" becomes "12.50". Both ',' and '.' are read as the decimal separator,
                // whatever the phone's culture, as the text comes from the database: "12,50" and
                // "12.50" both give 12.50, and text with a thousands separator does not parse.
                return decimal.Parse(Regex.Replace(value.ToString(), @"[^\d.,-]", "").Replace(",", "."), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Any failure, such as an empty cell read as "", a null value, or "1.234,50"
                // turned into "1.234.50", returns 0, which cannot be told apart from a stored
                // zero.
                return 0;
            }
        }
    }
}

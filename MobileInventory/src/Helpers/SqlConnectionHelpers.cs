/*
 * Builds a database connection string from a stored Configuration for the MSSQL, MySQL and
 * PostgreSQL providers. The SQL settings come from the already-typed ConfigurationSpecific object
 * when it is set, otherwise from deserializing ConfigurationJson. A non-empty
 * CustomConnectionString is returned unchanged. Otherwise the string is assembled from Server,
 * Database, Username and Password with a provider-specific timeout key fixed at 5 seconds. Any
 * other provider yields null.
 */
using System;
using MySqlConnector;
using Npgsql;
using Newtonsoft.Json;
using MobileInventory.Models;

namespace MobileInventory.Helpers
{
    public class SqlConnectionHelpers
    {
        /// <summary>
        /// Server may carry a port after a colon; it is split at the first ':' only, so everything
        /// after that colon becomes the port text.
        /// </summary>
        public static string GetConnectionString(Models.Configuration configuration)
        {
            ConfigurationSQL configurationSQL;

            if (configuration.ConfigurationSpecific != null)
            {
                // Direct cast: ConfigurationSpecific must hold a ConfigurationSQL, or this throws
                // InvalidCastException.
                configurationSQL = ((ConfigurationSQL)configuration.ConfigurationSpecific);
            }
            else
            {
                // Used only when the typed settings are absent; the JSON text is read as a
                // ConfigurationSQL object.
                configurationSQL = JsonConvert.DeserializeObject<ConfigurationSQL>(configuration.ConfigurationJson);
            }

            if (configuration.Provider == ImportExportConfigurationProvider.MSSQL)
            {
                if (String.IsNullOrEmpty(configurationSQL.CustomConnectionString))
                {
                    // Example: Server "srv:1433" produces "Server=srv,1433;" because SQL Server
                    // takes the port after a comma rather than in a separate key.
                    if (configurationSQL.Server.IndexOf(':') != -1)
                    {
                        string server = configurationSQL.Server.Substring(0, configurationSQL.Server.IndexOf(':'));
                        string port = configurationSQL.Server.Substring(configurationSQL.Server.IndexOf(':') + 1);
                        return "Server=" + server + "," + port + "; " +
                                "Database=" + configurationSQL.Database +
                                ";User Id=" + configurationSQL.Username +
                                ";Password=" + configurationSQL.Password +
                                "; Connection Timeout=5";
                    }
                    else
                    {
                        // Without a colon the server text is written as is, so no port is given
                        // and the connection library's default applies.
                        return "Server=" + configurationSQL.Server + "; " +
                                "Database=" + configurationSQL.Database +
                                ";User Id=" + configurationSQL.Username +
                                ";Password=" + configurationSQL.Password +
                                "; Connection Timeout=5";
                    }

                }
                else
                {
                    // The custom string takes precedence, and the individual server and login
                    // fields are ignored for this provider.
                    return configurationSQL.CustomConnectionString;
                }
            }
            else if (configuration.Provider == ImportExportConfigurationProvider.MySQL)
            {
                if (String.IsNullOrEmpty(configurationSQL.CustomConnectionString))
                {
                    if (configurationSQL.Server.IndexOf(':') != -1)
                    {
                        string server = configurationSQL.Server.Substring(0, configurationSQL.Server.IndexOf(':'));
                        string port = configurationSQL.Server.Substring(configurationSQL.Server.IndexOf(':') + 1);
                        // MySqlConnector takes the port as its own key, so "srv:3306" becomes
                        // "Server=srv; Port=3306;". Convert Zero DateTime makes it return zero
                        // dates as DateTime.MinValue instead of throwing.
                        return "Server=" + server + "; " +
                                "Port=" + port + "; " +
                                "Database=" + configurationSQL.Database + "; " +
                                "User ID=" + configurationSQL.Username + "; " +
                                "Password=" + configurationSQL.Password +
                                "; Connection Timeout=5" + "; " +
                                "Convert Zero DateTime = True";
                    }
                    else
                    {
                        return "Server=" + configurationSQL.Server + "; " +
                                "Database=" + configurationSQL.Database + "; " +
                                "User ID=" + configurationSQL.Username + "; " +
                                "Password=" + configurationSQL.Password +
                                "; Connection Timeout=5" + "; " +
                                "Convert Zero DateTime = True";
                    }
                }
                else
                {
                    return configurationSQL.CustomConnectionString;
                }
            }
            else if (configuration.Provider == ImportExportConfigurationProvider.PostgreSQL)
            {
                if (String.IsNullOrEmpty(configurationSQL.CustomConnectionString))
                {
                    if (configurationSQL.Server.IndexOf(':') != -1)
                    {
                        string server = configurationSQL.Server.Substring(0, configurationSQL.Server.IndexOf(':'));
                        string port = configurationSQL.Server.Substring(configurationSQL.Server.IndexOf(':') + 1);
                        // Npgsql also takes a separate Port key, and uses Timeout rather than
                        // Connection Timeout for the 5-second connect limit.
                        return "Server=" + server + "; " +
                                "Port=" + port + "; " +
                                "Database=" + configurationSQL.Database + "; " +
                                "User Id=" + configurationSQL.Username + "; " +
                                "Password=" + configurationSQL.Password +
                                "; Timeout=5";
                    }
                    else
                    {
                        return "Server=" + configurationSQL.Server + "; " +
                                "Database=" + configurationSQL.Database + "; " +
                                "User Id=" + configurationSQL.Username + "; " +
                                "Password=" + configurationSQL.Password +
                                "; Timeout=5";
                    }
                }
                else
                {
                    return configurationSQL.CustomConnectionString;
                }
            }

            // Reached for any provider other than the three above; callers receive null rather
            // than an exception.
            return null;
        }
    }
}

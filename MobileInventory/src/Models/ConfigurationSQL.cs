/*
 * Settings read by SqlConnectionHelpers to build a connection string, plus a query, a table, field
 * lists and a command timeout.
 */
using System.Collections.Generic;

namespace MobileInventory.Models
{
    public class ConfigurationSQL
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Query { get; set; }
        public string Table { get; set; }
        public List<string> Fields { get; set; }
        public List<string> FieldNames { get; set; }
        public List<string> ConnectedFields { get; set; }
        public List<string> UploadedFields { get; set; }
        /// <summary>
        /// When non-empty it is used verbatim, and Server, Database, Username and Password are
        /// ignored for the connection string.
        /// </summary>
        public string CustomConnectionString { get; set; }
        public int CommandTimeout { get; set; }
    }
}

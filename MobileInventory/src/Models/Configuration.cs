/*
 * Keeps the provider-specific settings in two forms: the JSON string that SQLite stores, and a
 * lazily deserialized object. Reading ConfigurationSpecific parses the JSON once, into the type
 * chosen by Provider, and caches it. Reading ConfigurationJson serializes the cached object when
 * there is one, so changes made to that object reach the database on the next save. Assigning
 * ConfigurationJson drops the cache.
 */
using Newtonsoft.Json;
using SQLite;

namespace MobileInventory.Models
{
    /// <summary>
    /// Import/export configuration row. The provider's own settings (ConfigurationExcel, ConfigurationCsv,
    /// ConfigurationJson or ConfigurationSQL) are stored as JSON in ConfigurationJson and handed out typed
    /// by ConfigurationSpecific.
    /// </summary>
    public class Configuration
    {
        private string configurationJson;
        private object configurationSpecific;

        [PrimaryKey, AutoIncrement]
        public int ConfigurationId { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public ImportExportConfigurationType Type { get; set; }
        public ImportExportConfigurationProvider Provider { get; set; }
        public bool IsDefault { get; set; }

        public string ConfigurationJson
        {
            get => configurationSpecific != null ? JsonConvert.SerializeObject(configurationSpecific) : configurationJson;
            set { configurationJson = value; configurationSpecific = null; }
        }

        [Ignore, JsonIgnore]
        public object ConfigurationSpecific
        {
            get
            {
                // Provider must be correct before the first read, because the parsed object is
                // kept even if Provider changes later.
                if (configurationSpecific == null && configurationJson != null)
                {
                    switch (Provider)
                    {
                        case ImportExportConfigurationProvider.Excel: configurationSpecific = JsonConvert.DeserializeObject<ConfigurationExcel>(configurationJson); break;
                        case ImportExportConfigurationProvider.Csv: configurationSpecific = JsonConvert.DeserializeObject<ConfigurationCsv>(configurationJson); break;
                        // The type name is qualified because this class's own ConfigurationJson
                        // property hides the model type of the same name.
                        case ImportExportConfigurationProvider.Json: configurationSpecific = JsonConvert.DeserializeObject<Models.ConfigurationJson>(configurationJson); break;
                        // Every provider other than Excel, Csv and Json, including undefined enum
                        // values, is read as ConfigurationSQL.
                        default: configurationSpecific = JsonConvert.DeserializeObject<ConfigurationSQL>(configurationJson); break;
                    }
                }
                return configurationSpecific;
            }
            set => configurationSpecific = value;
        }
    }
}

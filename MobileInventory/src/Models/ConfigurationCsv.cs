/*
 * Settings for CSV import and export: lists of fields, field names and connected fields, header
 * flags for reading and writing, the separator and the record delimiter.
 */
using System.Collections.Generic;
using SQLite;

namespace MobileInventory.Models
{
    public class ConfigurationCsv
    {
        public List<string> Fields { get; set; }
        public List<string> FieldNames { get; set; }
        public List<string> ConnectedFields { get; set; }
        public bool IsFirstRowHeaders { get; set; }
        public List<string> UploadedFields { get; set; }
        public string Separator { get; set; }
        public bool ExportWithHeaders { get; set; }
        public string RecordDelimiter { get; set; }
    }
}

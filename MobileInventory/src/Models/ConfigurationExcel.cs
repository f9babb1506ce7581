/*
 * Settings for Excel import and export: lists of fields, field names and connected fields, header
 * flags, and the height and width used for images.
 */
using System.Collections.Generic;

namespace MobileInventory.Models
{
    public class ConfigurationExcel
    {
        public List<string> Fields { get; set; }
        public List<string> FieldNames { get; set; }
        public List<string> ConnectedFields { get; set; }
        public bool IsFirstRowHeaders { get; set; }
        public List<string> UploadedFields { get; set; }
        public bool ExportWithHeaders { get; set; }
        public double ImageHeight { get; set; }
        public double ImageWidth { get; set; }
    }
}

/*
 * Settings for JSON exchange: lists of fields, field names and connected fields, plus a Url.
 */
using System.Collections.Generic;

namespace MobileInventory.Models
{
    public class ConfigurationJson
    {
        public List<string> Fields { get; set; }
        public List<string> FieldNames { get; set; }
        public List<string> ConnectedFields { get; set; }
        public string Url { get; set; }
    }
}

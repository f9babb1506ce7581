/*
 * Pairs a field name with a list of values to filter that field by.
 */
using System.Collections.Generic;

namespace MobileInventory.Helpers
{
    public class FilterField
    {
        public string Name { get; set; }
        public List<string> Value { get; set; }
    }
}

/*
 * Pairs one preference key with its boxed value for bulk export and import.
 */
namespace MobileInventory.Helpers.Classes
{
    public class PreferencesItem
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }
}

/*
 * Tells whether a configuration imports, exports or updates data.
 */
namespace MobileInventory.Models
{
    public enum ImportExportConfigurationType
    {
        Import,
        Export,
        Update
    }
}

/*
 * Enumerates the provider choices for an import or export configuration.
 */
namespace MobileInventory.Models
{
    public enum ImportExportConfigurationProvider
    {
        Excel,
        MSSQL,
        MySQL,
        PostgreSQL,
        Csv
        ,
        Json
    }
}

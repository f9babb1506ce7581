/*
 * Enumerates seven kinds of data set, from custom fields to users.
 */
namespace MobileInventory.ViewModels
{
    public enum DataSets
    {
        CustomFields,
        Categories,
        Tags,
        Documents,
        MeasurementUnits,
        Storages,
        Users
    }
}

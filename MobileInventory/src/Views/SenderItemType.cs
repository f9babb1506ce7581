/*
 * Enumerates thirteen kinds of entity a sender can refer to, from List and User through ListItem
 * and ExamineItem.
 */
namespace MobileInventory.Views
{
    public enum SenderItemType
    {
        List,
        User,
        Item,
        CustomField,
        Category,
        Tag,
        Storage,
        MeasurementUnit,
        ListType,
        ImportExportConfiguration,
        DeletedList,
        ListItem,
        ExamineItem
    }
}

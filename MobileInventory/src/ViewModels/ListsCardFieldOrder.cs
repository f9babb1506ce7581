namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Pairs a list card field name with its display position.
    /// </summary>
    public class ListsCardFieldOrder
    {
        public string FieldName { get; set; }
        public int Order { get; set; }
    }
}

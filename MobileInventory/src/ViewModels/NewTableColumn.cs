namespace MobileInventory.ViewModels
{
    /// <summary>
    /// A column of a table created on an SQL server: its name and its SQL type.
    /// </summary>
    public class NewTableColumn
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}

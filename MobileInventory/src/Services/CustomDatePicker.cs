namespace MobileInventory.Services
{
    /// <summary>
    /// The filters' date picker: a date picker that may hold no date.
    /// </summary>
    public class CustomDatePicker : CustomNullableDatePicker
    {
    }
}

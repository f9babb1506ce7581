namespace MobileInventory.Views
{
    /// <summary>
    /// The item template the layout (MeasurementUnitsPage.Layout) names: MeasurementUnitsPage.ItemTemplate's.
    /// </summary>
    public partial class MeasurementUnitsPage
    {
        private object LoadItemTemplate() => LoadMeasurementUnitTemplate();
    }
}

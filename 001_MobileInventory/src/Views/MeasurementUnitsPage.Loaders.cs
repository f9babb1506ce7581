namespace MobileInventory.Views
{
    /// <summary>
    /// The item template the layout (MeasurementUnitsPage.2) names: MeasurementUnitsPage.3's.
    /// </summary>
    public partial class MeasurementUnitsPage
    {
        private object LoadItemTemplate() => LoadMeasurementUnitTemplate();
    }
}

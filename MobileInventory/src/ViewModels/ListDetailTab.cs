/*
 * Enumerates the three list detail tabs: single, batch and camera.
 */
namespace MobileInventory.ViewModels
{
    public enum ListDetailTab
    {
        Single, 
        Batch,
        Camera
    }
}

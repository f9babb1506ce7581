/*
 * Two-state outcome of a response: success or error.
 */
namespace MobileInventory.Models
{
    public enum ResponseType
    {
        Success,
        Error
    }
}

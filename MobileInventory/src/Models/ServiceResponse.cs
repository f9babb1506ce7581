/*
 * Result wrapper: an untyped response object, a ResponseType and an error message.
 */
namespace MobileInventory.Models
{
    public class ServiceResponse
    {
        public object ResponseObject { get; set; }
        public ResponseType ResponseType { get; set; }
        public string ErrorMessage { get; set; }
    }
}

/*
 * Declares one call taking a directory name and returning a string.
 */
namespace MobileInventory.Services
{
    public interface ICreateDirectory
    {
        string CreateDirectory(string directoryName);
    }
}

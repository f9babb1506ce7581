using System.Threading.Tasks;

namespace MobileInventory.Services
{
    /// <summary>
    /// Creates an empty file at path in the platform's shared storage.
    /// </summary>
    public interface ICreateFile
    {
        Task CreateFile(string path);
    }
}

using System.Threading.Tasks;

namespace MobileInventory.Services
{
    /// <summary>
    /// The app's database connection: makes sure the tables, seed rows and stock triggers are in
    /// place.
    /// </summary>
    public interface IDatabaseConnection
    {
        Task RecreateTablesAsync();
    }
}

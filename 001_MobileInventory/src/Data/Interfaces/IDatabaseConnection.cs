using System.Threading.Tasks;

namespace MobileInventory.Data.Interfaces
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

/*
 * Declares one awaitable call that returns a DateTime for the current moment.
 */
using System;
using System.Threading.Tasks;

namespace MobileInventory.Services 
{
    public interface IInternetTimeService
    {
        Task<DateTime> GetCurrentDateTime();
    }
}

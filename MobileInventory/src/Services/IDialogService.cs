/*
 * Declares awaitable dialogs: a one-button alert, a two-button alert returning a bool, and a text
 * prompt.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileInventory.Services
{
    public interface IDialogService
    {
        Task DisplayAlert(string title, string message, string cancel);
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
        /// <summary>
        /// Every argument after message has a default, so callers may pass only title and message.
        /// </summary>
        Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "");
    }
}

using System.Threading.Tasks;
using MobileInventory.Resources;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    /// <summary>
    /// Deleting the shown list from the list's options: after the user confirms, the lists page
    /// deletes it and closes this page.
    /// </summary>
    public partial class ListDetailPage
    {
        private async Task DeleteShownListConfirmation()
        {
            if (await DisplayAlert(AppResources.Delete, AppResources.DeleteListText, AppResources.Yes, AppResources.No))
            {
                CleanUp();
                MessagingCenter.Send(this, "DeleteListFromDetail", listId);
            }
        }
    }
}

/*
 * Builds the option list of a context menu from the kind of record and relays the chosen option.
 * AddContextMenuOptions appends options in display order through Add, and
 * ContextMenuOptionSelectedCommand sends the picked option as DoSelected.
 */
using System.Collections.ObjectModel;
using MobileInventory.Resources;
using MobileInventory.Views;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// The actions a record's context menu offers, by the kind of record. Choosing one sends
    /// "DoSelected" with it to the popup.
    /// </summary>
    public class ContextMenuPopupPageViewModel
    {
        /// <summary>
        /// Only ever appended to; calling AddContextMenuOptions twice on one instance lists every
        /// option twice.
        /// </summary>
        public ObservableCollection<ContextMenuOption> ContextMenuOptions { get; } = new ObservableCollection<ContextMenuOption>();

        public Command ContextMenuOptionSelectedCommand { get; }

        public ContextMenuPopupPageViewModel()
        {
            ContextMenuOptionSelectedCommand = new Command<ContextMenuOption>(option => MessagingCenter.Send(this, "DoSelected", option));
        }

        /// <summary>
        /// isOnlyStorage: the storage is the last one, which can't be deleted.
        /// </summary>
        public void AddContextMenuOptions(SenderItemType itemType, bool isOnlyStorage)
        {
            // Each case adds options in the order they are shown; destructive actions are red and
            // the rest black.
            switch (itemType)
            {
                case SenderItemType.List:
                    Add(AppResources.Items, "\uF03A");
                    Add(AppResources.Edit, "\uF044");
                    Add(AppResources.ExportAction, "\uF56E");
                    Add(AppResources.Delete, "\uF2ED", Color.Red);
                    break;
                case SenderItemType.DeletedList:
                    Add(AppResources.Items, "\uF03A");
                    Add(AppResources.Edit, "\uF044");
                    Add(AppResources.ExportAction, "\uF56E");
                    Add(AppResources.Return, "\uF2EA");
                    Add(AppResources.DeleteForever, "\uF1F8", Color.Red);
                    break;
                case SenderItemType.Storage:
                    Add(AppResources.SetAsCurrentStorage, "\uF058");
                    Add(AppResources.Edit, "\uF044");
                    // Delete is left out when isOnlyStorage is true, so the last storage offers
                    // only two actions.
                    if (!isOnlyStorage)
                        Add(AppResources.Delete, "\uF2ED", Color.Red);
                    break;
                case SenderItemType.MeasurementUnit:
                    Add(AppResources.Edit, "\uF044");
                    Add(AppResources.SetAsDefault, "\uF005");
                    Add(AppResources.Delete, "\uF2ED", Color.Red);
                    break;
                case SenderItemType.ImportExportConfiguration:
                    Add(AppResources.Edit, "\uF044");
                    Add(AppResources.Copy, "\uF0C5");
                    Add(AppResources.SetAsDefault, "\uF005");
                    Add(AppResources.ExportAction, "\uF56E");
                    Add(AppResources.Delete, "\uF2ED", Color.Red);
                    break;
                // Any other record kind gets just Edit and Delete.
                default:
                    Add(AppResources.Edit, "\uF044");
                    Add(AppResources.Delete, "\uF2ED", Color.Red);
                    break;
            }
        }

        private void Add(string name, string icon, Color? textColor = null)
        {
            // A null colour means black.
            ContextMenuOptions.Add(new ContextMenuOption { Name = name, Icon = icon, TextColor = textColor ?? Color.Black });
        }
    }
}

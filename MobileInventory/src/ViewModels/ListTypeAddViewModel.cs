/*
 * Drives the add and edit form for a document: the constructor builds one chip per StockChange
 * value and, when given an id, loads the existing document into the name and chip state. Select
 * keeps at most one chip selected and recolours it, so the chosen chip is the only source of the
 * stock change when saving. Saving maps the chip's localized name back to the enum, inserts or
 * updates through IListTypesService, and on success tells the opening list to reload and the page
 * to close.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MobileInventory.Data.Interfaces;
using MobileInventory.Models;
using MobileInventory.Resources;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Adds or edits a document (list type): its name and, optionally, the stock change its lists
    /// get. Tapping the chosen stock change again clears it, so the document presets none.
    /// </summary>
    public class ListTypeAddViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Chooses which reload message Save sends, so the page that opened this form is the one
        /// refreshed.
        /// </summary>
        private readonly bool _isFromSelect;
        /// <summary>
        /// Null when adding; when set, Save updates this same object, so its id carries through to
        /// the update.
        /// </summary>
        private ListType _editListType;
        private string listTypeName;

        public ObservableCollection<ChipItem> ListStockChangeTypes { get; } = new ObservableCollection<ChipItem>();
        public Command ListStockChangeTypeSelectedCommand { get; }
        public Command SaveListTypeCommand { get; }
        public string ViewTitle { get; }

        public string ListTypeName
        {
            get => listTypeName;
            set { listTypeName = value; OnPropertyChanged(); }
        }

        public ListTypeAddViewModel(int? listTypeId, bool isFromSelect)
        {
            _isFromSelect = isFromSelect;
            ViewTitle = string.Format(listTypeId.HasValue ? AppResources.EditWithParameter : AppResources.AddWithParameter, AppResources.Document);
            // Chips start unselected and grey, in the order Enum.GetValues returns the enum's
            // values.
            foreach (StockChange stockChange in Enum.GetValues(typeof(StockChange)))
                ListStockChangeTypes.Add(new ChipItem { Name = stockChange.GetLocalizedEnum(), IsSelected = false, BackgroundColor = Color.FromHex("#EEEEEE"), TextColor = Color.Black });
            // Passing the negation makes a tap on the selected chip deselect it, leaving the
            // document with no preset stock change.
            ListStockChangeTypeSelectedCommand = new Command<ChipItem>(chip => Select(chip, !chip.IsSelected));
            SaveListTypeCommand = new Command(() => ExecuteSaveListTypeCommand());
            if (listTypeId.HasValue)
                LoadListType(listTypeId.Value);
        }

        private void Select(ChipItem chip, bool isSelected)
        {
            // Deselects every other selected chip through this same method, so their colours reset
            // too and at most one chip stays selected.
            foreach (var other in ListStockChangeTypes.Where(c => c.IsSelected && c != chip))
                Select(other, false);
            chip.IsSelected = isSelected;
            // Colours come from the app resources PrimaryColor and OnPrimaryColor, so those keys
            // must exist for the lookup to succeed.
            chip.BackgroundColor = isSelected ? (Color)Application.Current.Resources["PrimaryColor"] : Color.FromHex("#EEEEEE");
            chip.TextColor = isSelected ? (Color)Application.Current.Resources["OnPrimaryColor"] : Color.Black;
        }

        private async void LoadListType(int listTypeId)
        {
            var response = await DependencyService.Get<IListTypesService>().GetListType(listTypeId);
            // Runs after the constructor returns because the method is async void; a failed
            // response leaves the form blank and _editListType null.
            if (response.ResponseType == ResponseType.Success && response.ResponseObject is ListType listType)
            {
                _editListType = listType;
                ListTypeName = listType.Name;
                // The stored int is cast to the enum and matched by localized name; First throws
                // if no chip carries that name.
                if (listType.StockChange.HasValue)
                    Select(ListStockChangeTypes.First(c => c.Name == ((StockChange)listType.StockChange.Value).GetLocalizedEnum()), true);
            }
        }

        public async void ExecuteSaveListTypeCommand()
        {
            // Only a null or empty name is rejected; a name made of spaces passes.
            if (string.IsNullOrEmpty(ListTypeName))
            {
                MessagingCenter.Send(this, "DisplayError", AppResources.DocumentNameRequired);
                return;
            }
            var listType = _editListType ?? new ListType();
            listType.Name = ListTypeName;
            var chosen = ListStockChangeTypes.FirstOrDefault(c => c.IsSelected);
            // Maps the chip text back by comparing each enum value's localized name, so if two
            // values shared the same text the first would be chosen.
            listType.StockChange = chosen == null ? (int?)null : (int)Enum.GetValues(typeof(StockChange)).Cast<StockChange>().First(s => s.GetLocalizedEnum() == chosen.Name);
            var service = DependencyService.Get<IListTypesService>();
            var response = _editListType != null ? await service.UpdateListType(listType) : await service.InsertListType(listType);
            // On a failed save the form stays open and no message is sent.
            if (response.ResponseType != ResponseType.Success)
                return;
            // The reload message goes out before the close message.
            MessagingCenter.Send(this, _isFromSelect ? "ReloadListTypesListFromSelect" : "ReloadListTypesList");
            MessagingCenter.Send(this, "CleanUpOnClose");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

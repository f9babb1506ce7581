/*
 * Lists documents for picking one: it loads them through IListTypesService into a full list, and
 * every load or search change rebuilds the shown collection from it. A row is marked selected when
 * its id equals the current selection's, and selected rows sort first. A tap sends CleanUpOnClose
 * and then ListTypeSelected, carrying either the tapped row or, when that row was already
 * selected, a placeholder row that clears the choice.
 */
using System;
using System.Collections.Generic;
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
    /// Picks the document (list type) of a list. Tapping the current one again clears the choice.
    /// SearchText filters by name.
    /// </summary>
    public class ListTypeSelectViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// May be null; the null-conditional reads in LoadListTypes allow for that.
        /// </summary>
        private readonly ListTypeDisplay _currentSelection;
        private bool isSearch;
        private string searchText;
        private ListTypeDisplay selectedListType;

        /// <summary>
        /// The full loaded set; ListTypes is the filtered, sorted view rebuilt from it.
        /// </summary>
        public List<ListTypeDisplay> ListTypesList { get; set; } = new List<ListTypeDisplay>();
        public ObservableCollection<ListTypeDisplay> ListTypes { get; set; } = new ObservableCollection<ListTypeDisplay>();
        public Command ListTypeSelectCommand { get; }

        public bool IsVisibleClearSearch => !string.IsNullOrEmpty(SearchText);

        public bool IsSearch
        {
            get => isSearch;
            set { isSearch = value; OnPropertyChanged(); }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsVisibleClearSearch));
                    // Filters again on every change of text, so the list narrows while the user
                    // types.
                    ShowListTypes();
                }
            }
        }

        public ListTypeDisplay SelectedListType
        {
            get => selectedListType;
            set { selectedListType = value; OnPropertyChanged(); }
        }

        public ListTypeSelectViewModel(ListTypeDisplay currentSelection)
        {
            _currentSelection = currentSelection;
            ListTypeSelectCommand = new Command<ListTypeDisplay>(tappedItem => ExecuteListTypeSelectCommand(tappedItem));
            LoadListTypes();
        }

        public async void LoadListTypes()
        {
            var response = await DependencyService.Get<IListTypesService>().GetListTypes();
            if (response.ResponseType != ResponseType.Success)
                return;
            // Expects a success response to carry a List<ListType>; the stock change int indexes a
            // four-entry icon array, so it must lie from 0 to 3, and Name.First throws on an empty
            // name.
            ListTypesList = ((List<ListType>)response.ResponseObject).Select(listType => new ListTypeDisplay
            {
                ListTypeId = listType.ListTypeId,
                Name = listType.Name,
                StockChange = (StockChange?)listType.StockChange,
                StockChangeIcon = listType.StockChange.HasValue ? new[] { "\uF319", "\uF318", "\uF15B", "\uF316" }[listType.StockChange.Value] : null,
                IconText = listType.Name.First().ToString().ToUpper(),
                IsSelected = listType.ListTypeId == _currentSelection?.ListTypeId,
                NotSelected = listType.ListTypeId != _currentSelection?.ListTypeId,
                IconBackgroundColor = Color.WhiteSmoke,
                TextColor = Color.Black
            }).ToList();
            // Runs only after the full list is replaced, so search text typed before loading
            // finished is applied at this point.
            ShowListTypes();
        }

        private void ShowListTypes()
        {
            // Case-insensitive substring match, so "doc" matches "Documents".
            var shown = string.IsNullOrEmpty(SearchText) ? ListTypesList : ListTypesList.Where(l => l.Name.ToLower().Contains(SearchText.ToLower()));
            // A new collection is assigned rather than edited, so the explicit change event is
            // what makes the view pick it up; true sorts before false, then rows go by name.
            ListTypes = new ObservableCollection<ListTypeDisplay>(shown.OrderByDescending(l => l.IsSelected).ThenBy(l => l.Name));
            OnPropertyChanged(nameof(ListTypes));
        }

        public void ExecuteListTypeSelectCommand(ListTypeDisplay tappedItem)
        {
            MessagingCenter.Send(this, "CleanUpOnClose");
            // The placeholder has no id and grey text, which tells the receiver that no document
            // is chosen.
            MessagingCenter.Send(this, "ListTypeSelected", tappedItem.IsSelected
                ? new ListTypeDisplay { Name = AppResources.Document, TextColor = Color.FromHex("9E9E9E") }
                : tappedItem);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

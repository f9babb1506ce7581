/*
 * Backs a user picker that loads the user list once, marks the user passed in as the current
 * choice and keeps a searchable view of the list for binding. Typing into SearchText starts a
 * search that waits briefly, then rebuilds Users from the full UsersList. Only the newest search
 * survives, because each call cancels the one before it. A tap on a user sends "ClearUpOnClose"
 * and then a "UserSelected" message through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MobileInventory.Models;
using MobileInventory.Resources;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    public partial class UserSelectViewModel : INotifyPropertyChanged
    {
        private bool isSearch;
        private string searchText;
        private bool isVisibleClearSearch;
        private UserDisplay selectedUser;
        /// <summary>
        /// The user passed in at construction, compared by UserId to set IsSelected and NotSelected
        /// on each loaded user.
        /// </summary>
        private UserDisplay currentSelection;
        /// <summary>
        /// Belongs to the latest search and is replaced on every call, so a pending earlier search
        /// can be cancelled.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The full list that each search filters or sorts into Users.
        /// </summary>
        public List<UserDisplay> UsersList { get; set; }

        public bool IsSearch
        {
            get { return isSearch; }
            set
            {
                if (isSearch != value)
                {
                    isSearch = value;
                    OnPropertyChanged(nameof(IsSearch));
                }
            }
        }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    // The clear button shows only while there is text, and every change starts a
                    // new search.
                    IsVisibleClearSearch = !string.IsNullOrEmpty(searchText);
                    SearchItems();
                }
            }
        }

        public bool IsVisibleClearSearch
        {
            get { return isVisibleClearSearch; }
            set
            {
                if (isVisibleClearSearch != value)
                {
                    isVisibleClearSearch = value;
                    OnPropertyChanged(nameof(IsVisibleClearSearch));
                }
            }
        }

        public UserDisplay SelectedUser
        {
            get { return selectedUser; }
            set
            {
                if (selectedUser != value)
                {
                    selectedUser = value;
                    OnPropertyChanged(nameof(SelectedUser));
                }
            }
        }

        public Command UserSelectCommand { get; set; }

        /// <summary>
        /// Searches replace this collection rather than changing its items, so SearchItems raises
        /// PropertyChanged for it itself.
        /// </summary>
        public ObservableCollection<UserDisplay> Users { get; set; } = new ObservableCollection<UserDisplay>();

        public UserSelectViewModel(UserDisplay currentSelection)
        {
            UserSelectCommand = new Command<UserDisplay>(tappedItem => ExecuteUserSelectCommand(tappedItem));
            this.currentSelection = currentSelection;
            // LoadUsers is async void, so the constructor returns before the list arrives.
            LoadUsers();
        }

        /// <summary>
        /// Loads the users; the current selection comes first, marked as selected.
        /// </summary>
        public async void LoadUsers()
        {
            var response = await DependencyService.Get<Data.Interfaces.IUserService>().GetUsers();
            // On failure UsersList is left unset, so no users are shown.
            if (response.ResponseType != ResponseType.Success)
                return;
            // IconText is the first letter upper-cased, so "maria" gives "M". IsSelected and
            // NotSelected are always opposites.
            UsersList = ((List<User>)response.ResponseObject).Select(user => new UserDisplay
            {
                UserId = user.UserId,
                Name = user.Name,
                IconText = user.Name.First().ToString().ToUpper(),
                IsSelected = user.UserId == currentSelection?.UserId,
                NotSelected = user.UserId != currentSelection?.UserId,
                IconBackgroundColor = Color.WhiteSmoke,
                TextColor = Color.Black
            }).ToList();
            // The selected-first ordering is applied here, when there is no search text.
            SearchItems();
        }

        public void ExecuteUserSelectCommand(UserDisplay tappedItem)
        {
            // Sent before the selection message on both paths.
            MessagingCenter.Send(this, "ClearUpOnClose");
            // Tapping the user who is already selected clears the choice: a grey placeholder named
            // with the User resource is sent in place of the user.
            if (tappedItem.IsSelected)
            {
                MessagingCenter.Send(this, "UserSelected", new UserDisplay
                {
                    Name = AppResources.User,
                    TextColor = Color.FromHex("9E9E9E")
                });
                return;
            }
            MessagingCenter.Send(this, "UserSelected", tappedItem);
        }

        public async void SearchItems()
        {
            // If "a" and then "an" are typed within 300 ms, the "a" search is cancelled during its
            // delay and only "an" runs.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            try
            {
                if (!string.IsNullOrEmpty(searchText))
                {
                    // With empty text there is no delay, so clearing the search restores the full
                    // list at once.
                    await Task.Delay(300, cancellationToken);
                }

                if (cancellationToken.IsCancellationRequested)
                    return;

                // The match is a case-insensitive substring test, so "an" finds both "Ann" and
                // "Dan".
                Users = !string.IsNullOrEmpty(searchText)
                    ? new ObservableCollection<UserDisplay>(UsersList.Where(u => u.Name.ToLower().Contains(searchText.ToLower())))
                    : new ObservableCollection<UserDisplay>(UsersList.OrderByDescending(u => u.IsSelected).ThenBy(u => u.Name));
                OnPropertyChanged(nameof(Users));
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Other errors are reported as a "DisplayError" message and not thrown, since
                // nothing awaits this async void method.
                MessagingCenter.Send(this, "DisplayError", ex.Message);
            }
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

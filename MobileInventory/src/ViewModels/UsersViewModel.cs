/*
 * Shows a list of users fetched through the IUserService found by DependencyService, lets the user
 * select rows, and deletes users. UserDisplay holds the per-row display state and raises change
 * notices. UsersViewModel keeps the same UserDisplay objects in two collections, a plain list in
 * load order and an observable one sorted by descending id. Selection mode is entered by a long
 * press or a badge tap, and it is left through the end-selection command or a bulk delete.
 * Navigation, selection changes and exit are not done here but sent as MessagingCenter messages,
 * and IsNavigating blocks a second navigation message until it is cleared.
 */
using MobileInventory.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MobileInventory.ViewModels;
using System.Runtime.CompilerServices;
using MobileInventory.Data;
using MobileInventory.Data.Interfaces;
using Syncfusion.XForms.EffectsView;
using System.ComponentModel;
using Xamarin.Forms;

namespace MobileInventory.ViewModels
{
    #region UserDisplay

    /// <summary>
    /// State for one row of the users list; each setter raises PropertyChanged only on a real
    /// change. The view model always sets IsSelected and NotSelected as opposites, so either can be
    /// bound directly.
    /// </summary>
    public class UserDisplay : INotifyPropertyChanged
    {
        private int? userId;
        private string name;
        private Xamarin.Forms.Color iconBackgroundColor;
        private bool isSelected;
        private bool notSelected;
        private string iconText;
        private Xamarin.Forms.Color backgroundColor;
        private Xamarin.Forms.Color? textColor;
        private string badgeText;
        /// <summary>
        /// ToggleSelection sets Ripple when a row is deselected and None when it is selected.
        /// </summary>
        private SfEffects touchDownEffect;

        public int? UserId
        {
            get => userId;
            set
            {
                if (userId != value)
                {
                    userId = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public Xamarin.Forms.Color IconBackgroundColor
        {
            get => iconBackgroundColor;
            set
            {
                if (iconBackgroundColor != value)
                {
                    iconBackgroundColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool NotSelected
        {
            get => notSelected;
            set
            {
                if (notSelected != value)
                {
                    notSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public string IconText
        {
            get => iconText;
            set
            {
                if (iconText != value)
                {
                    iconText = value;
                    OnPropertyChanged();
                }
            }
        }

        public Xamarin.Forms.Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (backgroundColor != value)
                {
                    backgroundColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public Xamarin.Forms.Color? TextColor
        {
            get => textColor;
            set
            {
                if (textColor != value)
                {
                    textColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public string BadgeText
        {
            get => badgeText;
            set
            {
                if(badgeText != value)
                {
                    badgeText = value;
                    OnPropertyChanged();
                }
            }
        }

        public SfEffects TouchDownEffect
        {
            get => touchDownEffect;
            set
            {
            if (touchDownEffect != value)
                {
                    touchDownEffect = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #endregion

    public class UsersViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Selection mode flag and its inverse; every method here that changes one also sets the
        /// other.
        /// </summary>
        private bool isSelection;
        private bool notSelection;
        private int selectedCount;
        /// <summary>
        /// A public field rather than a property, so changing it raises no notice. It is set to
        /// true before each navigation message, and nothing in this class sets it back to false.
        /// </summary>
        public bool IsNavigating;
        /// <summary>
        /// Set by a long press and cleared by the next tap, which then returns without doing
        /// anything else, so that tap neither toggles the row back nor navigates.
        /// </summary>
        private bool _isLongPress;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// LoadUsers replaces this instance instead of filling it, which is why it raises
        /// PropertyChanged for Users by name afterwards.
        /// </summary>
        public ObservableCollection<UserDisplay> Users { get; set; } = new ObservableCollection<UserDisplay>();
        /// <summary>
        /// Holds the same row objects as Users but in the order the service returned them; lookups
        /// by id and ending selection go through this list.
        /// </summary>
        public List<UserDisplay> UsersList { get; set; }

        public bool IsSelection
        {
            get => isSelection;
            set
            {
                if (isSelection != value)
                {
                    isSelection = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool NotSelection
        {
            get => notSelection;
            set
            {
                if (notSelection != value)
                {
                    notSelection = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Kept in step by ToggleSelection, which adds or removes one, and by
        /// ExecuteEndSelectionCommand; DeleteSelectedUsers sets it to 0.
        /// </summary>
        public int SelectedCount
        {
            get => selectedCount;
            set
            {
                if (selectedCount != value)
                {
                    selectedCount = value;
                    OnPropertyChanged();
                }
            }
        }

        public Xamarin.Forms.Command AddUserCommand { get; set; }
        public Xamarin.Forms.Command EndSelectionCommand { get; set; }
        public Xamarin.Forms.Command CollectionViewLongPressCommand { get; set; }
        public Xamarin.Forms.Command CollectionViewTapCommand { get; set; }
        public Xamarin.Forms.Command BadgeTapCommand { get; set; }
        public Xamarin.Forms.Command BackCommand { get; set; }

        /// <summary>
        /// The generic commands hand the bound parameter to their handler as a UserDisplay.
        /// LoadUsers is async void, so the constructor returns before any users arrive and cannot
        /// observe a failure in the load.
        /// </summary>
        public UsersViewModel()
        {
            AddUserCommand = new Xamarin.Forms.Command(() => ExecuteAddUserCommand());
            EndSelectionCommand = new Xamarin.Forms.Command(() => ExecuteEndSelectionCommand());
            CollectionViewLongPressCommand = new Xamarin.Forms.Command<UserDisplay>((UserDisplay longPressedItem) => ExecuteCollectionViewLongPressCommand(longPressedItem));
            CollectionViewTapCommand = new  Xamarin.Forms.Command<UserDisplay>((UserDisplay tappedItem) => ExecuteCollectionViewTapCommand(tappedItem));
            BadgeTapCommand = new Xamarin.Forms.Command<UserDisplay>((UserDisplay tappedItem) => ExecuteBadgeTapCommand(tappedItem));
            BackCommand = new Xamarin.Forms.Command(() => ExecuteBackCommand());

            NotSelection = true;
            LoadUsers();
        }

        /// <summary>
        /// Each user becomes an unselected row whose badge is the upper-cased first character of
        /// the name; an empty or null name makes First throw. UsersList is replaced before the
        /// await, so on a non-success response it stays empty while Users keeps its previous
        /// contents.
        /// </summary>
        public async void LoadUsers()
        {
            UsersList = new List<UserDisplay>();

            var resp = await DependencyService.Get<IUserService>().GetUsers();
            if (resp.ResponseType == ResponseType.Success)
            {
                // ResponseObject is cast to List<User>; any other runtime type throws
                // InvalidCastException.
                foreach (var i in ((List<User>)resp.ResponseObject))
                {
		    UserDisplay d = new UserDisplay {
                        UserId = i.UserId,
                        Name = i.Name,
                        BadgeText = i.Name.First().ToString().ToUpper(),
                        IsSelected = false,
                        NotSelected = true,
                        BackgroundColor = Xamarin.Forms.Color.White,
                        IconBackgroundColor = Xamarin.Forms.Color.WhiteSmoke,
                        TouchDownEffect = SfEffects.Ripple
                    };
                    UsersList.Add(d);
                }
                
                // Sorts by descending UserId, so ids 3, 7, 5 show as 7, 5, 3; a null id compares
                // lowest and so comes last.
                Users = new ObservableCollection<UserDisplay>(UsersList.OrderByDescending(l => l.UserId));
                OnPropertyChanged(nameof(Users));
            }      
        }

        /// <summary>
        /// Sends the add-page message only when no navigation is pending, so a repeated tap sends
        /// nothing.
        /// </summary>
        public void ExecuteAddUserCommand()
        {
            if (!IsNavigating)
            {
                IsNavigating = true;
                MessagingCenter.Send<UsersViewModel>(this, "GoToUserAddPage");
            }
        }

        /// <summary>
        /// Enters selection mode if it is not already on and toggles the pressed row; the flag
        /// makes the following tap return early.
        /// </summary>
        public void ExecuteCollectionViewLongPressCommand(UserDisplay longPressedItem)
        {
            _isLongPress = true;
            if (!IsSelection)
            {
                IsSelection = true;
                NotSelection = false;
            }
            ToggleSelection(longPressedItem);
        }

        /// <summary>
        /// Three cases are checked in order. A tap right after a long press is swallowed, a tap in
        /// selection mode toggles the row, and otherwise the row's id is sent for editing, guarded
        /// by IsNavigating. A null UserId makes the int cast throw.
        /// </summary>
        public void ExecuteCollectionViewTapCommand(UserDisplay tappedItem)
        {
            if (_isLongPress)
            {
                _isLongPress = false;
                return;
            }
            if (IsSelection)
            {
                ToggleSelection(tappedItem);
                return;
            }
            if(!IsNavigating)
            {
                IsNavigating = true;
                MessagingCenter.Send<UsersViewModel, int>(this, "GoToUserEdit", (int)tappedItem.UserId);
            }
        }
        /// <summary>
        /// Works like a long press but does not set the long-press flag, so the next tap is handled
        /// normally.
        /// </summary>
        public void ExecuteBadgeTapCommand(UserDisplay tappedItem)
        {
            if (!IsSelection)
            {
                IsSelection = true;
                NotSelection = false;
            }
            ToggleSelection(tappedItem);
        }

        /// <summary>
        /// Resets the look of the selected rows only and takes one off SelectedCount per row, so a
        /// count of 2 with two selected rows ends at 0. It then leaves selection mode and sends one
        /// deselect-all message instead of a message per row.
        /// </summary>
        public void ExecuteEndSelectionCommand()
        {
            var items = UsersList.Where(l => l.IsSelected).ToList();
            foreach(var i in items)
            {
                i.IsSelected = false;
                i.NotSelected = true;
                i.BackgroundColor = Xamarin.Forms.Color.White;
                i.IconBackgroundColor = Xamarin.Forms.Color.WhiteSmoke;
                SelectedCount--;           
            }
            IsSelection = false;
            NotSelection = true;

            MessagingCenter.Send<UsersViewModel>(this, "UsersDeselectAllItems");
        }

        /// <summary>
        /// Only sends the CleanUpAndExit message; no state changes here.
        /// </summary>
        public void ExecuteBackCommand()
        {
            MessagingCenter.Send<UsersViewModel>(this, "CleanUpAndExit");
        }

        /// <summary>
        /// Flips one row between selected and unselected, changing its colours, its touch effect
        /// and SelectedCount by one, and sends UserSelectItem or UserDeselectItem with the row.
        /// Selecting two rows and then deselecting one leaves SelectedCount at 1.
        /// </summary>
        public void ToggleSelection(UserDisplay item)
        {
            if (item.IsSelected)
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Xamarin.Forms.Color.White;
                item.IconBackgroundColor = Xamarin.Forms.Color.WhiteSmoke;
                item.TouchDownEffect = SfEffects.Ripple;
                SelectedCount--;
                MessagingCenter.Send<UsersViewModel, UserDisplay>(this, "UserDeselectItem", item);
            }
            else
            {
                item.IsSelected = true;
                item.NotSelected = false;
                item.BackgroundColor = Xamarin.Forms.Color.Transparent;
                item.IconBackgroundColor = Xamarin.Forms.Color.FromHex("#E1F5FE");
                item.TouchDownEffect = SfEffects.None;
                SelectedCount++;
                MessagingCenter.Send<UsersViewModel, UserDisplay>(this, "UserSelectItem", item);
            }
        }      

        /// <summary>
        /// Leaves selection mode and sets the count to zero before any delete call is made. The
        /// service is then called once per selected row, one row after another, and only rows whose
        /// delete succeeds are removed from the collections. Being async void, it returns to the
        /// caller at the first await.
        /// </summary>
        public async void DeleteSelectedUsers()
        {
            IsSelection = false;
            NotSelection = true;
            SelectedCount = 0;
            // Reverse walks Users from the lowest id upward, and ToList takes a copy, so removing
            // rows inside the loop does not disturb the enumeration.
            var items = Users.Where(l => l.IsSelected).Reverse().ToList();
            foreach(var i in items)
            {
               var resp = await DependencyService.Get<IUserService>().DeleteUser((int)i.UserId);
               if(resp.ResponseType == ResponseType.Success)
               {
                    // Both collections hold the same objects, so the row found by id in UsersList
                    // is the same reference removed from Users.
                    var u = UsersList.Where(l => l.UserId == i.UserId).FirstOrDefault();
                    Users.Remove(u);
                    UsersList.Remove(u);
               }
            }

            // The removals already raise CollectionChanged on Users; this property notice is
            // raised even when no delete succeeded.
            OnPropertyChanged(nameof(Users));
        }

        /// <summary>
        /// Deletes one user by id. If no row has that id, FirstOrDefault yields null and both
        /// Remove calls return false without changing either collection.
        /// </summary>
        public async void DeleteUser(int userId)
        {
            var resp = await DependencyService.Get<IUserService>().DeleteUser(userId);
            if(resp.ResponseType == ResponseType.Success)
            {
                var i = UsersList.Where(u => u.UserId == userId).FirstOrDefault();
                Users.Remove(i);
                UsersList.Remove(i);
            }
            OnPropertyChanged(nameof(Users));
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Drives the tag picker. The constructor records the caller's current selection, sets the mode
 * flags from it and starts LoadTags. LoadTags asks ITagsService for all tags or only the named
 * ones, turns them into TagDisplay rows marked by id, and publishes them sorted through Tags.
 * Taps, long presses and badge taps reach the command handlers: in single mode a tap answers with
 * MessagingCenter messages that carry the choice and close the page, while multi-select goes
 * through ToggleSelection. Typing into SearchText runs a delayed filter of TagsList into a fresh
 * Tags collection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Threading;

using MobileInventory.Data.Interfaces;
using MobileInventory.Models;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Two modes. When tagsToDisplay is null (isSelectForAdd), all tags are shown and
    /// new ones can be added; otherwise only the given tags. In both, a tap picks a
    /// single tag and closes, and a long press or badge tap allows picking several.
    /// </summary>
    public class TagSelectViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Filled once in LoadTags with the very row objects shown in Tags. Later toggles leave it
        /// as loaded.
        /// </summary>
        private ObservableCollection<object> selectedTags;
        private bool isSearch;
        private string searchText;
        private bool isVisibleClearSearch;
        private bool isSelectForAdd;
        private bool isSelection;
        private bool isSelectButtonVisible;
        /// <summary>
        /// The caller's list, read only by LoadTags to learn which tag ids start selected. Its
        /// entries are not the row objects that get shown.
        /// </summary>
        private List<TagDisplay> currentSelection;
        /// <summary>
        /// Set by a long press and cleared by the tap that follows it, so that single tap is
        /// swallowed.
        /// </summary>
        private bool _isLongPress;

        /// <summary>
        /// Replaced on each search. Cancelling the old one makes an earlier search that is still
        /// waiting give up, so only the latest text is applied.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// The full loaded list in load order. Searches filter from here, so Tags may show only
        /// part of it.
        /// </summary>
        public List<TagDisplay> TagsList { get; set; }

        public ObservableCollection<object> SelectedTags
        {
            get => selectedTags;
            set
            {
                if (selectedTags != value)
                {
                    selectedTags = value;
                    OnPropertyChanged(nameof(SelectedTags));
                }
            }
        }
        public List<TagDisplay> SelectedTagsList { get; set; }

        public bool IsSearch
        {
            get => isSearch;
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
            get => searchText;
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    // Set before searching so the clear button tracks the text: "ab" shows it,
                    // while "" or null hides it.
                    IsVisibleClearSearch = !string.IsNullOrEmpty(searchText);
                    // Runs on every change of the text, each call cancelling the last. Equal text
                    // never reaches here because of the check above.
                    SearchItems();
                }
            }
        }
        public bool IsVisibleClearSearch
        {
            get => isVisibleClearSearch;
            set
            {
                if (isVisibleClearSearch != value)
                {
                    isVisibleClearSearch = value;
                    OnPropertyChanged(nameof(IsVisibleClearSearch));
                }
            }
        }
        public bool IsSelectForAdd
        {
            get => isSelectForAdd;
            set
            {
                if (isSelectForAdd != value)
                {
                    isSelectForAdd = value;
                    OnPropertyChanged(nameof(IsSelectForAdd));
                }
            }
        }
        public bool IsSelection
        {
            get => isSelection;
            set
            {
                if (isSelection != value)
                {
                    isSelection = value;
                    OnPropertyChanged(nameof(IsSelection));
                }
            }
        }
        public bool IsSelectButtonVisible
        {
            get => isSelectButtonVisible;
            set
            {
                if (isSelectButtonVisible != value)
                {
                    isSelectButtonVisible = value;
                    OnPropertyChanged(nameof(IsSelectButtonVisible));
                }
            }
        }
        public Command CollectionViewLongPressCommand { get; set; }
        public Command CollectionViewTapCommand { get; set; }
        public Command BadgeTapCommand { get; set; }

        /// <summary>
        /// Replaced, not refilled, by LoadTags and SearchItems, so views see new contents only
        /// through the PropertyChanged raised for Tags.
        /// </summary>
        public ObservableCollection<TagDisplay> Tags { get; set; } = new ObservableCollection<TagDisplay>();

        public TagSelectViewModel(List<TagDisplay> currentSelection, List<string> tagsToDisplay)
        {
            CollectionViewLongPressCommand = new Command<TagDisplay>((longPressedItem) => ExecuteCollectionViewLongPressCommand(longPressedItem));
            CollectionViewTapCommand = new Command<TagDisplay>((tappedItem) => ExecuteCollectionViewTapCommand(tappedItem));
            BadgeTapCommand = new Command<TagDisplay>((tappedItem) => ExecuteBadgeTapCommand(tappedItem));

            this.currentSelection = currentSelection;

            // Backing fields are set directly, so no PropertyChanged is raised while constructing.
            // currentSelection must not be null. Multi-select starts already on when more than one
            // tag is passed in.
            isSelectForAdd = tagsToDisplay == null;
            isSelectButtonVisible = currentSelection.Count > 1;
            isSelection = currentSelection.Count > 1;

            // LoadTags is async void, so the constructor returns before any tag exists, and its
            // failures cannot be awaited or caught here.
            LoadTags(tagsToDisplay);
        }

        public async void LoadTags(List<string> tagsToDisplay = null)
        {
            List<Tag> tagsListDb = new List<Tag>();

            // A null list means every tag; otherwise only the named ones are fetched. On a failed
            // response tagsListDb stays empty, so no rows are shown.
            if (tagsToDisplay == null)
            {
                ServiceResponse response = await DependencyService.Get<ITagsService>().GetTags();

                if (response.ResponseType == ResponseType.Success)
                {
                    // The cast needs ResponseObject to be a List<Tag>; anything else throws
                    // InvalidCastException.
                    tagsListDb = (List<Tag>)response.ResponseObject;
                }
            }
            else
            {
                ServiceResponse response = await DependencyService.Get<ITagsService>().GetCertainTags(tagsToDisplay);

                if (response.ResponseType == ResponseType.Success)
                {
                    tagsListDb = (List<Tag>)response.ResponseObject;
                }
            }

            var currentlySelectedItemIds = new List<int>();

            foreach (TagDisplay item in currentSelection)
            {
                // Every entry in currentSelection must have a TagId, because Value throws on
                // null.
                currentlySelectedItemIds.Add(item.TagId.Value);
            }

            TagsList = new List<TagDisplay>();

            foreach (Tag item in tagsListDb)
            {
                var tag = new TagDisplay();

                tag.TagId = item.TagId;
                tag.Name = item.Name;
                // Each tag is checked against the preselected ids. With ids {4, 9}, tag 9 starts
                // with IsSelected true and NotSelected false, and tag 2 the reverse.
                tag.IsSelected = currentlySelectedItemIds.Contains(item.TagId) ? true : false;
                tag.NotSelected = !currentlySelectedItemIds.Contains(item.TagId);
                tag.IconBackgroundColor = Color.WhiteSmoke;
                // The icon shows the name's first character in upper case, so "bolts" gives "B".
                // First throws on an empty name.
                tag.IconText = item.Name.First().ToString().ToUpper();
                tag.TextColor = Color.Black;

                TagsList.Add(tag);
            }

            // Selected rows go first, then each group is sorted by name. With Tools selected and
            // Axes and Bolts not, the order is Tools, Axes, Bolts.
            Tags = new ObservableCollection<TagDisplay>(TagsList
                                                                  .OrderByDescending(u => u.IsSelected)
                                                                  .ThenBy(u => u.Name));

            OnPropertyChanged(nameof(Tags));

            // Taken after sorting, so SelectedTagsList follows the display order.
            SelectedTagsList = Tags.Where(t => t.IsSelected)
                                               .ToList();

            SelectedTags = new ObservableCollection<object>();

            foreach (TagDisplay item in SelectedTagsList)
            {
                // Holds the same TagDisplay objects that are in Tags, not copies.
                SelectedTags.Add(Tags.Where(t => t.TagId == item.TagId)
                                                 .First());
            }
        }

        /// <summary>
        /// A long press starts picking several tags, in either mode; the touch-up that ends it
        /// is not a tap.
        /// </summary>
        public void ExecuteCollectionViewLongPressCommand(TagDisplay longPressedItem)
        {
            // The flag is raised before the toggle so the tap event fired when the finger lifts is
            // ignored. The badge handler also switches multi-select on.
            _isLongPress = true;
            ExecuteBadgeTapCommand(longPressedItem);
        }

        public void ExecuteCollectionViewTapCommand(TagDisplay tappedItem)
        {
            if (_isLongPress)
            {
                _isLongPress = false;
                return;
            }

            // In multi-select a tap only flips the row, and no message closes the page.
            if (IsSelection == true)
            {
                ToggleSelection(tappedItem);
            }
            else
            {
                // Tapping the item that is already chosen sends a placeholder with no
                // TagId and grey text. This clears the choice on the receiving screen.
                // Any other tap sends the item itself.
                if (tappedItem.IsSelected == true)
                {
                    MessagingCenter.Send(this, "TagSelected", new TagDisplay() { Name = MobileInventory.Resources.AppResources.Tags, TextColor = Color.FromHex("9E9E9E") });
                }
                else
                {
                    MessagingCenter.Send(this, "TagSelected", tappedItem);
                }
                MessagingCenter.Send(this, "CleanUpOnClose");
            }
        }

        public void ExecuteBadgeTapCommand(TagDisplay tappedItem)
        {
            // Nothing in this class sets IsSelection back to false, so once multi-select is on it
            // stays on for the rest of the picker's life.
            if (IsSelection == false)
            {
                IsSelection = true;
            }
            ToggleSelection(tappedItem);
        }



        /// <summary>
        /// Updates SelectedTagsList and messages the page. SelectedTags is not touched
        /// here. SelectedTagsList is null until LoadTags finishes, so a toggle before
        /// then throws.
        /// </summary>
        public void ToggleSelection(TagDisplay tappedItem)
        {
            // Flips both flags together and keeps SelectedTagsList in step. A selected row leaves
            // the list and the page is told of the removal; an unselected row joins it and the
            // page is told of the addition.
            if (tappedItem.IsSelected == true)
            {
                tappedItem.IsSelected = false;
                tappedItem.NotSelected = true;
                // Remove matches by reference, since TagDisplay keeps default equality, and
                // returns false when the row is absent.
                SelectedTagsList.Remove(tappedItem);
                MessagingCenter.Send(this, "RemoveTappedFromSelected", tappedItem);
            }
            else
            {
                tappedItem.IsSelected = true;
                tappedItem.NotSelected = false;
                SelectedTagsList.Add(tappedItem);
                MessagingCenter.Send(this, "AddTappedToSelected", tappedItem);
            }
        }



        public async void SearchItems()
        {
            // Cancels the previous call's pending delay. When "b", "bo" and "bol" are typed less
            // than 300 ms apart, the list is filtered only once, for "bol".
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            try
            {
                // Empty text skips the wait, so clearing the search restores the full sorted list
                // at once.
                if (!string.IsNullOrEmpty(searchText))
                {
                    // A cancel during the wait makes Task.Delay throw TaskCanceledException, an
                    // OperationCanceledException, which the first catch swallows.
                    await Task.Delay(300, cancellationToken);
                }

                // Catches a cancel that lands after the delay has finished but before this
                // continuation runs.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(searchText))
                {
                    // Matches case-insensitively on a substring and keeps the load order of
                    // TagsList. Selected-first sorting returns only when the text is
                    // cleared.
                    Tags = new ObservableCollection<TagDisplay>(TagsList.Where(u => u.Name.ToLower().Contains(searchText.ToLower())));
                }
                else
                {
                    Tags = new ObservableCollection<TagDisplay>(TagsList
                                                                          .OrderByDescending(u => u.IsSelected)
                                                                          .ThenBy(u => u.Name));
                }

                OnPropertyChanged(nameof(Tags));
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                // Other failures are sent to the page as text instead of escaping the async void
                // method. These include a tag with a null Name, or a search before LoadTags has
                // built TagsList.
                MessagingCenter.Send(this, "DisplayError", e.Message);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

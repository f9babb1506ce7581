/*
 * Backs the tag list screen. The constructor wires the commands and starts LoadTags, which fetches
 * every tag from ITagsService and publishes the rows through Tags. A tap either navigates, guarded
 * by IsNavigating, or, once a long press or badge tap has turned on selection, goes to
 * ToggleSelection, which restyles the row, adjusts SelectedCount and tells the page. Ending
 * selection resets every selected row. Deleting awaits the store for each tag and drops it from
 * both Tags and TagsList. IsSelection and NotSelection are changed together so bindings can use
 * either.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.XForms.EffectsView;

using MobileInventory.Data.Interfaces;
using MobileInventory.Models;

namespace MobileInventory.ViewModels
{
    /// <summary>
    /// Backs the tag list screen. A long press or a badge tap enters selection mode, which
    /// tracks SelectedCount. Navigation, deletions and selection changes are reported to the page
    /// through MessagingCenter.
    /// </summary>
    public class TagsViewModel : INotifyPropertyChanged
    {
        private bool isSelection;
        private bool notSelection;
        /// <summary>
        /// Rises and falls by one per toggle. EndSelection counts it down once per cleared row, and
        /// DeleteSelectedTags sets it straight to zero.
        /// </summary>
        private int selectedCount;

        /// <summary>
        /// Load-order copy of the rows. Deletions remove from it and from Tags alike, so the two
        /// stay matched.
        /// </summary>
        public List<TagDisplay> TagsList { get; set; }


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
        public bool NotSelection
        {
            get => notSelection;
            set
            {
                if (notSelection != value)
                {
                    notSelection = value;
                    OnPropertyChanged(nameof(NotSelection));
                }
            }
        }

        public Command AddTagCommand { get; set; }
        public Command EndSelectionCommand { get; set; }
        public Command CollectionViewLongPressCommand { get; set; }
        public Command CollectionViewTapCommand { get; set; }
        public Command BadgeTapCommand { get; set; }
        public Command BackCommand { get; set; }

        public int SelectedCount
        {
            get => selectedCount;
            set
            {
                if (selectedCount != value)
                {
                    selectedCount = value;
                    OnPropertyChanged(nameof(SelectedCount));
                }
            }
        }

        public ObservableCollection<TagDisplay> Tags { get; set; } = new ObservableCollection<TagDisplay>();

        /// <summary>
        /// Public field, set to true before each navigation message and never cleared in this
        /// class. Until something outside sets it back to false, further add and edit taps do
        /// nothing.
        /// </summary>
        public bool IsNavigating;

        public TagsViewModel()
        {
            AddTagCommand = new Command(() => ExecuteAddTagCommand());
            EndSelectionCommand = new Command(() => ExecuteEndSelectionCommand());
            CollectionViewLongPressCommand = new Command<TagDisplay>((longPressedItem) => ExecuteCollectionViewLongPressCommand(longPressedItem));
            CollectionViewTapCommand = new Command<TagDisplay>((tappedItem) => ExecuteCollectionViewTapCommand(tappedItem));
            BadgeTapCommand = new Command<TagDisplay>((tappedItem) => ExecuteBadgeTapCommand(tappedItem));
            BackCommand = new Command(() => ExecuteBackCommand());

            NotSelection = true;

            // LoadTags is async void, so the constructor returns while Tags is still
            // the empty collection. The loaded list arrives later through PropertyChanged.
            LoadTags();
        }
        public async void LoadTags()
        {
            // Created before the await, so on a failed response TagsList is empty while Tags keeps
            // its previous contents.
            TagsList = new List<TagDisplay>();

            ServiceResponse response = await DependencyService.Get<ITagsService>().GetTags();

            if (response.ResponseType == ResponseType.Success)
            {
                foreach (Tag item in (List<Tag>)response.ResponseObject)
                {
                    var tagDisplay = new TagDisplay();

                    tagDisplay.TagId = item.TagId;
                    tagDisplay.Name = item.Name;
                    // The badge letter is the name's first character in upper case, so "screws"
                    // gives "S". An empty name makes First throw.
                    tagDisplay.BadgeText = item.Name.First().ToString().ToUpper();
                    tagDisplay.IsSelected = false;
                    tagDisplay.NotSelected = true;
                    tagDisplay.BackgroundColor = Color.White;
                    tagDisplay.IconBackgroundColor = Color.WhiteSmoke;
                    tagDisplay.TouchDownEffect = SfEffects.None;

                    TagsList.Add(tagDisplay);
                }

                // Sorted by TagId, highest first: ids 3, 7, 5 show as 7, 5, 3. The collection
                // is replaced rather than filled, so bindings only see it through the notification
                // below.
                Tags = new ObservableCollection<TagDisplay>(TagsList.OrderByDescending(l => l.TagId));

                OnPropertyChanged(nameof(Tags));
            }
        }

        public void ExecuteAddTagCommand()
        {
            // A second tap before the flag is cleared is ignored, so a double tap opens the add
            // page once.
            if (IsNavigating == false)
            {
                IsNavigating = true;
                MessagingCenter.Send(this, "GoToTagAddPage");
            }
        }

        private bool _isLongPress;

        public void ExecuteCollectionViewLongPressCommand(TagDisplay longPressedItem)
        {
            // Raised so the tap event that ends this press is skipped once by the tap handler.
            _isLongPress = true;

            if (IsSelection == false)
            {
                IsSelection = true;
                NotSelection = false;
            }

            ToggleSelection(longPressedItem);
        }

        public void ExecuteCollectionViewTapCommand(TagDisplay tappedItem)
        {
            if (_isLongPress)
            {
                _isLongPress = false;
                return;
            }

            // In selection mode a tap toggles the row instead of opening it.
            if (IsSelection == true)
            {
                ToggleSelection(tappedItem);
            }
            else
            {
                if (IsNavigating == false)
                {
                    IsNavigating = true;
                    // TagId is nullable, and Value throws if it is null.
                    MessagingCenter.Send(this, "GoToTagEdit", tappedItem.TagId.Value);
                }
            }
        }

        public void ExecuteBadgeTapCommand(TagDisplay tappedItem)
        {
            if (IsSelection == false)
            {
                IsSelection = true;
                NotSelection = false;
            }

            ToggleSelection(tappedItem);
        }

        public void ExecuteEndSelectionCommand()
        {
            // Each selected row is reset and counted off, so three selected rows with
            // SelectedCount at 3 leave it at 0.
            foreach (TagDisplay item in Tags.Where(l => l.IsSelected).ToList())
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
                SelectedCount--;
            }

            IsSelection = false;
            NotSelection = true;

            // Sent after the rows are reset, so the page can clear its own view of the selection.
            MessagingCenter.Send(this, "TagsDeselectAllItems");
        }

        public void ExecuteBackCommand()
        {
            MessagingCenter.Send(this, "CleanUpAndExit");
        }




        public void ToggleSelection(TagDisplay item)
        {
            // Selecting colours the row light blue with a ripple and adds one to SelectedCount.
            // Deselecting restores white with no effect and takes one off, so two selects and then
            // one deselect leave 1.
            if (item.IsSelected)
            {
                item.IsSelected = false;
                item.NotSelected = true;
                item.BackgroundColor = Color.White;
                item.IconBackgroundColor = Color.WhiteSmoke;
                item.TouchDownEffect = SfEffects.None;
                SelectedCount--;
                MessagingCenter.Send(this, "TagsDeselectItem", item);
            }
            else
            {
                item.IsSelected = true;
                item.NotSelected = false;
                item.BackgroundColor = Color.Transparent;
                item.IconBackgroundColor = Color.FromHex("#E1F5FE");
                item.TouchDownEffect = SfEffects.Ripple;
                SelectedCount++;
                MessagingCenter.Send(this, "TagsSelectItem", item);
            }
        }

        public async void DeleteSelectedTags()
        {
            // Selection mode ends before the deletes, but rows keep IsSelected, which is what the
            // loop below reads to find them.
            IsSelection = false;
            NotSelection = true;
            SelectedCount = 0;

            // ToList copies the picks first, because removing from Tags while a Where over it is
            // still being enumerated would throw. Reverse walks them from the bottom of the
            // display upward.
            foreach (TagDisplay item in Tags.Where(l => l.IsSelected).Reverse().ToList())
            {
                // Deletes are awaited one at a time. A failed one leaves its row in both lists,
                // still marked selected, and a null TagId makes Value throw.
                ServiceResponse response = await DependencyService.Get<ITagsService>().DeleteTag(item.TagId.Value);

                if (response.ResponseType == ResponseType.Success)
                {
                    // FirstOrDefault gives null when the row is already gone, and Remove(null)
                    // then returns false.
                    Tags.Remove(Tags.Where(l => l.TagId == item.TagId).FirstOrDefault());
                    TagsList.Remove(TagsList.Where(l => l.TagId == item.TagId).FirstOrDefault());
                }
            }
            // Raised after the loop whether or not any delete succeeded.
            OnPropertyChanged(nameof(Tags));
        }

        /// <summary>
        /// Removes one tag by id. The list changes only when the store reports Ok.
        /// </summary>
        public async void DeleteTag(int tagId)
        {
            ServiceResponse response = await DependencyService.Get<ITagsService>().DeleteTag(tagId);

            if (response.ResponseType == ResponseType.Success)
            {
                Tags.Remove(Tags.Where(l => l.TagId == tagId).FirstOrDefault());
                TagsList.Remove(TagsList.Where(l => l.TagId == tagId).FirstOrDefault());
            }
            // Raised on failure too, so bindings refresh either way.
            OnPropertyChanged(nameof(Tags));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

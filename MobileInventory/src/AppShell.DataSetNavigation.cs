/*
 * Handles flyout requests to open data-set, import and about pages. Each request first checks the
 * page the current shell section presents and does nothing if it already has the target type.
 * Otherwise, if that type sits deeper in the navigation stack, it broadcasts "CleanUpOnForceClose"
 * and pops to the root before pushing a fresh page. The import and about routes also share the
 * _isNavigating flag to drop overlapping calls.
 */
using System;
using System.Linq;
using MobileInventory.ViewModels;
using MobileInventory.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileInventory {
	public partial class AppShell : Shell {
		/// <summary>
		/// Being async void, callers cannot await it, so pushes may finish after it returns; a
		/// DataSets value with no branch below leaves navigation unchanged.
		/// </summary>
		public async void GoToDataSet( DataSets page ) {
			if ( page == DataSets.CustomFields ) {
				bool _loadCustomFieldsPage = true;
				// Null-conditional access yields null when no shell section is active, so the
				// check fails and the stack scan runs.
				Page? currentPage = ( (IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem )?.PresentedPage;
				if ( currentPage != null && currentPage is CustomFieldsPage ) {
					_loadCustomFieldsPage = false;
				}
				else {
					// With a stack of root, CustomFieldsPage, X and X on screen, the scan finds
					// CustomFieldsPage, pops back to root, and the push below leaves root,
					// CustomFieldsPage.
					foreach ( Page p in Navigation.NavigationStack ) {
						if ( p is CustomFieldsPage ) {
							// The broadcast goes out before the pop, while the pages about to be
							// removed are still on the stack.
							MessagingCenter.Send<AppShell>( this, "CleanUpOnForceClose" );
							await Navigation.PopToRootAsync();
							break;
						}
					}
				}
				// The push is skipped only when the target page is already presented, whether or
				// not the scan popped anything.
				if ( _loadCustomFieldsPage ) {
					await Navigation.PushAsync( new CustomFieldsPage() );
				}
			}
			else if ( page == DataSets.Categories ) {
				// Same check, scan and push as the custom-fields branch, for CategoriesPage; the
				// later branches repeat it with their own page types.
				bool _loadCategoriesPage = true;
				Page? currentPage = ( (IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem )?.PresentedPage;
				if ( currentPage != null && currentPage is CategoriesPage ) {
					_loadCategoriesPage = false;
				}
				else {
					foreach ( Page p in Navigation.NavigationStack ) {
						if ( p is CategoriesPage ) {
							MessagingCenter.Send<AppShell>( this, "CleanUpOnForceClose" );
							await Navigation.PopToRootAsync();
							break;
						}
					}
				}
				if ( _loadCategoriesPage ) {
					await Navigation.PushAsync( new CategoriesPage() );
				}
			}
			else if ( page == DataSets.Tags ) {
				bool _loadTagsPage = true;
				Page? currentPage = ( (IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem )?.PresentedPage;
				if ( currentPage != null && currentPage is TagsPage ) {
					_loadTagsPage = false;
				}
				else {
					foreach ( Page p in Navigation.NavigationStack ) {
						if ( p is TagsPage ) {
							MessagingCenter.Send<AppShell>( this, "CleanUpOnForceClose" );
							await Navigation.PopToRootAsync();
							break;
						}
					}
				}
				if ( _loadTagsPage ) {
					await Navigation.PushAsync( new TagsPage() );
				}
			}
			else if ( page == DataSets.Documents ) {
				// DataSets.Documents opens ListTypesPage.
				bool _loadListTypesPage = true;
				Page? currentPage = ( (IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem )?.PresentedPage;
				if ( currentPage != null && currentPage is ListTypesPage ) {
					_loadListTypesPage = false;
				}
				else {
					foreach ( Page p in Navigation.NavigationStack ) {
						if ( p is ListTypesPage ) {
							MessagingCenter.Send<AppShell>( this, "CleanUpOnForceClose" );
							await Navigation.PopToRootAsync();
							break;
						}
					}
				}
				if ( _loadListTypesPage ) {
					await Navigation.PushAsync( new ListTypesPage() );
				}
			}
			else if ( page == DataSets.MeasurementUnits ) {
				bool _loadMeasurementUnitsPage = true;
				Page? currentPage = ( (IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem )?.PresentedPage;
				if ( currentPage != null && currentPage is MeasurementUnitsPage ) {
					_loadMeasurementUnitsPage = false;
				}
				else {
					foreach ( Page p in Navigation.NavigationStack ) {
						if ( p is MeasurementUnitsPage ) {
							MessagingCenter.Send<AppShell>( this, "CleanUpOnForceClose" );
							await Navigation.PopToRootAsync();
							break;
						}
					}
				}
				if ( _loadMeasurementUnitsPage ) {
					await Navigation.PushAsync( new MeasurementUnitsPage() );
				}
			}
			else if ( page == DataSets.Storages ) {
				bool _loadStoragesPage = true;
				Page? currentPage = ( (IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem )?.PresentedPage;
				if ( currentPage != null && currentPage is StoragesPage ) {
					_loadStoragesPage = false;
				}
				else {
					foreach ( Page p in Navigation.NavigationStack ) {
						if ( p is StoragesPage ) {
							MessagingCenter.Send<AppShell>( this, "CleanUpOnForceClose" );
							await Navigation.PopToRootAsync();
							break;
						}
					}
				}
				if ( _loadStoragesPage ) {
					await Navigation.PushAsync( new StoragesPage() );
				}
			}
			else if ( page == DataSets.Users ) {
				bool _loadUsersPage = true;
				Page? currentPage = ( (IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem )?.PresentedPage;
				if ( currentPage != null && currentPage is UsersPage ) {
					_loadUsersPage = false;
				}
				else {
					foreach ( Page p in Navigation.NavigationStack ) {
						if ( p is UsersPage ) {
							MessagingCenter.Send<AppShell>( this, "CleanUpOnForceClose" );
							await Navigation.PopToRootAsync();
							break;
						}
					}
				}
				if ( _loadUsersPage ) {
					await Navigation.PushAsync( new UsersPage() );
				}
			}
		}
		/// <summary>
		/// Unlike GoToDataSet, a call arriving while an earlier one is still awaiting its pop or
		/// push returns at once, leaving the flyout as it is.
		/// </summary>
		public async void GoToImportData() {
			if ( Shell.Current.CurrentItem.CurrentItem != null ) {
				Page? currentPage = ( (IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem )?.PresentedPage;
				if ( !( currentPage is ImportDataPage ) ) {
					if ( _isNavigating ) {
						return;
					}
					_isNavigating = true;

					// An ImportDataPage anywhere in the stack triggers the same cleanup broadcast
					// and pop to root as in GoToDataSet.
					if ( Navigation.NavigationStack.Where( p => p is ImportDataPage ).FirstOrDefault() != null ) {
						MessagingCenter.Send<AppShell>( this, "CleanUpOnForceClose" );
						await Navigation.PopToRootAsync();
					}

					await Navigation.PushAsync( new ImportDataPage() );
					Shell.Current.FlyoutIsPresented = false;
					// The flag is cleared only after the push and flyout close, which is what
					// makes overlapping calls return early.
					_isNavigating = false;
					return;
				}
			}

			// Reached when the import page is already presented, so only the flyout closes.
			Shell.Current.FlyoutIsPresented = false;
		}
		/// <summary>
		/// Same guarded flow as GoToImportData, for AboutUsPage, sharing the same _isNavigating
		/// flag.
		/// </summary>
		public async void GoToAboutUs() {
			if ( Shell.Current.CurrentItem.CurrentItem != null ) {
				Page? currentPage = ( (IShellSectionController)Shell.Current?.CurrentItem?.CurrentItem )?.PresentedPage;
				if ( !( currentPage is AboutUsPage ) ) {
					if ( _isNavigating ) {
						return;
					}
					_isNavigating = true;

					if ( Navigation.NavigationStack.Where( p => p is AboutUsPage ).FirstOrDefault() != null ) {
						MessagingCenter.Send<AppShell>( this, "CleanUpOnForceClose" );
						await Navigation.PopToRootAsync();
					}

					await Navigation.PushAsync( new AboutUsPage() );
					Shell.Current.FlyoutIsPresented = false;
					_isNavigating = false;
					return;
				}
			}

			// Reached when AboutUsPage is already presented; nothing is pushed.
			Shell.Current.FlyoutIsPresented = false;
		}
	}
}

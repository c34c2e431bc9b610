/*
 * Drives a category picker dialog. It copies the source categories into a collection sorted by
 * display name, checks the ones passed in as selected, and exposes a ListCollectionView whose
 * filter reads SearchText, where "*" means show only checked items. Selection changes through bulk
 * commands, through the categories found in the active Revit view, or by applying a saved category
 * set. Saved sets are read through UserSettingsService only when RelatedPlugin is assigned, and
 * saving or removing a set rewrites the whole stored list, including sets this plugin does not
 * show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RenbeRia.Models;
using RenbeRia.Utils;
using LanleTroAPI;
using LanleTroAPI.IO;
using LanleTroAPI.Mvvm;
using LanleTroAPI.Services;
using CategorySet = RenbeRia.Models.Internal.CategorySet;

namespace RenbeRia.ViewModels
{
    /// <summary>
    /// Simple list edit view model
    /// </summary>
    public class CategoriesListEditViewModel : ObservableObject
    {
        private readonly UserSettingsService _userSettingsService;
        private string _searchText;
        private ListCollectionView _view;
        private ObservableCollection<RevitBuiltInCategory> _categories;
        private bool _isEnabledCheckAll;
        private bool _isOpenSaveAsSetPopup;
        private bool _isOpenLoadFromSetPopup;
        private CategorySet _selectedCategorySet;
        private readonly List<CategorySet> _allCategorySets;
        private string _relatedPlugin;
        private string _newSetName = string.Empty;
        private string _newSetDescription = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoriesListEditViewModel"/> class.
        /// </summary>
        /// <param name="closeHandler">Handler for close window</param>
        /// <param name="cancelHandler">Handler for cancel window</param>
        /// <param name="selectedCategories">Selected categories</param>
        /// <param name="sourceCategories">Source categories for select</param>
        public CategoriesListEditViewModel(
            Action<CategoriesListEditViewModel> closeHandler,
            Action<CategoriesListEditViewModel> cancelHandler,
            IEnumerable<RevitBuiltInCategory> selectedCategories,
            IEnumerable<RevitBuiltInCategory> sourceCategories)
        {
            // Loading and saving both use the CategorySets property name as the key inside this
            // settings section.
            _userSettingsService = new UserSettingsService("CategorySets");
            AcceptCommand = new RelayCommand(() => closeHandler(this));
            CancelCommand = new RelayCommand(() => cancelHandler(this));

            Categories = new ObservableCollection<RevitBuiltInCategory>(sourceCategories.OrderBy(c => c.DisplayName));
            // Leftover selection flags on the incoming items are cleared, and each item is
            // subscribed so SelectedCategoriesCount is re-raised whenever its IsSelected changes.
            foreach (var category in Categories)
            {
                category.IsSelected = false;
                category.PropertyChanged += CategoryOnPropertyChanged;
            }

            foreach (var selectedCategory in selectedCategories)
            {
                // Matching is by SourceBuiltInCategory rather than by reference, so items from
                // another list instance still match; selected categories absent from the source
                // are skipped.
                var finded = Categories.FirstOrDefault(i => i.SourceBuiltInCategory == selectedCategory.SourceBuiltInCategory);
                if (finded != null)
                    finded.IsSelected = true;
            }

            // Both set lists stay empty until RelatedPlugin is assigned.
            _allCategorySets = new List<CategorySet>();
            CategorySets = new ObservableCollection<CategorySet>();
        }

        public ObservableCollection<RevitBuiltInCategory> Categories
        {
            get => _categories;
            set
            {
                _categories = value;
                // A new collection gets a fresh view with no filter, and no change is raised for
                // View itself.
                _view = new ListCollectionView(Categories);
                OnPropertyChanged();
            }
        }

        public ICollectionView View => _view;

        /// <summary>
        /// Counts over the whole collection, so items hidden by the filter are included.
        /// </summary>
        public int SelectedCategoriesCount => Categories.Count(c => c.IsSelected);

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (value == _searchText)
                    return;
                _searchText = value;
                OnPropertyChanged();
                // Assigning Filter makes the view refresh, so each text change re-runs
                // SearchInvoke over every item.
                View.Filter = SearchInvoke;
            }
        }

        public ICommand AcceptCommand { get; }

        public ICommand CancelCommand { get; }

        public bool IsEnabledCheckAll
        {
            get => _isEnabledCheckAll;
            set
            {
                if (_isEnabledCheckAll == value)
                    return;
                _isEnabledCheckAll = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new command is built on every get; setting IsSelected per item raises the count
        /// notification for each one.
        /// </summary>
        public ICommand CheckAllCommand =>
            new RelayCommand(() =>
            {
                foreach (var category in Categories)
                {
                    category.IsSelected = true;
                }
            });

        public ICommand UncheckAllCommand =>
            new RelayCommand(() =>
            {
                foreach (var category in Categories)
                {
                    category.IsSelected = false;
                }
            });

        public ICommand DisplayOnlyCheckedCategoriesCommand =>
            new RelayCommand(() =>
            {
                // Toggles between "*" (only checked items) and empty (all items).
                SearchText = SearchText == "*" ? string.Empty : "*";
            });

        public ICommand SelectCategoriesOfCurrentViewCommand =>
            new RelayCommand(() =>
                SafeExecute.Execute(() =>
            {
                // The hash set removes repeats, since many elements in a view share a category.
                var builtInCategories = new HashSet<BuiltInCategory>();
                foreach (Element element in
                    new FilteredElementCollector(
                        ModPlus.UiApplication.ActiveUIDocument.Document,
                        ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView.Id).WhereElementIsNotElementType())
                {
                    // Elements without a category are skipped.
                    if (element.Category != null)
                    {
                        builtInCategories.Add(element.Category.Id.ToBuiltInCategory());
                    }
                }

                // Existing checks are kept; this only adds categories found in the view.
                bool finded = false;
                foreach (var builtInCategory in builtInCategories)
                {
                    var category = Categories.FirstOrDefault(c => c.SourceBuiltInCategory == builtInCategory);
                    if (category != null)
                    {
                        category.IsSelected = true;
                        finded = true;
                    }
                }

                // The field is written directly and the filter reassigned, so the view refreshes
                // even when SearchText was already "*"; nothing changes if no view category
                // matched.
                if (finded)
                {
                    _searchText = "*";
                    OnPropertyChanged(nameof(SearchText));
                    View.Filter = SearchInvoke;
                }
            }));

        internal string RelatedPlugin
        {
            get => _relatedPlugin;
            set
            {
                _relatedPlugin = value;
                // Assigning triggers loading of stored sets into both set lists.
                LoadCategorySets();
            }
        }

        public ObservableCollection<CategorySet> CategorySets { get; }

        public CategorySet SelectedCategorySet
        {
            get => _selectedCategorySet;
            set
            {
                if (_selectedCategorySet == value)
                    return;
                _selectedCategorySet = value;
                OnPropertyChanged();
                // SelectBySet sets this property back to null, so picking the same set again still
                // reaches this setter; the null assignment stops at the value check below.
                if (value != null)
                    SelectBySet(value);
            }
        }

        public ICommand SaveAsSetCommand =>
            new RelayCommand(() => IsOpenSaveAsSetPopup = true, _ => SelectedCategoriesCount > 0);

        public bool IsOpenSaveAsSetPopup
        {
            get => _isOpenSaveAsSetPopup;
            set
            {
                if (_isOpenSaveAsSetPopup == value)
                    return;
                _isOpenSaveAsSetPopup = value;
                OnPropertyChanged();
            }
        }

        public string NewSetName
        {
            get => _newSetName;
            set
            {
                if (_newSetName == value)
                    return;
                _newSetName = value;
                OnPropertyChanged();
            }
        }

        public string NewSetDescription
        {
            get => _newSetDescription;
            set
            {
                if (_newSetDescription == value)
                    return;
                _newSetDescription = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A plugin set stores RelatedPlugin; a global set stores an empty string, which
        /// LoadCategorySets shows for any plugin.
        /// </summary>
        public ICommand SaveAsPluginSetCommand =>
            new RelayCommand(() => SaveAsSet(false), _ => !string.IsNullOrEmpty(NewSetName));

        public ICommand SaveAsGlobalSetCommand =>
            new RelayCommand(() => SaveAsSet(true), _ => !string.IsNullOrEmpty(NewSetName));

        public ICommand SaveAsSetCancelCommand => new RelayCommand(() => IsOpenSaveAsSetPopup = false);

        /// <summary>
        /// Enabled only while this plugin can see at least one set.
        /// </summary>
        public ICommand LoadFromSetCommand =>
            new RelayCommand(() => IsOpenLoadFromSetPopup = true, _ => CategorySets.Any());

        public ICommand RemoveCategorySetCommand =>
            new RelayCommand<CategorySet>(set => SafeExecute.Execute(() =>
            {
                // The set leaves both the visible and the full list, and the full list is
                // persisted; the popup closes once no visible set remains.
                CategorySets.Remove(set);
                _allCategorySets.Remove(set);
                OnPropertyChanged(nameof(CategorySets));
                SaveCategorySets();
                if (CategorySets.Count == 0)
                    IsOpenLoadFromSetPopup = false;
            }));


        public bool IsOpenLoadFromSetPopup
        {
            get => _isOpenLoadFromSetPopup;
            set
            {
                if (_isOpenLoadFromSetPopup == value)
                    return;
                _isOpenLoadFromSetPopup = value;
                OnPropertyChanged();
            }
        }

        private void SelectBySet(CategorySet set)
        {
            foreach (RevitBuiltInCategory category in Categories)
            {
                // The set replaces the selection: categories missing from it become unchecked.
                category.IsSelected = set.BuiltInCategories.Any(c => c == category.SourceBuiltInCategory);
            }

            // Switches to the checked-only view so the user sees what the set applied.
            _searchText = "*";
            OnPropertyChanged(nameof(SearchText));
            View.Filter = SearchInvoke;
            SelectedCategorySet = null;
            IsOpenLoadFromSetPopup = false;
        }

        private void CategoryOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RevitBuiltInCategory.IsSelected))
                OnPropertyChanged(nameof(SelectedCategoriesCount));
        }

        private bool SearchInvoke(object o)
        {
            // Items that are not categories are hidden.
            if (!(o is RevitBuiltInCategory item))
                return false;

            // Blank or whitespace search shows every item.
            if (string.IsNullOrWhiteSpace(SearchText)) return true;
            var search = SearchText.ToUpper();
            if (search == "*")
            {
                return item.IsSelected;
            }

            // Both sides are upper-cased, so "wall" becomes "WALL" and matches a display name such
            // as "Walls"; the built-in name is tested as well.
            return item.DisplayName.ToUpper().Contains(search) || item.BuiltInCategoryName.ToUpper().Contains(search);
        }

        private void LoadCategorySets() => SafeExecute.Execute(() =>
        {
            // The full list keeps every stored set in ordinal name order; only sets with an empty
            // RelatedPlugin or one equal to this plugin's are copied to CategorySets.
            _allCategorySets.AddRange(_userSettingsService.Get<List<CategorySet>>(nameof(CategorySets)).OrderBy(c => c.Name, new OrdinalStringComparer()));
            foreach (var set in _allCategorySets
                         .Where(c => string.IsNullOrEmpty(c.RelatedPlugin) || c.RelatedPlugin == RelatedPlugin)
                         .OrderBy(c => c.Name, new OrdinalStringComparer()))
            {
                CategorySets.Add(set);
            }
        });

        private void SaveCategorySets()
        {
            // Writes the full list, so sets hidden from this plugin are kept in storage.
            _userSettingsService.Set(_allCategorySets, nameof(CategorySets));
        }

        private void SaveAsSet(bool global)
        {
            SafeExecute.Execute(() =>
            {
                CategorySet set = new CategorySet
                {
                    Name = NewSetName,
                    Description = NewSetDescription,
                    RelatedPlugin = global ? string.Empty : RelatedPlugin
                };

                // The set stores only the source ids of the checked categories.
                set.BuiltInCategories.AddRange(Categories
                    .Where(c => c.IsSelected)
                    .Select(c => c.SourceBuiltInCategory));

                // The visible list is cleared and refilled so the new set lands in ordinal name
                // order; _allCategorySets just appends it.
                var categorySets = CategorySets.ToList();
                CategorySets.Clear();
                _allCategorySets.Add(set);
                categorySets.Add(set);
                foreach (var setItem in categorySets.OrderBy(c => c.Name, new OrdinalStringComparer()))
                {
                    CategorySets.Add(setItem);
                }

                // The popup closes before the list is persisted.
                IsOpenSaveAsSetPopup = false;
                SaveCategorySets();
            });
        }
    }
}

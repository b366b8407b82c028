/*
 * Offers two groups of search options as check boxes, one for which fields to match and one for
 * where to look, each with an All entry, and keeps SelectedSearchFlags as the OR of the flags of
 * the checked entries. The constructor fills both lists, and filling them ORs their initial flags
 * into SelectedSearchFlags. After that, every check box change recomputes the flags from both
 * lists and then raises the bubbling SearchOptionChanged event. Only the settings list is bound
 * here; the look-in list is exposed through LookInOptions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixravo.PowerCal.ViewModels;
using PowerCal.UI.Properties;
using Ixravo.PowerCal.ViewModels.Enums;

namespace PowerCal.UI.Controls
{
    public partial class SearchOptions : UserControl
    {
        private IList<SearchOptionItemViewModel> _settingsList;
        private IList<SearchOptionItemViewModel> _lookInList;

        public SearchOptions()
        {
            InitializeComponent();

            // The lists must exist before the Load methods run, because those methods add to them.
            _settingsList = new ObservableCollection<SearchOptionItemViewModel>();
            _lookInList = new ObservableCollection<SearchOptionItemViewModel>();
            LoadSettingsOptions();
            LoadLookInOptions();

            SettingsItemsCtrl.DataContext = _settingsList;
        }

        public IEnumerable<SearchOptionItemViewModel> SettingsOptions
        {
            get { return _settingsList; }
        }
        public IEnumerable<SearchOptionItemViewModel> LookInOptions
        {
            get { return _lookInList; }
        }

        /// <summary>
        /// Defaults to None, so the flags that the Load methods OR in become the initial value.
        /// </summary>
        public static readonly DependencyProperty SelectedSearchFlagsProperty = DependencyProperty.Register("SelectedSearchFlags", typeof(SearchFlags), typeof(SearchOptions), new FrameworkPropertyMetadata(SearchFlags.None));

        public SearchFlags SelectedSearchFlags
        {
            get { return ((SearchFlags)GetValue(SelectedSearchFlagsProperty)); }
            set { SetValue(SelectedSearchFlagsProperty, value); }
        }

        public static readonly RoutedEvent SearchOptionChangedEvent = EventManager.RegisterRoutedEvent("SearchOptionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchOptions));

        public event RoutedEventHandler SearchOptionChanged
        {
            add { AddHandler(SearchOptionChangedEvent, value); }
            remove { RemoveHandler(SearchOptionChangedEvent, value); }
        }

        #region Private methods

        private void LoadLookInOptions()
        {
            _lookInList.Add(new SearchOptionItemViewModel { IsSelected = false, Text = Properties.Resources.SELECTED_GROUP, SearchFlag = SearchFlags.SelectedGroup });
            _lookInList.Add(new SearchOptionItemViewModel { IsSelected = true, Text = Properties.Resources.ALL, SearchFlag = SearchFlags.SelectedGroup });

            SelectedSearchFlags = SelectedSearchFlags | SearchFlags.SelectedGroup;
        }

        private void LoadSettingsOptions()
        {
            _settingsList.Add(new SearchOptionItemViewModel { IsSelected = false, Text = Properties.Resources.PARAM_NAME, SearchFlag = SearchFlags.Name });
            _settingsList.Add(new SearchOptionItemViewModel { IsSelected = false, Text = Properties.Resources.PARAM_DESC, SearchFlag = SearchFlags.Description });
            _settingsList.Add(new SearchOptionItemViewModel { IsSelected = true, Text = Properties.Resources.ALL, SearchFlag = SearchFlags.Name | SearchFlags.Description });

            // Matches the All entry being checked: both Name and Description start switched on.
            SelectedSearchFlags = SelectedSearchFlags | SearchFlags.Name | SearchFlags.Description;
        }

        /// <summary>
        /// The option comes from the check box's DataContext, which must be a
        /// SearchOptionItemViewModel or the cast throws; its list is whichever of the two lists
        /// contains it.
        /// </summary>
        private void HandleCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                SearchOptionItemViewModel item = (SearchOptionItemViewModel)((CheckBox)sender).DataContext;
                IList<SearchOptionItemViewModel> source = null;

                if (_settingsList.Contains(item))
                    source = _settingsList;
                else
                    source = _lookInList;

                // The All entry is recognised by its text, not by a flag. Checking or unchecking
                // it gives every entry in the same list its state, while changing any other entry
                // unchecks All.
                if (item.Text == Properties.Resources.ALL)
                {
                    foreach (var child in source)
                        child.IsSelected = item.IsSelected;
                }
                else
                {
                    var allItem = source.FirstOrDefault(a => a.Text == Properties.Resources.ALL);
                    if (allItem != null)
                        allItem.IsSelected = false;
                }

                //re-act to selection changes - Maintain settings
                SearchFlags flags = SearchFlags.None;
                // The flags are rebuilt from scratch rather than toggled. Example: with All
                // checked, checking Name unchecks All and leaves Description unchecked, so the
                // settings list contributes only Name.
                foreach (var mine in _settingsList.Where(x => x.IsSelected))
                    flags = flags | mine.SearchFlag;

                foreach (var mine in _lookInList.Where(x => x.IsSelected))
                    flags = flags | mine.SearchFlag;

                // Set before the event is raised, so handlers read the new flags.
                SelectedSearchFlags = flags;

                //Raise an event that the user selected a differnt search option
                RaiseEvent(new RoutedEventArgs(SearchOptionChangedEvent, this));
            }
        }

        #endregion

    }
}

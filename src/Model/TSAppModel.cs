/*
 * Holds the application list for one user and drives the UI through events rather than owning any
 * controls. The constructor orders the supplied items by default position, rewrites each item's
 * Type into a filter flag and indexes the items by caption. Initialize, Search and ProcessVersion1
 * decide which items pass the current filter and in what order, and queue UIAddItem calls on the
 * dispatcher captured at construction. Save writes the filter, the sort flag and the ordered item
 * IDs into one per-user settings string, and Initialize reads that string back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using QuadaRo.AppList.Dialogs;
using QuadaRo.AppList.Utils;

namespace QuadaRo.AppList.Model
{
    public class TSAppModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Items in DefaultPosition order; Initialize uses this order when no saved order applies,
        /// and Search uses it when SortItems is false.
        /// </summary>
        readonly Collection<TSApplicationItem> _applicationItems;
        /// <summary>
        /// Same items keyed by caption, so sorted search walks them in key order; a duplicate
        /// caption makes the constructor's Add throw.
        /// </summary>
        readonly SortedDictionary<string, TSApplicationItem> _dictionary = new SortedDictionary<string, TSApplicationItem>();
        /// <summary>
        /// Every UI event goes through this dispatcher with BeginInvoke, so handlers run queued on
        /// the thread that built the model.
        /// </summary>
        readonly Dispatcher _dispatcher;
        int _filterOptions = Constants.DefaultFilter;
        readonly Version _currentVersion;
        readonly string _currentUser;
        bool _isloading;

        public TSAppModel(Collection<TSApplicationItem> col, Version vVer, string sUser)
        {
            _currentVersion = vVer;
            _currentUser = sUser;
            IsLoading = true;
            _dispatcher = Dispatcher.CurrentDispatcher;
            _applicationItems = new Collection<TSApplicationItem>();
            foreach (TSApplicationItem it in from p in col orderby p.DefaultPosition select p)
            {
                _applicationItems.Add(it);
            }
            if (_applicationItems != null)
                foreach (TSApplicationItem it in _applicationItems)
                {
                    // After this line Type holds a FilterFlag value, not an AppType, which is why
                    // later filter checks pass item.Type to FilterFlagHelper.IsSet.
                    it.Type = ConvertTSAppType(it.Type);
                    _dictionary.Add(it.Caption, it);
                }
        }

        public void ResetNewFlag(string caption)
        {
            // Only an exact ordinal caption match that is still New is changed; if nothing
            // matches, no item changes.
            TSApplicationItem it = _applicationItems.FirstOrDefault(app => string.Compare(app.Caption, caption, StringComparison.Ordinal) == 0 && app.Status == (int)TSApplicationItem.AppStatus.New);
            if(it != null)
                it.Status = (int)TSApplicationItem.AppStatus.Regular;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public event UIAddAppItem UIAddItem;
        public event UIClearAppItem UIClearItems;
        public event UISetOptions UISetFilterOptions;

        /// <summary>
        /// bReset only matters when no settings string is stored; it then restores the default
        /// filter.
        /// </summary>
        public void Initialize(bool bReset = false)
        {
            bool bInitialized = true;
            string sValue = SettingsHelper.GetItemsString(_currentUser);
            if (!string.IsNullOrEmpty(sValue))
            {
                // The text before the first version delimiter is the format number; a number other
                // than 1 keeps bInitialized true, so items are added in default order.
                int iVer = Convert.ToInt32(sValue.Split(Constants.DelimiterVersion)[0]);
                if (iVer == 1)
                {
                    bInitialized = ProcessVersion1(sValue);
                }
            }
            else if(bReset)
                FilterOptions = Constants.DefaultFilter;                

            if (bInitialized)
            {
                foreach (TSApplicationItem item in _applicationItems)
                {
                    if (UIAddItem != null && FilterFlagHelper.IsSet(FilterOptions, item.Type))
                    {
                        // On a first run, EL apps that pass the filter are flagged New before they
                        // are queued.
                        if (SettingsHelper.IsFirstTime && item.Type == (int)FilterFlag.ELApps) item.Status = (int)TSApplicationItem.AppStatus.New;
                        _dispatcher.BeginInvoke(UIAddItem, item);
                    }
                }
            }
            if (UISetFilterOptions != null)
                _dispatcher.BeginInvoke(UISetFilterOptions);
            // This is cleared once the UI calls are queued, which may be before the handlers have
            // run.
            IsLoading = false;
        }
        public void Save(ObservableCollection<ListItem> items)
        {
            // Format is 1, DelimiterVersion, filter, DelimiterFilter, True or False,
            // DelimiterSorting, then each ID followed by DelimiterID. With filter 7, unsorted, and
            // IDs 5 (Regular) and 12 (New), this gives 1 V 7 F False S, then 5 D and [12 D.
            string sValue = string.Format("{0}{1}{2}{3}{4}{5}", 1, Constants.DelimiterVersion, FilterOptions , Constants.DelimiterFilter, SortItems.ToString(), Constants.DelimiterSorting);            
            foreach (ListItem item in items)
            {
                try
                {
                    // First throws when no caption matches; the catch below logs it and moves on
                    // to the next list item.
                    TSApplicationItem it = _applicationItems.First(app => string.Compare(app.Caption, item.GetOriginalCaption(), StringComparison.Ordinal) == 0);
                    if (it != null)
                    {
                        // Items that fail IsSaved are left out of the string, but their
                        // ChangedPosition is still updated below.
                        if (IsSaved(it))
                        {
                            if (it.Status == (int)TSApplicationItem.AppStatus.New)
                                sValue += string.Format("[{0}{1}", it.ID, Constants.DelimiterID);
                            else
                                sValue += string.Format("{0}{1}", it.ID, Constants.DelimiterID);                            
                        }
                        int iIndex = _applicationItems.IndexOf(it);
                        _applicationItems[iIndex].ChangedPosition = item.ChangedIndex;
                    }
                }
                catch (Exception ex)
                {
                    FileOperations.Log(LogLevel.Error, string.Format("Error: {0}\r\nStack: {1}", ex.Message, ex.StackTrace));
                }
            }
            SettingsHelper.AddItemsString(_currentUser, sValue);
        }

        public void Search(string caption)
        {
            // The UI is cleared first, so each search rebuilds the whole visible list.
            ClearUI();            
            if (string.IsNullOrEmpty(caption))
            {
                // An empty query restores the saved or default order through Initialize.
                Initialize(false);
                return;
            }
            if (!SortItems)
            {
                // Unsorted mode matches the query anywhere in the caption, ignoring case, and
                // keeps list order.
                foreach (
                    TSApplicationItem app in
                        _applicationItems.Where(
                            app => FilterFlagHelper.IsSet(FilterOptions, app.Type) && app.Caption.ToUpper().Contains(caption.ToUpper())))
                {
                    if (UIAddItem != null) _dispatcher.BeginInvoke(UIAddItem, app);
                }
            }
            else
            {
                // Sorted mode matches only caption prefixes, ignoring case, in the dictionary's
                // key order.
                foreach (
                    KeyValuePair<string, TSApplicationItem> app in
                        _dictionary.Where(app => app.Key.ToUpper().StartsWith(caption.ToUpper()) && FilterFlagHelper.IsSet(FilterOptions, app.Value.Type)))
                {
                    if (UIAddItem != null) _dispatcher.BeginInvoke(UIAddItem, app.Value);
                }
            }

        }
        public bool SortItems { get; set; }
        public bool IsLoading
        {
            get => _isloading;
            set
            {
                if (value != _isloading)
                {
                    _isloading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }
        public int FilterOptions
        {
            get { return _filterOptions; }
            set
            {
                if (value != _filterOptions)
                {
                    _filterOptions = value;
                    OnPropertyChanged("FilterOptions");
                }
            }
        }
        /// <summary>
        /// Returns false when it has queued the items itself in saved order, and true when
        /// Initialize should add them in default order. Each Remove drops a field and its
        /// delimiter.
        /// </summary>
        bool ProcessVersion1(string sval)
        {
            string sVersion = sval.Split(Constants.DelimiterVersion).FirstOrDefault();
            if (sVersion == null)
                return true;
            sval = sval.Remove(0, sVersion.Length + 1);
            string sOption = sval.Split(Constants.DelimiterFilter).FirstOrDefault();
            if (sOption == null)
                return true;
            sval = sval.Remove(0, sOption.Length + 1);
            FilterOptions = Convert.ToInt32(sOption);
            string sOrder = sval.Split(Constants.DelimiterSorting).FirstOrDefault();
            if (sOrder == null)
                return true;
            sval = sval.Remove(0, sOrder.Length + 1);
            // Matches the True written by bool.ToString in Save.
            SortItems = string.Compare(sOrder, "True", StringComparison.Ordinal) == 0;
            if (!string.IsNullOrEmpty(sval))
            {
                string[] sArray = sval.Split(new[] { Constants.DelimiterID }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < sArray.Count(); i++)
                {
                    string sID = sArray[i];
                    bool bNew = false;
                    if (sID.StartsWith("["))
                    {
                        sArray[i] = sID = sID.Remove(0, 1);
                        bNew = true;
                    }
                    // IDs with no matching item are skipped.
                    TSApplicationItem app = _applicationItems.FirstOrDefault(app1 => app1.ID == Convert.ToInt32(sID));
                    if (app != null)
                        if (UIAddItem != null && FilterFlagHelper.IsSet(FilterOptions, app.Type))
                        {
                            if (bNew)
                                app.Status = (int)TSApplicationItem.AppStatus.New;
                            _dispatcher.BeginInvoke(UIAddItem, app);
                        }
                }
                // Items whose ID is not in the saved list are appended after the saved ones; those
                // that Save would write were added after the last save and are marked New.
                foreach (TSApplicationItem appItem in _applicationItems)
                {
                    if (string.IsNullOrEmpty(sArray.FirstOrDefault(ss => ss == appItem.ID.ToString(CultureInfo.InvariantCulture))))
                        if (UIAddItem != null && FilterFlagHelper.IsSet(FilterOptions, appItem.Type))
                        {
                            if (IsSaved(appItem))
                                appItem.Status = (int)TSApplicationItem.AppStatus.New;
                            _dispatcher.BeginInvoke(UIAddItem, appItem);
                        }
                }
            }
            else
            {
                FilterOptions = Constants.DefaultFilter;
                //filter is set - initial set the filter only
                return true;
            }
            return false;
        }
        /// <summary>
        /// ID 999 is always written; otherwise an item is written when its ID is non-zero and its
        /// Type is not Version.
        /// </summary>
        static bool IsSaved(TSApplicationItem it)
        {
            return it.ID == 999 || (it.Type != (int) TSApplicationItem.AppType.Version && it.ID != 0);
        }
        /// <summary>
        /// Several app types map to NativeApps, and so does any unknown value.
        /// </summary>
        int ConvertTSAppType(int type)
        {
            FilterFlag ff;
            switch (type)
            {
                case (int)TSApplicationItem.AppType.EL:
                    ff = FilterFlag.ELApps;
                    break;
                case (int)TSApplicationItem.AppType.QuadaRo:
                case (int)TSApplicationItem.AppType.Custom:
                case (int)TSApplicationItem.AppType.Account:
                    ff = FilterFlag.NativeApps;
                    break;
                case (int)TSApplicationItem.AppType.XWin:
                    ff = FilterFlag.OtherApps;
                    break;
                default:
                    ff = FilterFlag.NativeApps;
                    break;
            }
            return (int)ff;
        }
        void ClearUI()
        {
            UIClearItems?.Invoke();
        }
        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));            
        }
    }
}

/*
 * Code-behind for a popup list of applications that slides open from a screen edge, lets the user
 * pick, reorder or search items, and reports the choice through the CloseForm event. The window
 * binds to itself and fills its observable list from the model's UIAddItem and UIClearItems
 * events, which fire while a background worker runs the model's initialization. Every close path
 * goes through ClosingAnimation, which runs once, may slide the window out and then raises
 * CloseForm. The Closing handler saves the current order and cancels any close that was not yet
 * allowed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using QuadaRo.AppList.Dialogs.Controls;
using QuadaRo.AppList.Model;
using QuadaRo.AppList.Utils;

namespace QuadaRo.AppList.Dialogs
{
    public partial class MainView : INotifyPropertyChanged
    {
        /// <summary>
        /// Set once the window may really close; until then the Closing handler cancels the close
        /// and starts the closing path.
        /// </summary>
        private bool _bAllowClosing;
        private const string AnimationName = "AnimatedTranslateTransform";
        private const string AnimationNameOpen = "AnimatedTranslateTransformOpen";
        /// <summary>
        /// WM_GETDLGCODE and DLGC_WANTALLKEYS, used by the hook so the window receives every key,
        /// including navigation keys.
        /// </summary>
        private const int WmGetDlgCode = 0x0087;
        private const int DlgcWantAllKeys = 0x0004;
        private bool _isloading;
        /// <summary>
        /// Cleared only by Escape, so a dismissal with Escape keeps the list order unsaved.
        /// </summary>
        private bool _bAllowSaving = true;
        private bool _bItemClicked;
        public OpenDialogType OpenType { get; set; }
        public bool ShowAnimation;
        public Direction Aligned;
        // ReSharper disable once InconsistentNaming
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

        private string _selectedCaption;
        public string SelectedCaption
        {
            get => _selectedCaption;
            set
            {
                if (value != _selectedCaption)
                {
                    _selectedCaption = value;
                    OnPropertyChanged("SelectedCaption");
                }
            }
        }
        #region Public Property Definitions
        private System.Collections.ObjectModel.ObservableCollection<ListItem> _items;
        public System.Collections.ObjectModel.ObservableCollection<ListItem> ListItems
        {
            get
            {
                return _items;
            }
            set
            {
                if (value != _items)
                {
                    _items = value;
                    OnPropertyChanged("ListItems");

                }
            }
        }
        /// <summary>
        /// Makes ClosingAnimation run at most once, even though deactivation, Escape, selection and
        /// Closing can all call it.
        /// </summary>
        private bool _bCalledOnce;
        private ListViewDragDropManager<ListItem> _dragMgr;
        #endregion
        /// <summary>
        /// Subscribes to the model's events here, so items added during initialization land in
        /// _items, which must exist before the worker starts in OnSourceInitialized.
        /// </summary>
        public MainView(TSAppModel model)
        {
            InitializeComponent();
            DataContext = this;
            IsLoading = true;
            OpenType = OpenDialogType.Tab;
            _items = new System.Collections.ObjectModel.ObservableCollection<ListItem>();
            _dragMgr = new ListViewDragDropManager<ListItem>(_lstApps);
            Model = model;
            Model.UIAddItem += ModelUIAddItem;
            Model.UIClearItems += ModelUIClearItems;
            Model.UISetFilterOptions += ModelUISetFilterOptions;
            Model.PropertyChanged += ModelPropertyChanged;

        }

        public TSAppModel Model { get; private set; }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // The hook answers WM_GETDLGCODE with DLGC_WANTALLKEYS, so the window gets all keys
            // rather than having some taken as dialog navigation.
            HwndSource.FromHwnd(hwnd).AddHook(ChildHwndSourceHook);
            OpeningAnimation();
        }
        private IntPtr ChildHwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmGetDlgCode)
            {
                handled = true;
                return new IntPtr(DlgcWantAllKeys);
            }
            return IntPtr.Zero;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            try
            {
                var worker = new BackgroundWorker();
                worker.DoWork += BackgroundWorkerDoWork;
                worker.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;
                // Model.Initialize runs on the worker thread; its item events then fill ListItems.
                worker.RunWorkerAsync(1000);
                _lstApps.Drop += LstAppsDrop;
                _lstApps.MouseLeftButtonUp += LstAppsMouseLeftButtonUp;
                _lstApps.PreviewKeyUp += LstAppsPreviewKeyUp;
            }
            catch (Exception exception)
            {
                FileOperations.Log(LogLevel.Error, $"Error: {exception.Message}\r\nStack: {exception.StackTrace}");
            }
        }

        private void ClosingAnimation()
        {
            // Only the first call continues; later calls return at once, so CloseForm is raised
            // once.
            if (_bCalledOnce) return;
            _bCalledOnce = true;

            if (!ShowAnimation)
            {
                _bAllowClosing = true;
                CloseForm.Invoke();
                return;
            }
            try
            {
                var translate = new TranslateTransform();
                RenderTransform = translate;
                // The transform is registered by name so the storyboard from AnimationHelper can
                // target it; the name is unregistered right after Begin, so registering it again
                // does not hit a duplicate name.
                RegisterName(AnimationName, translate);
                var strb = new Storyboard();

                // The helper gets the window's left, top, right and bottom edges, e.g. Left 100
                // and Width 300 give a right edge of 400.
                var animationHelper = new AnimationHelper(Left, Top, Left + Width, Top + Height);
                if (Aligned == Direction.Left)
                {
                    animationHelper.AddAnimationLeftClose(AnimationName, ref strb);
                }
                else if (Aligned == Direction.Right)
                {
                    animationHelper.AddAnimationRightClose(AnimationName, ref strb);
                }
                else if (Aligned == Direction.Bottom)
                {
                    animationHelper.AddAnimationBottomClose(AnimationName, ref strb);
                }
                else if (Aligned == Direction.Top)
                {
                    animationHelper.AddAnimationTopClose(AnimationName, ref strb);
                }
                // CloseForm is raised only when the slide finishes, through
                // StrbStoryboardCompleted.
                strb.Completed += StrbStoryboardCompleted;
                strb.Begin(this);
                UnregisterName(AnimationName);
            }
            catch (Exception ex)
            {
                FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");
            }
        }

        private void StrbStoryboardCompleted(object sender, EventArgs e)
        {
            _bAllowClosing = true;
            CloseForm.Invoke();
        }

        private void OpeningAnimation()
        {
            if (!ShowAnimation)
            {
                return;
            }
            // The scroll bar stays hidden while the window slides in and comes back in
            // StrbOpenStoryboardCompleted.
            ScrollViewer.SetVerticalScrollBarVisibility(_lstApps, ScrollBarVisibility.Hidden);
            var translate = new TranslateTransform();
            RenderTransform = translate;
            RegisterName(AnimationNameOpen, translate);
            var strb = new Storyboard();
            var animationHelper = new AnimationHelper(Left, Top, Left + Width, Top + Height);
            switch(Aligned)
            {
                case Direction.Left:
                    animationHelper.AddAnimationLeftOpen(AnimationNameOpen, ref strb, this);
                    break;
                case Direction.Top:
                    animationHelper.AddAnimationTopOpen(AnimationNameOpen, ref strb, this);
                    break;
                case Direction.Right:
                    animationHelper.AddAnimationRightOpen(AnimationNameOpen, ref strb, this);
                    break;
                case Direction.Bottom:
                    animationHelper.AddAnimationBottomOpen(AnimationNameOpen, ref strb, this);
                    break;
            }
            strb.Completed += StrbOpenStoryboardCompleted;
            strb.Begin(this);
            UnregisterName(AnimationNameOpen);
        }

        private void StrbOpenStoryboardCompleted(object sender, EventArgs e)
        {
            ScrollViewer.SetVerticalScrollBarVisibility(_lstApps, ScrollBarVisibility.Auto);
        }

        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            ScrollViewer.SetVerticalScrollBarVisibility(_lstApps, ScrollBarVisibility.Auto);
        }

        // ReSharper disable once InconsistentNaming
        private void LstAppsMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProcessItemSelected();
        }

        // ReSharper disable once InconsistentNaming
        private void LstAppsPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Return and Space pick the selected item like a left click.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                ProcessItemSelected();
            }
        }

        public ListItem FeedBackItem
        {
            get
            {
                return _feedBackItem;
            }
            set
            {
                if (value != _feedBackItem)
                {
                    _feedBackItem = value;
                    OnPropertyChanged("FeedBackItem");

                }
            }
        }
        /// <summary>
        /// SetFeedBackApp changes this instance's properties in place, then raises FeedBackItem's
        /// change so the button's bindings read them again.
        /// </summary>
        private ListItem _feedBackItem = new ListItem("", IntPtr.Zero, 0, "", "");
        private void ProcessItemSelected()
        {
            // SelectedIndex is -1 when nothing is selected, and then the click or key does
            // nothing.
            if (_lstApps.SelectedIndex == -1) return;
            var item = _lstApps.Items[_lstApps.SelectedIndex] as ListItem;
            if (item != null && item.Status == ItemStatus.New)
            {
                // An item still marked New has its flag cleared in the model, keyed by its
                // original caption.
                Model.ResetNewFlag(item.GetOriginalCaption());

            }
            _bItemClicked = true;
            if (item == null) return;
            _bAllowClosing = true;
            // SelectedCaption is set before ClosingAnimation, so it already holds the choice when
            // CloseForm is raised.
            SelectedCaption = item.GetOriginalCaption();
            ClosingAnimation();
        }
        private void LstAppsDrop(object sender, DragEventArgs e)
        {
            // After a manual drag the model stops sorting, so the user's order is kept.
            Model.SortItems = false;
            // Positions are saved only when the search box is empty, since only the full list
            // gives the complete order.
            if (_ctrlSearch.State == SearchBoxState.Empty)
            {
                NormalizePositionsAndSave();
            }
            _bItemClicked = true;
        }
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the model's switch to not loading is copied; the view sets IsLoading to true
            // itself.
            if (e.PropertyName != "IsLoading" || Model.IsLoading) return;
            IsLoading = false;
        }
        private void ModelUIClearItems()
        {
            ListItems.Clear();
        }

        private void SetFeedBackApp(TSApplicationItem item)
        {
            
            using (Icon icon = System.Drawing.Icon.FromHandle(item.Icon))
            {
                // The icon handle is turned into a BitmapSource the button can bind to; the using
                // block disposes the Icon wrapper after the copy.
                FeedBackItem.ItemIcon = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, new Int32Rect(0, 0, icon.Width, icon.Height), BitmapSizeOptions.FromEmptyOptions());
            }

            FeedBackItem.Caption = item.Caption;
            FeedBackItem.IsVisible = true;
            // The same FeedBackItem instance was changed in place, so the setter would see no
            // change and raise nothing.
            OnPropertyChanged("FeedBackItem");
        }
        private void ModelUIAddItem(TSApplicationItem item)
        {
            try
            {
                // Items flagged ShowInToolbar fill the single feedback button instead of the list,
                // so a later one replaces the earlier one.
                if (item.ShowInToolbar)
                {
                    SetFeedBackApp(item);
                }
                else
                {
                    // A DefaultPosition of -1 appends: with 5 items already listed the new item
                    // gets index 5; any other value is used as it is.
                    var idx = item.DefaultPosition == -1 ? ListItems.Count : item.DefaultPosition;
                    var litem = new ListItem(item.Caption, item.Icon, idx, item.ShortName, item.ToolTip) { Status = (ItemStatus)item.Status };
                    ListItems.Add(litem);
                }
            }
            catch (Exception ex)
            {
                FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");
            }
        }
        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            IsLoading = true;
            Model.Initialize(false);
        }
        private void ModelUISetFilterOptions()
        {
        }
        private void CommandBindingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The bound command's parameter must not be null, since ToString is called on it.
            Model.Search(e.Parameter.ToString());
        }

        private void DragWindow(object sender, MouseButtonEventArgs args)
        {
            // DragMove returns once the mouse button is released; the animation is then turned
            // off, so the window closes where it was moved instead of sliding.
            DragMove();
            ShowAnimation = false;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event FormCloseDelegate CloseForm;
        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            _bItemClicked = true;
            ClosingAnimation();
        }

        /// <summary>
        /// Renumbers every item by its current place in the collection, so three items get 0, 1 and
        /// 2 whatever their old indexes were, then hands the list to the model.
        /// </summary>
        private void NormalizePositionsAndSave()
        {
            var idx = 0;
            foreach (var item in _items)
            {
                item.ChangedIndex = idx++;
            }
            Model.Save(ListItems);
        }
        private void MywindClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Runs on each Closing event, so a close that gets cancelled below still saves the
                // order.
                if (_ctrlSearch.State == SearchBoxState.Empty && _bAllowSaving) { NormalizePositionsAndSave(); };

                // A close that was not allowed yet, such as one from the system, is cancelled and
                // sent through ClosingAnimation, which raises CloseForm later.
                if (!_bAllowClosing)
                {
                    ClosingAnimation();
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");
            }
        }

        private void MywindKeyDown(object sender, KeyEventArgs e)
        {
            // Any key other than Return moves focus to the search box so typing goes to the
            // search; Return is left alone so the list can use it to pick an item.
            if (!_ctrlSearch.IsTextHasFocus() && e.Key != Key.Return)
            {
                _ctrlSearch.SetFocus();
            }
            if (e.Key == Key.Escape)
            {
                // Escape closes without saving the order.
                _bAllowSaving = false;
                _bAllowClosing = true;
                ClosingAnimation();
            }
        }
        private void MywindDeactivated(object sender, EventArgs e)
        {
            // Losing activation, e.g. by clicking another window, closes the popup.
            ClosingAnimation();
        }

        private void MywindLostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void _btnFeedback_OnClick(object sender, RoutedEventArgs e)
        {
            _bItemClicked = true;
            _bAllowClosing = true;
            // The feedback button reports the caption stored in FeedBackItem by SetFeedBackApp.
            SelectedCaption = FeedBackItem.Caption;
            ClosingAnimation();
        }

        private void _btnQuickStart_OnClick(object sender, RoutedEventArgs e)
        {
           
            _bItemClicked = true;
            _bAllowClosing = true;
            // The quick start button reports the fixed caption "Quick Start" instead of a list
            // item.
            SelectedCaption = "Quick Start";
            ClosingAnimation();
        }
    }
}

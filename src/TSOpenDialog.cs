/*
 * Keeps a tab window attached to a parent window, plus a MainView dialog. Initilize stores the
 * parent handle, version, desktop name and two host callbacks; DisplayTab then creates the tab,
 * whose ShowOpenDialog event sets a flag and calls the host's show callback. DisplayView builds
 * the dialog once, picks Tab or Direct mode from that flag, restores the size and position saved
 * per desktop name, and in Tab mode docks it beside the tab and fits it to the screen's working
 * area. On CloseForm the geometry is saved, the dialog is dropped and any selected caption goes to
 * the launch callback.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using QuadaRo.AppList.Dialogs;
using System.Windows.Forms;
using System.Windows;
using QuadaRo.AppList.Model;
using QuadaRo.AppList.Utils;
using QuadaRo.AppList.Interface;

namespace QuadaRo.AppList
{
    public class TSOpenDialog : ITSAppHelper, INotifyPropertyChanged
    {

        public delegate void FpLaunchApp(string caption);
        public delegate void FpShowOpenDialog();
        public event PropertyChangedEventHandler PropertyChanged;

        private IntPtr _hWndParent;
        private TabBalloon _balloon;
        private FpShowOpenDialog _fpShowOpenDialog;
        private FpLaunchApp _fpLaunchApp;
        /// <summary>
        /// Set when the tab asks for the dialog and cleared by the next DisplayView, so only that
        /// one call opens in Tab mode.
        /// </summary>
        private bool _isClicked;
        private Version _currentVersion;
        private string _desktopName;
        /// <summary>
        /// Created by DisplayView and set back to null in DialogCloseForm, so the first display
        /// after each close builds a new MainView.
        /// </summary>
        private MainView _openDialog;

        /// <summary>
        /// The Version constructor throws on null or malformed text before the callbacks are
        /// stored, leaving both callbacks null. Each call adds another unhandled-exception handler,
        /// so calling this twice shows each such exception twice.
        /// </summary>
        public void Initilize(IntPtr hWnd, string sVersion, string sDesktopCaption, FpLaunchApp fpLaunch, FpShowOpenDialog fpShow)
        {
            _hWndParent = hWnd;
            _desktopName = sDesktopCaption;
            _currentVersion = new Version(sVersion);
            _fpShowOpenDialog = fpShow;
            _fpLaunchApp = fpLaunch;

            try
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// The log gets the message and stack trace; the message box shows the message only.
        /// </summary>
        public static void ShowException(Exception ex)
        {
            FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");
            System.Windows.Forms.MessageBox.Show($"Error: {ex.Message}", "AppException");
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            if (ex != null)
                ShowException(ex);
        }

        /// <summary>
        /// Compares ordinally and acts only on a real change; with no tab yet, the stored name is
        /// still updated and DisplayTab uses it later.
        /// </summary>
        public void UpdateDesktopName(string sDesktopName)
        {
            if (string.Compare(_desktopName, sDesktopName, StringComparison.Ordinal) != 0)
            {
                _desktopName = sDesktopName;
                if (_balloon != null)
                    _balloon.UpdateDesktopName(sDesktopName);
            }
        }

        public void SetCloseState()
        {
            if (_balloon != null)
                _balloon.IsFormVisible = false;
        }

        /// <summary>
        /// Runs its body only while no tab exists. The tab is always created, but it is shown only
        /// if the settings mark it visible for this desktop name.
        /// </summary>
        public void DisplayTab()
        {
            if (_balloon == null)
            {
                _balloon = new TabBalloon(_hWndParent, _desktopName);
                _balloon.ShowOpenDialog += BalloonShowOpenDialog;
                _balloon.SetParent();
                if (SettingsHelper.GetVisible(_desktopName))
                    _balloon.Show();
            }
        }

        /// <summary>
        /// Needs DisplayTab to have run first, since _balloon is dereferenced without a null check,
        /// as in ShowHideTab and SetTabPosition.
        /// </summary>
        public bool IsTabVisible()
        {
            return _balloon.Visibility == Visibility.Visible;
        }
        public void ShowHideTab(bool bVal)
        {
            // The flag is stored per desktop name before the visibility changes, so DisplayTab and
            // DisplayView read the new value later.
            SettingsHelper.SetVisible(_desktopName, bVal);
            _balloon.Visibility = bVal ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// The collection and user are used only when the dialog is created; while a dialog exists,
        /// later calls reuse it and ignore new arguments. Any failure is logged, not shown, and
        /// clears the tab's form state.
        /// </summary>
        public void DisplayView(Collection<TSApplicationItem> col, string sUser)
        {
            try
            {
                if (_openDialog == null)
                {
                    var vm = new TSAppModel(col, _currentVersion, sUser);
                    _openDialog = new MainView(vm);

                    if (SettingsHelper.GetVisible(_desktopName))
                        _openDialog.Owner = _balloon;
                    _openDialog.WindowStartupLocation = WindowStartupLocation.Manual;
                    _openDialog.CloseForm += DialogCloseForm;
                }

                _openDialog.OpenType = _isClicked ? OpenDialogType.Tab : OpenDialogType.Direct;
                _isClicked = false;
                // Size is always restored; PositionFromString sets the position only in Direct
                // mode, because Tab mode places the dialog next to the tab below.
                PositionFromString(SettingsHelper.GetDialogSize(_desktopName, _openDialog.OpenType), _openDialog);

                // Docks to the tab's side. For example, with Right alignment, a tab Left of 1890
                // and a dialog Width of 400, the dialog gets Left 1490. Bottom puts the dialog
                // above the tab and Top puts it below.
                if (_openDialog.OpenType == OpenDialogType.Tab)
                {
                    _openDialog.ShowAnimation = true;
                    _openDialog.Aligned = _balloon.AlignDirection;
                    if (_openDialog.Aligned == Direction.Left)
                    {
                        _openDialog.Left = _balloon.Left + _balloon.Width;
                        _openDialog.Top = _balloon.Top;
                        AdjustTop();
                    }
                    else if (_openDialog.Aligned == Direction.Right)
                    {
                        _openDialog.Left = _balloon.Left - _openDialog.Width;
                        _openDialog.Top = _balloon.Top;
                        AdjustTop();
                    }
                    else if (_openDialog.Aligned == Direction.Bottom)
                    {
                            _openDialog.Top = _balloon.Top - Math.Abs(_openDialog.Height);
                        _openDialog.Left = _balloon.Left;
                        AdjustLeft();
                    }
                    else if (_openDialog.Aligned == Direction.Top)
                    {
                        _openDialog.Top = _balloon.Top + _balloon.Height;
                        _openDialog.Left = _balloon.Left;
                        AdjustLeft();
                    }
                }
                _openDialog.Show();
            }
            catch (Exception ex)
            {
                _balloon.IsFormVisible = false;
                FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Settings are saved before the tab closes; Close needs an existing tab.
        /// </summary>
        public void Uninit()
        {
            SettingsHelper.Save();
            Close();
        }

        public void SetTabPosition()
        {
            _balloon.SetLocation();
        }

        /// <summary>
        /// Tests the tab's top-left corner, rounded to whole pixels, and returns the first screen
        /// whose working area contains it, or null, in which case the Adjust methods leave the
        /// dialog as it is.
        /// </summary>
        public Screen GetScreen(TabBalloon tab)
        {
            foreach (var screen in Screen.AllScreens)
            {
                var p = new System.Drawing.Point(Convert.ToInt32(tab.Left), Convert.ToInt32(tab.Top));
                if (screen.WorkingArea.Contains(p))
                    return screen;
            }
            return null;
        }

        /// <summary>
        /// Produces Left:Top:Width:Height, such as "100:50:400:300", taking the size from the
        /// content's actual size. It returns an empty string when the content is no
        /// FrameworkElement, and PositionFromString ignores that.
        /// </summary>
        private string PositionToString(MainView view)
        {
            var content = view.Content as FrameworkElement;
            if (content != null)
                return $"{view.Left}{_delimiter}{view.Top}{_delimiter}{content.ActualWidth}{_delimiter}{content.ActualHeight}";
            return "";
        }

        private void PositionFromString(string sWindowPos, MainView view)
        {
            if (string.IsNullOrEmpty(sWindowPos))
                return;
            // Any text without exactly four fields is ignored; a field that is not a number
            // throws, and the exception lands in DisplayView's catch.
            var tokens = sWindowPos.Split(new[] {_delimiter});
            if (tokens.Length == 4)
            {
                view.Width = Convert.ToDouble(tokens[2]);
                view.Height = Convert.ToDouble(tokens[3]);
                if (view.OpenType == OpenDialogType.Direct)
                {
                    int totalWidth = GetTotalScreenWidth();
                    int totalHeight = GetTotalScreenHeight();
                    var x = (int) Convert.ToDouble(tokens[0]);
                    var y = (int) Convert.ToDouble(tokens[1]);
                    // Clamps to the summed working-area widths. For example, with screens 1920 and
                    // 1280 wide the total is 3200, so a saved x of 3500 with Width 400 gives Left
                    // 2800.
                    view.Left = x > totalWidth ? totalWidth - view.Width : x;
                    view.Top = y > totalHeight ? totalHeight - view.Height : y;
                }
            }
        }

        private void Close()
        {
            _balloon.Close();
            _balloon = null;
        }

        private void BalloonShowOpenDialog()
        {
            try
            {
                // The flag is set before the callback, so a DisplayView the host runs from it
                // opens in Tab mode.
                _isClicked = true;
                if (_fpShowOpenDialog != null)
                    _fpShowOpenDialog();
            }
            catch (Exception ex)
            {
                FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Shifts the dialog left by its overflow past the working area's right edge, never below
        /// 0. For example, with Right 1920, Left 1700 and Width 400 the right edge is 2100, so Left
        /// becomes 1520.
        /// </summary>
        private void AdjustLeft()
        {
            try
            {
                var screen = GetScreen(_balloon);
                if (screen != null)
                {
                    var rect = screen.WorkingArea;
                    var width = _openDialog.Left + _openDialog.Width;
                    if (width > rect.Right)
                    {
                        var diff = _openDialog.Left - Math.Abs(width - rect.Right);
                        _openDialog.Left = diff < 0 ? 0 : diff;
                    }
                }
            }
            catch (Exception ex)
            {
                FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// delta is the screen height outside the working area. For example, with Bounds 1080,
        /// working height 1040, Top 900 and Height 300, the bottom at 1200 is past 1040, so Top
        /// becomes 900 - 120 - 40 = 740.
        /// </summary>
        private void AdjustTop()
        {
            try
            {
                var screen = GetScreen(_balloon);
                if (screen != null)
                {
                    double delta = screen.Bounds.Height - screen.WorkingArea.Height;
                    var rect = screen.WorkingArea;
                    var height = _openDialog.Top + _openDialog.Height;
                    if (height > rect.Bottom)
                    {
                        _openDialog.Top = _openDialog.Top - Math.Abs(height - rect.Bottom - delta) - delta;
                    }
                    else
                    {
                        _openDialog.Top = _balloon.Top;
                    }
                }
            }
            catch (Exception ex)
            {
                FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");

            }
        }

        private int GetTotalScreenWidth()
        {
            return Screen.AllScreens.Aggregate(0, (current, screen) => current + screen.WorkingArea.Width);
        }

        private int GetTotalScreenHeight()
        {
            var primaryHeight = Screen.PrimaryScreen.WorkingArea.Height;
            // Adding the primary height keeps the sequence non-empty, so Max cannot throw; the
            // result is the tallest working area.
            return Screen.AllScreens.Select(screen => screen.WorkingArea.Height).Concat(new[] { primaryHeight }).Max();
        }

        private void DialogCloseForm()
        {
            try
            {
                if (_openDialog != null)
                {
                    // The geometry is read and saved before Close, while the content still reports
                    // its actual size.
                    SettingsHelper.SetDialogSize(_desktopName, PositionToString(_openDialog), _openDialog.OpenType);
                    _openDialog.Close();
                    if (_balloon != null && SettingsHelper.GetVisible(_desktopName))
                    {
                        _balloon.IsFormVisible = false;
                        _balloon.FireActivate = true;
                    }
                    if (_openDialog.Owner != null)
                        _openDialog.Owner.Activate();
                    // Message 7 is posted to the parent window after the owner is activated; the
                    // handler is removed before the view is dropped.
                    Win32Interops.PostMessage(_hWndParent, 7, IntPtr.Zero, IntPtr.Zero);
                    _openDialog.CloseForm -= DialogCloseForm;
                    // The closed view is dropped before the launch, so a throwing callback still
                    // lets the next DisplayView create a new one. An empty caption means nothing was
                    // chosen and no launch is requested.
                    var caption = _openDialog.SelectedCaption;
                    _openDialog = null;
                    if (!string.IsNullOrEmpty(caption))
                        _fpLaunchApp(caption);
                }
            }
            catch (Exception ex)
            {
                FileOperations.Log(LogLevel.Error, $"Error: {ex.Message}\r\nStack: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Used both to write and to split the saved geometry, so both sides must keep the same
        /// character.
        /// </summary>
        private char _delimiter = ':';
    }
}

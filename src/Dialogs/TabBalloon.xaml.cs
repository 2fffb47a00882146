/*
 * Keeps a small tab window pinned to one edge of an owner native window, lets the user drag it,
 * and saves its edge and offset per desktop name through SettingsHelper. A left-button drag moves
 * the window inside the owner's rectangle (OnMouseMove). On release, SetDirection snaps it to the
 * nearest edge and records its offsets from each side, and SetPositions later replays those
 * offsets when the owner moves or resizes. A press and release without movement counts as a click
 * and raises ShowOpenDialog. Owner rectangles come from Win32 in physical pixels and are scaled by
 * the DPI factors into WPF units before any comparison with Left and Top.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime;
using QuadaRo.AppList.Utils;
using System.ComponentModel;
using System.Drawing;

namespace QuadaRo.AppList.Dialogs
{
    public partial class TabBalloon : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// True only between a left-button press and its release; OnMouseMove ignores movement
        /// while it is false.
        /// </summary>
        private bool _inDrag;
        /// <summary>
        /// Mouse position at button-down in screen pixels; each drag delta is measured from it.
        /// </summary>
        private System.Windows.Point _anchorPoint;
        /// <summary>
        /// Window position at button-down, in WPF units; every drag step is computed from these
        /// rather than from the current position, and an unchanged pair at release marks a click.
        /// </summary>
        private double _dPreLeft;
        private double _dPreTop;
        private readonly IntPtr _parentHandle;
        private bool _isFormVisible;
       
        /// <summary>
        /// Offsets of the window from the owner's four sides, written by SetDirection (or from
        /// saved settings in SetParent) and read by the Adjust methods to rebuild the position
        /// after the owner changes.
        /// </summary>
        private double _relativeTop;
        private double _relativeBottom;
        private double _relativeLeft;
        private double _relativeRight;
        /// <summary>
        /// Key under which direction and offsets are stored in SettingsHelper.
        /// </summary>
        private string _desktopName;
        private Direction _alignDirection = Direction.Left;
        /// <summary>
        /// Edge chosen by the previous snap; GetDirection uses it to keep the same edge while the
        /// window sits in a corner region.
        /// </summary>
        private Direction _lastDirection = Direction.Left;
        private System.Windows.Input.Cursor _lastCursor;
        /// <summary>
        /// When true the Adjust methods measure from the owner's right or bottom side instead of
        /// its left or top, so the tab keeps its distance from the nearer end when the owner
        /// resizes.
        /// </summary>
        private bool _isRelativeToRightOrBottom;
        /// <summary>
        /// Owner rectangle from the latest SetPositions, already scaled into WPF units.
        /// </summary>
        private RECT _parentRect = new RECT();
        /// <summary>
        /// Ratio 96 / system DPI, used to turn physical pixels into WPF units; at 144 DPI it is
        /// 0.667, so a 1500-pixel-wide owner becomes 1000 units.
        /// </summary>
        private readonly double _dDpix;
        private readonly double _dDpiy;

        /// <summary>
        /// Size for Left and Right alignment (tall and narrow); the Horizontal pair below is used
        /// for Top and Bottom.
        /// </summary>
        private const double VerticalWindowHeight = 90.0;
        private const double VerticalWindowWidth = 25.0;
        private const double HorizontalWindowHeight = 25.0;
        private const double HorizontalWindowWidth = 100.0;
        /// <summary>
        /// Extra width added toward the owner's interior while the form is open, for Left and Right
        /// alignment only.
        /// </summary>
        private const double OpenWidth = 5.0;

        /// <summary>
        /// While true, left alignment centers the tab vertically instead of using _relativeTop; it
        /// turns false once a saved offset is loaded or the user drags the tab.
        /// </summary>
        private bool _bIsPercent = true;
        /// <summary>
        /// Size of the corner regions in GetDirection, recomputed there as a quarter of the owner's
        /// width and height.
        /// </summary>
        private double _cornerWidth = 100;  
        private double _cornerHeight = 100;
        /// <summary>
        /// One-shot request: when set, the next activation of this window posts WM_NCACTIVATE to
        /// the owner and then clears it.
        /// </summary>
        public bool FireActivate = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public delegate void UIShowOpenDialog();
        /// <summary>
        /// Raised on a click (press and release without moving) while the form is not already
        /// visible.
        /// </summary>
        public event UIShowOpenDialog ShowOpenDialog;

        public Direction AlignDirection
        {
            get { return _alignDirection; }
            set
            {
                // Saves and notifies only on a real change, so assigning the current edge writes
                // nothing.
                if(value != _alignDirection)
                {
                    _alignDirection = value;
                    SettingsHelper.SetAlignDirection(_desktopName, value);
                    this.OnPropertyChanged("AlignDirection");
                }
            }
        }

        public bool IsFormVisible
        {
            get { return _isFormVisible; }
            set
            {
                if (value != _isFormVisible)
                {
                    _isFormVisible = value;
                    this.OnPropertyChanged("IsFormVisible");
                    // Runs after the notification; for Left and Right alignment it widens or
                    // narrows the window by OpenWidth.
                    this.AdjustPositionOnOpenOrClose(value);
                }
            }
        }
        
        public TabBalloon(IntPtr hwnd, string sDesktopName)
        {
            InitializeComponent();
            _parentHandle = hwnd;
            _desktopName = sDesktopName;
            DataContext = this;
           
            // Settings must be loaded before the saved direction is read on the next line.
            SettingsHelper.Load();

            // The setter saves only if the loaded edge differs from the Left default;
            // _lastDirection starts equal to it, so the first snap in a corner keeps this edge.
            _lastDirection = AlignDirection = SettingsHelper.GetAlignDirection(_desktopName);

            // For Japanese culture the open and close labels on all four edges drop to font size
            // 9.
            if ("ja" == System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName)
            {
                leftClose.FontSize = 9;
                leftOpen.FontSize = 9;
                rightClose.FontSize = 9;
                rightOpen.FontSize = 9;
                topClose.FontSize = 9;
                topOpen.FontSize = 9;
                bottomClose.FontSize = 9;
                bottomOpen.FontSize = 9;
            }
            // Graphics on a null window handle reads the screen DPI; at 120 DPI both factors are
            // 0.8.
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                _dDpix = 96 / graphics.DpiX;
                _dDpiy = 96 / graphics.DpiY;
            }
        }

        /// <summary>
        /// Makes the owner native window the owner of this window, sizes the tab for its edge,
        /// loads any saved offset and places the tab.
        /// </summary>
        public void SetParent()
        {
            //We need to set WindowInteropHelper as owner and not window otherwise WindowInteropHelper's owner will be null
            WindowInteropHelper owner = new WindowInteropHelper(this);  
            owner.Owner = _parentHandle;

            // Tall narrow tab for side edges, short wide tab for top and bottom edges.
            if (AlignDirection == Direction.Left || AlignDirection == Direction.Right)
            {
                this.Height = VerticalWindowHeight;
                this.Width  = VerticalWindowWidth;
            }
            else
            {
                this.Height = HorizontalWindowHeight;
                this.Width = HorizontalWindowWidth;
            }

            if (AlignDirection == Direction.Left || AlignDirection == Direction.Right)
            {
                double topPosition = SettingsHelper.GetTop(_desktopName);
                // A negative saved value means none was stored, so _bIsPercent stays true and left
                // alignment centers the tab. A saved value fills both top and bottom offsets, but
                // with _isRelativeToRightOrBottom still false only the top one is used.
                if(topPosition >= 0)
                {
                   _relativeTop = _relativeBottom = topPosition;
                    _bIsPercent = false;
                }                  
            }
            else if (AlignDirection == Direction.Top || AlignDirection == Direction.Bottom)
            {
                // Same rule for Top and Bottom alignment with the horizontal offset; without a
                // saved value _relativeLeft stays 0 and the tab sits at the owner's left end.
                double leftPosition = SettingsHelper.GetLeft(_desktopName);
                if (leftPosition >= 0)
                {
                    _relativeLeft = _relativeRight = leftPosition;
                    _bIsPercent = false;
                }
            }
            Win32Interops.GetRect(_parentHandle, out _parentRect);

            SetPositions();

        }

        /// <summary>
        /// Re-places the tab from stored offsets against the owner's current rectangle, for use
        /// when the owner moves or resizes.
        /// </summary>
        public void SetLocation()
        {
            SetPositions();
        }
        public void UpdateDesktopName(string sdesktopName)
        {
            // Moves stored settings to the new key before switching, since SettingsHelper is still
            // addressed by the old name at this point.
            SettingsHelper.UpdateDesktopName(_desktopName, sdesktopName);
            _desktopName = sdesktopName;
        }
        #region Mouse DragMove
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            var wndHelper = new WindowInteropHelper(this);


            int exStyle = Win32Interops.GetWindowLong(wndHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Records the screen anchor and starting position for OnMouseMove, and marks the event
            // handled so the press goes no further.
            _anchorPoint = PointToScreen(e.GetPosition(this));
            _inDrag = true;
            _lastCursor = Cursor;
            _dPreLeft = Left;
            _dPreTop = Top;
            // Capturing the mouse keeps move events arriving after the pointer leaves this small
            // window.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if (!_inDrag)
            {
                return;
            }
            System.Windows.Point localAnchor = PointToScreen(e.GetPosition(this));

            // The horizontal delta grows to the right, but the vertical delta is inverted and
            // grows when the mouse moves up, which the Top formulas below undo with _dPreTop -
            // top.
            double left = localAnchor.X - _anchorPoint.X;
            double top = _anchorPoint.Y - localAnchor.Y;

            // Adjustment for scaling
            left *= _dDpix;
            top *= _dDpiy;

            RECT rect;
            // The owner rectangle is re-read on every move so a moving owner is tracked, then
            // scaled into WPF units.
            Win32Interops.GetRect(_parentHandle, out rect);

            rect.Left = (int)(rect.Left * _dDpix);
            rect.Top = (int)(rect.Top * _dDpiy);
            rect.Bottom = (int)(rect.Bottom * _dDpiy);
            rect.Right = (int)(rect.Right * _dDpix);

            // The cursor previews an edge only after a move of more than 5 units on either axis,
            // so small jitter after the press keeps the original cursor.
            if (Math.Abs(left) > 5 || Math.Abs(top) > 5)
            {
                SetCursor(rect);
            }
          
            // Left-aligned: only rightward movement counts, limited so the tab stays inside the
            // owner; leftward drags keep the tab at its starting Left.
            if(AlignDirection == Direction.Left)
            {
                if (left > 0)
                {
                    if (left <= (rect.Right - rect.Left - VerticalWindowWidth))
                    {
                        Left = _dPreLeft + left;
                    }
                    else
                    {
                        Left = _dPreLeft + (rect.Right - rect.Left - VerticalWindowWidth);
                    }
                }
                else
                {
                    Left = _dPreLeft;
                }
            }

            // Right-aligned mirror: only leftward movement counts, limited to the owner's width
            // minus the tab width.
            if (AlignDirection == Direction.Right) 
            {
                if(left < 0)
                {
                    if (left > rect.Left - rect.Right + VerticalWindowWidth)
                    {
                        Left = _dPreLeft + left;
                    }
                    else
                    {
                        Left = _dPreLeft - (rect.Right - rect.Left - VerticalWindowWidth);
                    }
                }
                else
                {
                    Left = _dPreLeft;
                }                
            }

            // Top or bottom alignment: the tab slides along the edge but is clamped between the
            // owner's sides. Example: owner from 0 to 800, start Left 650, drag +100 gives 850,
            // not below 800, so Left becomes 700.
            if (AlignDirection == Direction.Bottom || AlignDirection == Direction.Top)
            {
               
                if (left < 0)
                {
                    if (_dPreLeft + left > rect.Left)
                    {
                        Left = _dPreLeft + left;
                    }
                    else
                    {
                        Left = rect.Left;
                    }
                }
                else
                {
                    if (_dPreLeft + left + HorizontalWindowWidth < rect.Right)
                    {
                        Left = _dPreLeft + left;
                    }
                    else
                    {
                        Left = rect.Right - HorizontalWindowWidth;                   
                    }
                }
            }
            // Vertical placement is clamped between the owner's top and bottom. Example: start Top
            // 300, owner top 100 and bottom 700; dragging up 250 gives top 250, not below 200, so
            // Top becomes 100; dragging down 420 gives top -420, at or below -375, so Top becomes
            // 700 - 25 = 675.
            if (AlignDirection == Direction.Bottom || AlignDirection == Direction.Top)
            {
                if (top < _dPreTop - rect.Top) // as top < ddprtop - rcParent.top we can never go above parent window
                {
                    if (top <= _dPreTop - rect.Bottom + HorizontalWindowHeight)  
                    {
                        Top = (rect.Bottom - HorizontalWindowHeight);   
                    }
                    else
                    {
                        Top = _dPreTop - top;                        
                    }
                }
                else
                {
                    Top = rect.Top;                    
                }
            }
            else
            {
                // Left or right alignment uses the same clamping with the taller vertical height.
                if (top < _dPreTop - rect.Top) // as top < ddprtop - rcParent.top we can never go above parent window
                {
                    if (top <= _dPreTop - rect.Bottom + VerticalWindowHeight) //  as top < ddprtop - rcParentBottom then top + height < bottom as we cannot got below parent
                    {
                        Top = (rect.Bottom - VerticalWindowHeight);              
                    }
                    else
                    {
                        Top = _dPreTop - top;                        
                    }
                }
                else
                {
                    Top = rect.Top;                    
                }
            }
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Stays false unless a drag was in progress, so a release without a matching press
            // never opens the form.
            bool bSame = false;
            if (_inDrag)
            {
                ReleaseMouseCapture();
                _inDrag = false;
                Cursor = _lastCursor;
                e.Handled = true;
                // Exact equality with the press position means the window did not move, and the
                // release is treated as a click.
                bSame = (_dPreLeft == Left && _dPreTop == Top);
                if (!bSame)
                {
                    // A real move ends centering, snaps the tab to an edge and saves the new
                    // offsets; SetDirection assigns AlignDirection, whose setter saves the edge
                    // itself.
                    _bIsPercent = false;
                    SetDirection();
                    SettingsHelper.SetTop(_desktopName, _relativeTop);
                    SettingsHelper.SetLeft(_desktopName, _relativeLeft);
                }
            }
            if (bSame)
            {
                FireShowForm();
            }
        }
        #endregion


        #region Alignment Logic

        /// <summary>
        /// Chooses an edge from the window's current Left and Top against the scaled owner
        /// rectangle, or returns null when no test matches. There are three passes: first a corner
        /// region where the window is flush with exactly one side, then a corner region where the
        /// previous edge is kept, then the outer quarter band of each side, tested left, top,
        /// right, bottom.
        /// </summary>
        private Direction? GetDirection(RECT pRect)
        {
            // For an owner 800 by 600 the corner regions reach 200 across and 150 down from each
            // corner.
            _cornerWidth = (pRect.Right - pRect.Left) / 4;
            _cornerHeight = (pRect.Bottom - pRect.Top) / 4;
            
            // The +1 allows one unit of rounding, so a window flush against the left side just
            // below the top counts as left, while one flush against the top counts as top.
            if (IsTopLeftCorner(pRect) && Top > pRect.Top + 1 && Left == pRect.Left)
            {
                return Direction.Left;
            }
            if (IsTopLeftCorner(pRect) && Top == pRect.Top && Left > pRect.Left)
            {
                return Direction.Top;
            }

            if (IsTopRightCorner(pRect) && Top > pRect.Top + 1 && Left + Width == pRect.Right)
            {
                return Direction.Right;
            }
            if (IsTopRightCorner(pRect) && Top == pRect.Top && Left + Width < pRect.Right)
            {
                return Direction.Top;
            }

            if (IsBottomRightCorner(pRect) && (Top + Height == pRect.Bottom) && Left + Width < pRect.Right)
            {
                return Direction.Bottom;
            }
            if (IsBottomRightCorner(pRect) && (Top + Height < pRect.Bottom) && Left + Width == pRect.Right)
            {
                return Direction.Right;
            }

            if (IsBottomLeftCorner(pRect) && Left == pRect.Left && (Top + Height < pRect.Bottom))
            {
                return Direction.Left;
            }
            if (IsBottomLeftCorner(pRect) && (Top + Height == pRect.Bottom) && Left > pRect.Left)
            {
                return Direction.Bottom;
            }

            // Now handle the corners       
            if(IsTopLeftCorner(pRect) && _lastDirection == Direction.Left)
            {
                return Direction.Left;
            }
            if (IsTopLeftCorner(pRect) && _lastDirection == Direction.Top)
            {
                return  Direction.Top;
            }
            if (IsTopRightCorner(pRect) && _lastDirection == Direction.Top)
            {
                return Direction.Top;
            }
            if (IsTopRightCorner(pRect) && _lastDirection == Direction.Right)
            {
                return Direction.Right;
            }

            if (IsBottomRightCorner(pRect) && _lastDirection == Direction.Right)
            {
                return  Direction.Right;
            }
            if (IsBottomRightCorner(pRect) && _lastDirection == Direction.Bottom)
            {
                return  Direction.Bottom;
            }
            if (IsBottomLeftCorner(pRect) && _lastDirection == Direction.Bottom)
            {
                return Direction.Bottom;
            }
            if (IsBottomLeftCorner(pRect) && _lastDirection == Direction.Left)
            {
                return Direction.Left;
            }

            // Now handle the cases with center
            if(IsOnLeft(pRect))
            {
                return Direction.Left;
            }
            if (IsOnTop(pRect))
            {
                return Direction.Top;
            }
            if (IsOnRight(pRect))
            {
                return Direction.Right;
            }
            if(IsOnBottom(pRect))
            {
                return Direction.Bottom;
            }
            // Null makes the caller keep its current direction.
            return null;
        }

        /// <summary>
        /// Snaps the window to the chosen edge: resizes it for that edge, pins the matching side,
        /// pushes it back inside if it overflows the bottom or right, then records offsets from all
        /// four sides and which end to measure from.
        /// </summary>
        private void SetDirection()
        {
            RECT pRect; 
            Win32Interops.GetRect(_parentHandle, out pRect);

            // Adjustment for scaling
            pRect.Left = (int)(pRect.Left * _dDpix);
            pRect.Top = (int)(pRect.Top * _dDpiy);
            pRect.Bottom = (int)(pRect.Bottom * _dDpiy);
            pRect.Right = (int)(pRect.Right * _dDpix);


            Direction? newDirection = GetDirection(pRect);
            if (newDirection.HasValue)
                this.AlignDirection = newDirection.Value;

            // With no new direction this reuses the current AlignDirection, so a drag into the
            // owner's middle still snaps back to the old edge.
            switch (AlignDirection)
            {
                case Direction.Left:
                    this.Height = VerticalWindowHeight;
                    this.Width = VerticalWindowWidth;
                    Left = pRect.Left;
                    break;
                case Direction.Top:
                    this.Height = HorizontalWindowHeight;
                    this.Width = HorizontalWindowWidth;
                    Top = pRect.Top;
                    break;
                case Direction.Right:
                    this.Height = VerticalWindowHeight;
                    this.Width = VerticalWindowWidth;
                    Left = pRect.Right - this.Width;
                    break;
                case Direction.Bottom:
                    this.Height = HorizontalWindowHeight;
                    this.Width = HorizontalWindowWidth;
                    Top = pRect.Bottom - this.Height;
                    break;
                // An undefined enum value leaves position and offsets untouched.
                default:
                    return;
            }
            // Switching from a horizontal to a vertical size can push the bottom past the owner,
            // so the tab moves up by the overflow; Top 650, height 90 and owner bottom 700 give
            // Top 610.
            if (Top + this.Height > pRect.Bottom)
            {
                Top -= (Top + this.Height - pRect.Bottom);
            }
            if (Left + this.Width > pRect.Right)
            {
                Left = pRect.Right - this.Width;
            }

            // Offsets run from the window's top-left corner to each owner side, so _relativeBottom
            // includes the window height; the Adjust methods recover Top as Bottom -
            // _relativeBottom.
            _relativeTop = Top - pRect.Top;
            _relativeBottom = (pRect.Bottom - Top);

            _relativeLeft = Left - pRect.Left;
            _relativeRight = pRect.Right - Left;

            // Example: owner height 600 and _relativeTop 400, which exceeds half (300), so later
            // placements keep the same distance from the bottom rather than the top.
            _isRelativeToRightOrBottom = IsRelativeToRightBottom(pRect);          

            if (_lastDirection != AlignDirection)
            {
                _lastDirection = AlignDirection;
            }
        }

        /// <summary>
        /// The corner tests compare the window's edges with the quarter regions, so GetDirection
        /// must set _cornerWidth and _cornerHeight before calling them.
        /// </summary>
        private bool IsTopLeftCorner(RECT parentRect)
        {
            return Top < parentRect.Top + _cornerHeight && Left < parentRect.Left + _cornerWidth;
        }

        private bool IsTopRightCorner(RECT parentRect)
        {
            return Top < parentRect.Top + _cornerHeight && Left + Width > parentRect.Right - _cornerWidth;
        }

        private bool IsBottomLeftCorner(RECT parentRect)
        {
            return Top + Height > parentRect.Bottom - _cornerHeight && Left < parentRect.Left + _cornerWidth;
        }

        private bool IsBottomRightCorner(RECT parentRect)
        {
            return Top + Height > parentRect.Bottom - _cornerHeight && Left + Width > parentRect.Right - _cornerWidth;
        }

        /// <summary>
        /// The band tests use only the window's Left or Top, not its far edge; IsOnRight needs Left
        /// past three quarters of the owner's width.
        /// </summary>
        private bool IsOnRight(RECT rect)
        {
            double width = rect.Right - rect.Left;
            if(Left > rect.Left + width * 3 / 4 )
            {
                return true;
            }

            return false;
        }
        private bool IsOnLeft(RECT rect)
        {
            double width = rect.Right - rect.Left;
            if (Left < rect.Left + width / 4)
            {
                return true;
            }

            return false;
        }
        private bool IsOnBottom(RECT rect)
        {
            double height = rect.Bottom - rect.Top;
            if (Top > rect.Top + height * 3 / 4)
            {
                return true;
            }

            return false;
        }
        private bool IsOnTop(RECT rect)
        {
            double height = rect.Bottom - rect.Top;
            if (Top < rect.Top + height / 4)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A tab in the lower half (side edges) or right half (top and bottom edges) measures from
        /// the far side. The method writes the field as well as returning it, and for an undefined
        /// direction it returns the previous value.
        /// </summary>
        private bool IsRelativeToRightBottom(RECT pRect)
        {
            double height = (pRect.Bottom - pRect.Top) / 2;
            double width = (pRect.Right - pRect.Left) / 2;
            switch (AlignDirection)
            {
                case Direction.Left:
                case Direction.Right:
                    _isRelativeToRightOrBottom = _relativeTop > height ;
                    break;
                case Direction.Top:
                case Direction.Bottom:
                    _isRelativeToRightOrBottom = _relativeLeft > width;
                    break;
            }
            return _isRelativeToRightOrBottom;
        }
       
        /// <summary>
        /// Reads and scales the owner rectangle, places the tab for its edge from stored offsets,
        /// then clamps it inside the owner.
        /// </summary>
        private void SetPositions()
        {
             Win32Interops.GetRect(_parentHandle, out _parentRect);

            // Adjustment for scaling
            _parentRect.Left = (int)(_parentRect.Left * _dDpix);
            _parentRect.Top = (int)(_parentRect.Top * _dDpiy);
            _parentRect.Bottom = (int)(_parentRect.Bottom * _dDpiy);
            _parentRect.Right = (int)(_parentRect.Right * _dDpix);

            switch (AlignDirection)
            {
                case Direction.Left:
                    {
                        AdjustLeftAlignCoordinates(_parentRect);
                        break;
                    }
                case Direction.Top:
                    {
                        AdjustTopAlignCoordinates(_parentRect);
                        break;
                    }
                case Direction.Right:
                    {
                        AdjustRightAlignCoordinates(_parentRect);
                        break;
                    }
                case Direction.Bottom:
                    {
                        AdjustBottomCoordinates(_parentRect);
                        break;
                    }
            }
            ValidateBoundaries(_parentRect);
        }


        /// <summary>
        /// With no saved or dragged offset the tab is centered: owner top 100, bottom 700 and
        /// height 90 give Top 355. Otherwise the stored offset is used, falling back to the bottom
        /// end when the offset lies past the owner.
        /// </summary>
        private void AdjustLeftAlignCoordinates(RECT rect)
        {
            Left = rect.Left;
            if (_bIsPercent)
            {
                Top = rect.Top + (rect.Bottom - rect.Top - this.Height) / 2;
            }
            else
            {
                if (_isRelativeToRightOrBottom)
                {
                    Top = rect.Bottom - _relativeBottom;
                }
                else
                {
                    if (_relativeTop + rect.Top < rect.Bottom)
                    {
                        Top = rect.Top + _relativeTop;
                    }
                    else
                    {
                        Top = rect.Bottom - this.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Horizontal counterpart: pinned to the owner's top and placed from the left or right
        /// offset, with an offset past the owner's width putting the tab at the right end.
        /// </summary>
        private void AdjustTopAlignCoordinates(RECT rect)
        {
            Top = rect.Top;
            if (_isRelativeToRightOrBottom)
            {
                Left = rect.Right - _relativeRight;
            }
            else
            {
                if (rect.Left + _relativeLeft < rect.Right)
                {
                    Left = rect.Left + _relativeLeft;
                }
                else
                {
                    Left = rect.Right - this.Width;
                }
            }
        }

        /// <summary>
        /// Pinned flush to the owner's right side; vertical placement follows the left-alignment
        /// rules except that there is no centered case.
        /// </summary>
        private void AdjustRightAlignCoordinates(RECT rect)
        {
            Left = rect.Right - this.Width;
            if (_isRelativeToRightOrBottom)
            {
                Top = rect.Bottom - _relativeBottom;
            }
            else
            {
                if (_relativeTop + rect.Top < rect.Bottom)
                {
                    Top = rect.Top + _relativeTop;
                }
                else
                {
                    Top = rect.Bottom - this.Height;
                }
            }
        }

        /// <summary>
        /// Pinned to the owner's bottom; horizontal placement works as for top alignment.
        /// </summary>
        private void AdjustBottomCoordinates(RECT rect)
        {
            Top = rect.Bottom - this.Height;
            if (_isRelativeToRightOrBottom)
            {
                Left = rect.Right - _relativeRight;
            }
            else
            {
                if (rect.Left + _relativeLeft < rect.Right)
                {
                    Left = rect.Left + _relativeLeft;
                }
                else
                {
                    Left = rect.Right - this.Width;
                }
            }
        }

        /// <summary>
        /// Top and Bottom edges keep their size. For Right the window moves Left back as it widens,
        /// so it grows toward the owner's interior and its right side stays flush; for Left only
        /// Width changes because the left side is the pinned one.
        /// </summary>
        private void AdjustPositionOnOpenOrClose(bool bOpen)
        {
            if (bOpen && AlignDirection == Direction.Bottom || !bOpen && AlignDirection == Direction.Bottom)
            {                
                return;
            }
            if (bOpen && AlignDirection == Direction.Top || !bOpen && AlignDirection == Direction.Top)
            {                
                return;
            }
            if (!bOpen && AlignDirection == Direction.Right)
            {                
                Left += OpenWidth;      
                Width -= OpenWidth;                               
                return;
            }                
            if (bOpen && AlignDirection == Direction.Right)
            {                
                Left -= OpenWidth;   
                Width += OpenWidth;
                return;
            }
            if (!bOpen && AlignDirection == Direction.Left)
            {
                Width -= OpenWidth;
                return;                
            }
            if (bOpen && AlignDirection == Direction.Left)
            {   
                Width += OpenWidth;                
                return;
            }
        }

        /// <summary>
        /// During a drag this previews the edge a release would snap to; SizeAll shows when
        /// GetDirection finds no edge.
        /// </summary>
        private void SetCursor(RECT rect)
        {
            Direction? direction = GetDirection(rect);
            if (direction.HasValue)
            {
                switch (direction.GetValueOrDefault())
                {
                    case Direction.Left:
                        this.Cursor = System.Windows.Input.Cursors.ScrollW;
                        return;
                    case Direction.Top:
                        this.Cursor = System.Windows.Input.Cursors.ScrollN;
                        return;
                    case Direction.Right:
                        this.Cursor = System.Windows.Input.Cursors.ScrollE;
                        return;
                    case Direction.Bottom:
                        this.Cursor = System.Windows.Input.Cursors.ScrollS;
                        return;
                }
            }
            this.Cursor = System.Windows.Input.Cursors.SizeAll;
        }

        /// <summary>
        /// The horizontal and vertical checks are independent, and the lower bound wins when the
        /// window is larger than the owner; the final step amounts to setting Top to rect.Bottom -
        /// Height.
        /// </summary>
        private  void ValidateBoundaries(RECT rect)
        {
            if(Left < rect.Left)
            {
                Left = rect.Left;
            }
            else
            {
                if(Left + Width > rect.Right)
                {
                    Left = rect.Right - Width;
                }
            }

            if(Top < rect.Top)
            {
                Top = rect.Top;
            }
            else
            {
                if(Top + Height > rect.Bottom)
                {
                    Top += (rect.Bottom - (Top + Height));
                }
            }
        }

        /// <summary>
        /// Opens only when a handler is attached and the form is not already shown. IsFormVisible
        /// is set before the handler runs, so the tab widens first, and further clicks do nothing
        /// until IsFormVisible is set back to false.
        /// </summary>
        private void FireShowForm()
        {
            if (ShowOpenDialog != null)
            {
                if (!IsFormVisible)
                {
                    IsFormVisible = true;
                    ShowOpenDialog();
                }
            }
        }      

        #endregion

        /// <summary>
        /// Copying the handler into a local before the null check means an unsubscribe between the
        /// check and the call cannot leave a null to invoke.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Posts WM_NCACTIVATE with both parameters zero to the owner once per FireActivate
        /// request, then clears the request.
        /// </summary>
        private void TabWndActivated(object sender, EventArgs e)
        {
            if (FireActivate)
            {
                Win32Interops.PostMessage(_parentHandle,
                                          (int) WindowMessageFlags.WM_NCACTIVATE,
                                          default(IntPtr),
                                          default(IntPtr));
                FireActivate = false;
            }
        }
    }
}

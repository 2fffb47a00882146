/*
 * Wraps one list entry for WPF binding, holding a display caption, short name, tooltip, icon,
 * visibility and position indexes. The constructor shortens long names and builds the tooltip from
 * the full caption and the notes. It also turns a native icon handle, or a default resource icon,
 * into an ImageSource. Changing Status rebuilds the tooltip, and changes to ItemIcon, IsVisible
 * and the tooltip are raised through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QuadaRo.AppList.Properties;
using QuadaRo.AppList.Utils;

namespace QuadaRo.AppList.Dialogs
{
    public class ListItem : INotifyPropertyChanged
    {
        private bool _isVisible;
        private ImageSource _itemIcon;
        private readonly string _notes;
        private ItemStatus _itemStatus;
        private readonly string _originalCaption;

        public ListItem(string caption, IntPtr handle, int defaultpos, string shortname,
            string tooltip = "")
        {
            _originalCaption = caption;
            // The Status setter already calls SetToolTip, but _notes is not yet stored at this
            // point, so the tooltip is built again once the notes are assigned.
            Status = ItemStatus.UpToDate;
            // Names over 25 characters keep their first 20 plus "...", so a 30-character caption
            // becomes 23 characters; the full text stays in _originalCaption for the tooltip.
            Caption = caption.Length > 25 ? $"{caption.Substring(0, 20)}..." : caption;
            // ChangedIndex starts equal to DefaultPosition.
            ChangedIndex = DefaultPosition = defaultpos;
            _notes = tooltip;
            SetToolTip();
            // A null or empty short name falls back to the already shortened Caption; longer ones
            // are cut by the same 25/20 rule.
            ShortName = string.IsNullOrEmpty(shortname)
                ? Caption
                : shortname.Length > 25
                    ? $"{shortname.Substring(0, 20)}..."
                    : shortname;

            // A zero handle means no icon was supplied, so the default resource icon is converted
            // instead.
            if (handle != IntPtr.Zero)
            {
                using (var iconFile = Icon.FromHandle(handle))
                {
                    ItemIcon = Imaging.CreateBitmapSourceFromHIcon(iconFile.Handle, new Int32Rect(0, 0, iconFile.Width, iconFile.Height), BitmapSizeOptions.FromEmptyOptions());
                }
            }
            else
            {
                using (var iconFile = Icon.FromHandle(Resources.Default.Handle))
                {
                    ItemIcon = Imaging.CreateBitmapSourceFromHIcon(iconFile.Handle, new Int32Rect(0, 0, iconFile.Width, iconFile.Height), BitmapSizeOptions.FromEmptyOptions());
                }
            }
        }

        public ItemStatus Status
        {
            get => _itemStatus;
            // There is no equality check, so every assignment rebuilds the tooltip and raises a
            // change for ToolTipText.
            set
            {
                _itemStatus = value;
                SetToolTip();
            }
        }

        public ImageSource ItemIcon
        {
            get => _itemIcon;
            set
            {
                if (value == _itemIcon)
                    return;
                _itemIcon = value;
                OnPropertyChanged(nameof(ItemIcon));
            }
        }

        /// <summary>
        /// Caption, ShortName, ToolTipText and ChangedIndex raise no change event when set
        /// directly.
        /// </summary>
        public string Caption { get; set; }

        public string ShortName { get; set; }

        public string ToolTipText { get; set; }

        public int DefaultPosition { get; private set; }

        public int ChangedIndex { get; set; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public string GetOriginalCaption()
        {
            return _originalCaption;
        }

        /// <summary>
        /// Builds up to three lines: the name always, the notes only when non-empty, and the status
        /// only when it is not UpToDate.
        /// </summary>
        private void SetToolTip()
        {
            var tooltipText = $"Name: {GetOriginalCaption()}";
            if (!string.IsNullOrEmpty(_notes))
            {
                tooltipText += $"{Environment.NewLine}Notes: {_notes}";
            }

            if (_itemStatus != ItemStatus.UpToDate)
            {
                tooltipText += $"{Environment.NewLine}Status: {Status}";
            }

            ToolTipText = tooltipText;
            OnPropertyChanged(nameof(ToolTipText));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

/*
 * Holds one application entry for the list: caption, short name, native icon handle, type and
 * status codes kept as plain ints, a modification string, a tooltip, and default and changed
 * positions. A new item starts with DefaultPosition -1, a zero icon handle and ShowInToolbar
 * false.
 */
using System;
using System.Windows.Forms;

namespace QuadaRo.AppList
{
    public class TSApplicationItem
    {
        public enum AppType
        {
            QuadaRo = 0,
            EL = 1,
            Custom = 2,
            Account = 3,
            XWin = 4,
            Version = 5
        }

        public enum AppStatus
        {
            Regular = 0,
            New = 1
        }

        public TSApplicationItem()
        {
            DefaultPosition = -1;
            Icon = IntPtr.Zero;
            ShowInToolbar = false;

        }

        /// <summary>
        /// Copies every property except ID and ChangedPosition, which stay 0 in the copy; only the
        /// icon handle value is copied, so both items refer to the same native icon.
        /// </summary>
        public TSApplicationItem(TSApplicationItem src)
        {
            Caption = src.Caption;
            Icon = src.Icon;
            Type = src.Type;
            Modified = src.Modified;
            ToolTip = src.ToolTip;
            DefaultPosition = src.DefaultPosition;
            Status = src.Status;
            ShortName = src.ShortName;
            ShowInToolbar = src.ShowInToolbar;


        }
        public int ID { get; set; }
        public string Caption { get; set; }
        public string ShortName { get; set; }
        public IntPtr Icon { get; set; }
        public int Type { get; set; }
        public string Modified { get; set; }
        public string ToolTip { get; set; }
        public int DefaultPosition { get; set; }
        public int ChangedPosition { get; set; }
        public int Status { get; set; }
        public bool ShowInToolbar { get; set; }

    }
}

using System;
using System.Collections.ObjectModel;

namespace QuadaRo.AppList.Interface
{
    /// <summary>
    /// What a host program calls: it initialises once, shows the tab, keeps it in place and opens
    /// the list panel from the show callback.
    /// </summary>
    public interface ITSAppHelper
    {
        void Initilize(IntPtr hWnd, string sVersion, string sDesktopCaption, TSOpenDialog.FpLaunchApp fpLaunch, TSOpenDialog.FpShowOpenDialog fpShow);
        void UpdateDesktopName(string sDesktopName);
        void SetCloseState();
        void DisplayTab();
        bool IsTabVisible();
        void ShowHideTab(bool bVal);
        void DisplayView(Collection<TSApplicationItem> col, string sUser);
        void Uninit();
        void SetTabPosition();
    }
}

// Example host: the stand-in for the native host program that loads QuadaRo.AppList. It does the
// host's part only: a window, the calls through ITSAppHelper, and the WPF message loop.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Interop;
using QuadaRo.AppList.Interface;

namespace QuadaRo.AppList.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var window = new Window { Title = "QuadaRo.AppList example host", Width = 800, Height = 600 };
            var handle = new WindowInteropHelper(window).EnsureHandle();

            ITSAppHelper helper = new TSOpenDialog();
            helper.Initilize(handle, "1.0.0", "Desktop 1",
                caption => MessageBox.Show(window, caption, "Launch"),
                () => helper.DisplayView(new Collection<TSApplicationItem>
                {
                    new TSApplicationItem { ID = 1, Caption = "Ledger", Type = (int)TSApplicationItem.AppType.EL, DefaultPosition = 0 },
                    new TSApplicationItem { ID = 2, Caption = "Inventory", Type = (int)TSApplicationItem.AppType.QuadaRo, DefaultPosition = 1 },
                    new TSApplicationItem { ID = 3, Caption = "Terminal", Type = (int)TSApplicationItem.AppType.XWin, DefaultPosition = 2 },
                    // Icon.FromHandle needs a real icon for the feedback button.
                    new TSApplicationItem { ID = 4, Caption = "Feedback", Type = (int)TSApplicationItem.AppType.QuadaRo, ShowInToolbar = true, Icon = System.Drawing.SystemIcons.Application.Handle }
                }, Environment.UserName));

            window.ContentRendered += (sender, e) =>
            {
                helper.DisplayTab();
                window.LocationChanged += (o, a) => helper.SetTabPosition();
                window.SizeChanged += (o, a) => helper.SetTabPosition();
            };
            window.Closed += (sender, e) => helper.Uninit();
            new Application().Run(window);
        }
    }
}

/*
 * Code-behind for a WPF user control whose content comes entirely from its markup.
 */
using System.Windows.Controls;


namespace QuadaRo.AppList.Dialogs.Controls
{
    public partial class CloseBtn : UserControl
    {
        public CloseBtn()
        {
            InitializeComponent();
        }
    }
}

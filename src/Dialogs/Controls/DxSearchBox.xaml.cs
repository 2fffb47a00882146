using System.Windows.Controls;
using System.Windows.Input;

namespace QuadaRo.AppList.Dialogs.Controls
{
    public enum SearchBoxState
    {
        Empty,
        HasText
    }

    public partial class DxSearchBox : UserControl
    {
        public DxSearchBox()
        {
            InitializeComponent();
        }

        public SearchBoxState State { get; private set; }

        public bool IsTextHasFocus()
        {
            return _txtSearch.IsKeyboardFocused;
        }

        public void SetFocus()
        {
            Keyboard.Focus(_txtSearch);
        }

        /// <summary>
        /// Every change of the text executes Find with the text, which the window's
        /// CommandBinding hands to the model's search; an empty text brings the full list back.
        /// </summary>
        private void TxtSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            State = string.IsNullOrEmpty(_txtSearch.Text) ? SearchBoxState.Empty : SearchBoxState.HasText;
            ApplicationCommands.Find.Execute(_txtSearch.Text, this);
        }

        private void BtnClearMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _txtSearch.Clear();
        }
    }
}

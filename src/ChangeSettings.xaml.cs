using Microsoft.Phone.Controls;

namespace Calculator
{
    /// <summary>
    /// The settings page: its four check boxes are bound to App.Settings.
    /// </summary>
    public partial class ChangeSettings : PhoneApplicationPage
    {
        public ChangeSettings()
        {
            InitializeComponent();
            DataContext = App.Settings;
        }
    }
}

using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Calculator
{
    /// <summary>
    /// The class the phone host starts: it creates the root frame and shows the calculator.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The user's choices, read by the pages.
        /// </summary>
        public static Settings Settings = new Settings();

        /// <summary>
        /// True when the phone brings the app back after ending its process, so MainPage restores
        /// its state.
        /// </summary>
        public static bool WasTombstoned;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            PhoneApplicationService.Current.Activated += (s, args) => WasTombstoned = !args.IsApplicationInstancePreserved;

            var frame = new PhoneApplicationFrame();
            frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            frame.Show();
        }
    }
}

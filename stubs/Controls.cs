// Stands in for the Windows Phone platform: its page, its root frame and the gesture arguments
// that the pages' handlers take.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// A page of the app, kept alive in the frame's back stack as the phone keeps it.
    /// </summary>
    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            KeepAlive = true;
        }

        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }

        /// <summary>
        /// Called by the frame each time the page is shown.
        /// </summary>
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }

    /// <summary>
    /// The app's root frame: it holds the phone theme's resources and tells each page it shows.
    /// </summary>
    public class PhoneApplicationFrame : NavigationWindow
    {
        public PhoneApplicationFrame()
        {
            // The dark theme with the blue accent
            var resources = Application.Current.Resources;
            resources["PhoneDarkThemeVisibility"] = Visibility.Visible;
            resources["PhoneAccentBrush"] = new SolidColorBrush(Color.FromRgb(0x1B, 0xA1, 0xE2));
            resources["PhoneContrastBackgroundBrush"] = Brushes.White;

            Navigated += (sender, e) =>
            {
                var page = e.Content as PhoneApplicationPage;
                if (page != null)
                    page.OnNavigatedTo(e);
            };
        }
    }

    public class FlickGestureEventArgs : EventArgs
    {
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : EventArgs
    {
    }
}

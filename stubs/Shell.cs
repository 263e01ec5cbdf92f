// Stands in for the Windows Phone platform: the application service and the application bar,
// which the phone's shell draws and whose Click it raises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; } = new PhoneApplicationService();

        /// <summary>
        /// What the app keeps while the phone holds it in the background.
        /// </summary>
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Raised by the phone when it brings the app back.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
    }

    public class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; set; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public IList Buttons { get; } = new ArrayList();
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }

        public event EventHandler Click;
    }
}

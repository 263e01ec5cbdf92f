// Stands in for the Windows Phone platform: there is no vibration motor here.
using System;

namespace Microsoft.Devices
{
    public class VibrateController
    {
        public static VibrateController Default { get; } = new VibrateController();

        public void Start(TimeSpan duration)
        {
        }
    }
}

/*
 * Checks that a value set through one Settings is read back by a new one; in the stub, both share
 * the single ApplicationSettings store.
 */
using Xunit;

namespace Calculator.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ANewSettingsReadsWhatWasSaved()
        {
            var settings = new Settings();
            bool before = settings.AreSoundsEnabled;
            try
            {
                settings.AreSoundsEnabled = !before;
                Assert.Equal(!before, new Settings().AreSoundsEnabled);
            }
            finally
            {
                settings.AreSoundsEnabled = before;
            }
        }
    }
}

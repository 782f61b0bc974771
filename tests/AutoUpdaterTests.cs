using System.Reflection;
using PRIDALIN.WD;
using Xunit;

namespace Tests
{
    public class AutoUpdaterTests
    {
        [Fact]
        public void UpdateUrlNamesOnePlatformFolder()
        {
            // The updater sets its server address when auto-update is turned on; the address the
            // downloads use then ends with exactly one platform folder.
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(AutoUpdater).GetMethod("SetPlatformSpecificUrl", flags).Invoke(null, null);
            string url = (string)typeof(AutoUpdater).GetField("baseUpdateAppUrl", flags).GetValue(null);

            Assert.Contains(url, new[] { "XP/", "4.5.2/", "x86/" });
        }
    }
}

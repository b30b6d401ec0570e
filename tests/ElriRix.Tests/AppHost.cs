using ElriRix;
using StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ElriRix.Tests
{
    // Starts the app on the stand-in host as the phone does: a fresh storage folder unless one is given.
    static class AppHost
    {
        public static string NewPhone() => Directory.CreateTempSubdirectory("elririx").FullName;

        public static string Start(string phone = null)
        {
            phone ??= NewPhone();
            Host.Start(typeof(App).Assembly, phone);
            return phone;
        }
    }
}

using ElriRix;
using StandIn;
using Xunit;

namespace ElriRix.Tests
{
    // What the app keeps on the phone, saved through its own screens and found by the next launch.
    public class PersistenceTests
    {
        static string phone;

        static void Launch(bool first = false)
        {
            phone = first ? AppHost.Start() : AppHost.Start(phone);
            Host.Launch();
            if (first)
                Phone.Tap("Skip");
        }

        [Fact]
        public void ALaterLaunchSkipsTheIntroAndFindsVariablesAndHistory()
        {
            Launch(first: true);
            Phone.Tap("7", "➜", "A", "=");
            // [[1,2],[3,4]]×2 from the matrix keys: each [.,.] opens brackets with a comma between their slots.
            Phone.Tap("MORE", "\ue802", "[.,.]", "MORE", "\ue802", "[.,.]", "1", "→", "2", "→", "→");
            Phone.Tap("MORE", "\ue802", "[.,.]", "3", "→", "4", "→", "→", "×", "2", "=");

            Launch();
            Assert.IsType<MainActivity>(Host.Top);
            Assert.Single(Host.Activities);
            Assert.Equal("7/1", App.Store.Data.variables[0].re);
            Assert.Equal("8/1", App.Store.Data.matrixs[26].CmplxMass[1][1].re);
            Assert.Equal(2, App.Store.History.Count);
            Assert.Null(App.Store.History[0].RES);
            Assert.Equal("matrix", App.Store.History[0].result);
            Assert.Equal("7➜A", App.Store.History[1].equ.Trim());
        }
    }
}

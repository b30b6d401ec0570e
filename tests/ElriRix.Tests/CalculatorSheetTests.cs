using ElriRix;
using StandIn;
using Xunit;

namespace ElriRix.Tests
{
    public class CalculatorSheetTests
    {
        static void OpenCalculator()
        {
            AppHost.Start();
            Host.Launch();
            Phone.Tap("Skip");
        }

        [Fact]
        public void KeysTypeAFormulaAndEqualsShowsItsResult()
        {
            OpenCalculator();
            Phone.Tap("2", "+", "3", "=");
            Assert.Equal(new[] { "2+3", "5", "" }, Phone.Boxes());
        }
    }
}

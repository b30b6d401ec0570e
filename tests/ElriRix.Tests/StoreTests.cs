/*
 * Checks the store's saving and loading without the screens. Each test changes App.Store after
 * AppHost.Start, saves it, then restarts with the same phone key and reads the values back.
 */
using ElriRix;
using WelbeRel;
using Xunit;

namespace ElriRix.Tests
{
    public class StoreTests
    {
        [Fact]
        public void SettingsSavedThroughSharedPreferencesAreLoadedOnTheNextStart()
        {
            string phone = AppHost.Start();
            App.Store.Settings.angle = AngleType.Deg;
            App.Store.Settings.NumLenght = 7;
            // Settings are saved only when _SaveSettings is called; count_of_starts reaching 2
            // shows that each start adds one.
            App.Store._SaveSettings();

            AppHost.Start(phone);
            Assert.Equal(AngleType.Deg, App.Store.Settings.angle);
            Assert.Equal(7, App.Store.Settings.NumLenght);
            Assert.Equal(2, App.Store.Settings.count_of_starts);
        }

        [Fact]
        public async Task DataSavedAsJsonIsLoadedOnTheNextStart()
        {
            string phone = AppHost.Start();
            App.Store.Data.variables[0] = new Cmplx("7/1", "0/1", NUM_TYPE.RATIONAL);
            App.Store.Data.matrixs[1] = new Mtrx(2, 3);
            // The save is awaited so the JSON is written before the restart reads it.
            await App.Store.SaveData();

            AppHost.Start(phone);
            Assert.Equal("7/1", App.Store.Data.variables[0].re);
            Assert.Equal(2, App.Store.Data.matrixs[1].rows);
            Assert.Equal(3, App.Store.Data.matrixs[1].columns);
        }

        [Fact]
        public void HistoryEntriesAreReadBackNewestFirst()
        {
            string phone = AppHost.Start();
            // No save call follows AddItem, yet the entries come back after the restart, newest
            // first.
            App.Store.History.AddItem(new history_item("1+1", "2", new Cmplx("2/1", "0/1", NUM_TYPE.RATIONAL), "t1", HistType.NORM));
            App.Store.History.AddItem(new history_item("2+3", "5", new Cmplx("5/1", "0/1", NUM_TYPE.RATIONAL), "t2", HistType.NORM));

            AppHost.Start(phone);
            Assert.Equal(2, App.Store.History.Count);
            Assert.Equal("2+3", App.Store.History[0].equ);
            Assert.Equal("5/1", ((Cmplx)App.Store.History[0].RES).re);
            Assert.Equal("1+1", App.Store.History[1].equ);
        }

        [Fact]
        public async Task DataLoadedOverLoadedHistoryRenamesItsOldTangentFunctions()
        {
            string phone = AppHost.Start();
            App.Store.History.AddItem(new history_item("ctg(1)+actg(1)+atg(1)+tg(1)", "1", null, "t1", HistType.NORM));

            AppHost.Start(phone);
            // A restart alone does not rename; the explicit LoadData turns ctg, actg, atg and tg
            // into cot, acot, atan and tan.
            await App.Store.LoadData();
            Assert.Equal("cot(1)+acot(1)+atan(1)+tan(1)", App.Store.History[0].equ);
        }
    }
}

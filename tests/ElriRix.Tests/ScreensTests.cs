/*
 * Each test starts a fresh calculator with OpenCalculator, drives a screen through Phone's taps,
 * menus and swipes, and then checks App.Store or what the screen shows. Some tests write matrices
 * or lists straight into App.Store.Data before opening a screen, so that screen has content to
 * show. The helpers Cells, Items and Matrix turn store values into strings, or build them from
 * numbers. Direct view calls such as setting text or tapping an icon go through Host.Run, like the
 * phone's own calls.
 */
using Android.Preferences;
using Android.Views;
using Android.Widget;
using ElriRix;
using StandIn;
using WelbeRel;
using Xunit;

namespace ElriRix.Tests
{
    // The screens that open from the calculator's toolbar (and from each other), driven as the phone drives them.
    public class ScreensTests
    {
        /// <summary>
        /// Returns the key from AppHost.Start so a later AppHost.Start(phone) reopens the same
        /// saved state, as the settings test does.
        /// </summary>
        static string OpenCalculator()
        {
            string phone = AppHost.Start();
            Host.Launch();
            Phone.Tap("Skip");
            return phone;
        }

        // The text box under a matrix editor's or lists page's grid.
        static AdvancedTextBox Box => Phone.Screen.OfType<AdvancedTextBox>().Last();

        /// <summary>
        /// Reads the cells row by row as base-10 strings, so [[1,2],[3,4]] gives "1","2","3","4".
        /// </summary>
        static string[] Cells(Mtrx m) => m.CmplxMass.SelectMany(row => row).Select(c => c.ToString(10)).ToArray();

        /// <summary>
        /// Lists the items in their stored order, as base-10 strings like Cells.
        /// </summary>
        static string[] Items(Lst l) => l.list.Select(c => c.ToString(10)).ToArray();

        /// <summary>
        /// Every cell is real with an imaginary part of 0; Matrix(new[]{1,2}, new[]{3,4}) gives a
        /// 2×2 matrix.
        /// </summary>
        static Mtrx Matrix(params double[][] rows) => new Mtrx(rows.Select(r => r.Select(v => new Cmplx(v, 0)).ToList()).ToList());

        /// <summary>
        /// Sets the field's text directly instead of typing it key by key.
        /// </summary>
        static void Type(string id, string text) => Host.Run(() => Phone.Id<EditText>(id).Text = text);

        static void Long(View v)
        {
            Phone.Long(v);
            // The popup must offer exactly Copy then SMS; the next Phone.Menu call then takes its
            // item from Host.Popup, not from the toolbar.
            Assert.Equal(new[] { "Copy", "SMS" }, ((MenuBuilder)Host.Popup).Items.Select(i => i.Title));
        }

        /// <summary>
        /// Fails unless exactly one intent left the app.
        /// </summary>
        static string SentText => Assert.Single(Host.OutsideIntents).ToString();

        [Fact]
        public void VariablesListsAToZWithTheirValues()
        {
            OpenCalculator();
            Phone.Tap("7", "➜", "A", "=");
            Phone.Menu("Variables");
            Assert.IsType<Variables>(Host.Top);
            string[] rows = Phone.Screen.OfType<AdvancedTextBox>().Select(b => b.Content.Trim()).ToArray();
            // There are 26 letters, each with a name box and a value box. A shows 7 after 7➜A,
            // while the untouched B and Z show 0.
            Assert.Equal(52, rows.Length);
            Assert.Equal(new[] { "A", "7", "B", "0" }, rows.Take(4));
            Assert.Equal(new[] { "Z", "0" }, rows.TakeLast(2));
        }

        [Fact]
        public void MatrixListShowsSizesAndTheDeleteIconEmptiesAMatrix()
        {
            OpenCalculator();
            // Index 1 is Mat(B), so only B has a size; the other matrices stay 0×0 and read
            // "Empty".
            App.Store.Data.matrixs[1] = new Mtrx(2, 3);
            Phone.Menu("Matrices");
            // Takes the text view right after the one showing the name, which holds the size.
            string Size(string name) => Phone.Screen.OfType<TextView>().SkipWhile(t => t.Text != name).ElementAt(1).Text;
            // There are 27 names: Mat(ans) plus A to Z.
            Assert.Equal(27, Phone.Screen.OfType<TextView>().Count(t => t.Id == Resource.Id.MatrixName));
            Assert.Equal(("Empty", "Empty", "2×3"), (Size("Mat(ans)"), Size("Mat(A)"), Size("Mat(B)")));

            Phone.Tap("Mat(ans)");
            // An empty Mat(ans) gives a toast instead of opening.
            Assert.Contains("Mat(ans) has not been created yet.", Host.Toasts);
            // Tree skips views that aren't Visible, and empty rows hide their icon, so the first
            // DeleteIcon found is Mat(B)'s.
            Host.Run(() => View.Tap(Phone.Id<ImageView>("DeleteIcon")));
            Assert.Equal("Empty", Size("Mat(B)"));
            Assert.Equal(0, App.Store.Data.matrixs[1].rows);
        }

        [Fact]
        public void ARecycledMatrixCellActsOnItsNewRowAlone()
        {
            OpenCalculator();
            App.Store.Data.matrixs[0] = new Mtrx(1, 1);
            App.Store.Data.matrixs[1] = new Mtrx(2, 3);
            Phone.Menu("Matrices");
            // Rows run Mat(ans), Mat(A), Mat(B), so adapter positions 0, 1 and 2 match them.
            var adapter = Phone.Screen.OfType<ListView>().Single().Adapter;
            // A scrolled list hands the cell of one row to another.
            Host.Run(() => View.Tap(adapter.GetView(2, adapter.GetView(1, null, null), null).FindViewById(Resource.Id.DeleteIcon)));
            // Position 1's cell, reused for position 2, deleted Mat(B) and left Mat(A)'s single
            // row alone.
            Assert.Equal((1, 0), (App.Store.Data.matrixs[0].rows, App.Store.Data.matrixs[1].rows));
            // The same cell reused for the empty Mat(ans) row must hide its delete icon.
            Host.Run(() => Assert.Equal(ViewStates.Invisible, adapter.GetView(0, adapter.GetView(1, null, null), null).FindViewById(Resource.Id.DeleteIcon).Visibility));
        }

        [Fact]
        public void AnEmptyMatrixRefusesASizeOutside1To30()
        {
            OpenCalculator();
            Phone.Menu("Matrices");
            Phone.Tap("Mat(A)");
            // A row count of 0 is outside 1 to 30, so the size dialog stays open over MatrixList
            // and Mat(A) stays empty.
            Type("RowsEditText", "0");
            Type("ColumnsEditText", "2");
            Phone.Tap("OK");
            Assert.Contains("Rows and columns must be from 1 to 30", Host.Toasts);
            Assert.IsType<MatrixList>(Host.Top);
            Assert.NotNull(Host.Dialog);
            Assert.Equal(0, App.Store.Data.matrixs[0].rows);
        }

        [Fact]
        public void A2x2MatrixCreatedAndFilledInTheEditorGivesItsDeterminant()
        {
            OpenCalculator();
            Phone.Menu("Matrices");
            Phone.Tap("Mat(A)");
            Type("RowsEditText", "2");
            Type("ColumnsEditText", "2");
            Phone.Tap("OK");
            Assert.Equal("matrix A", Host.Top.Title);
            // Each "=" stores the typed value in the selected cell, and the cells fill row by row
            // to [[1,2],[3,4]].
            Phone.Tap("1", "=", "2", "=", "3", "=", "4", "=");
            Assert.Equal(new[] { "1", "2", "3", "4" }, Cells(App.Store.Data.matrixs[0]));

            Host.Back();
            // det [[1,2],[3,4]] = 1·4 − 2·3 = −2. The sheet then holds the formula, the result and
            // a new empty box.
            Phone.Tap("MORE", "\ue802", "det", "A", "=");
            Assert.Equal(new[] { "det(Mat(A))", "-2", "" }, Phone.Boxes());
        }

        [Fact]
        public void InLetterModeAMatricesPageKeyTypesTheLetterItShows()
        {
            OpenCalculator();
            // After det, M goes in as Mat(M) inside det's brackets.
            Phone.Tap("MORE", "\ue802", "det", "MORE", "\ue802", "M");
            Assert.Equal("det(Mat(M))", Phone.Boxes()[0]);
        }

        [Fact]
        public void ArrowsMoveTheEditorsSelectedCell()
        {
            OpenCalculator();
            App.Store.Data.matrixs[0] = Matrix(new double[] { 1, 2 }, new double[] { 3, 4 });
            Phone.Menu("Matrices");
            Phone.Tap("Mat(A)");
            // The walk starts at the top-left cell. → moves to 2, ↓ to 4, ← to 3 and ↑ back to 1,
            // once round the 2×2.
            var shown = new List<string> { Box.Content };
            foreach (string arrow in new[] { "→", "↓", "←", "↑" })
            {
                Phone.Tap(arrow);
                shown.Add(Box.Content);
            }
            Assert.Equal(new[] { "1", "2", "4", "3", "1" }, shown);
        }

        [Fact]
        public void CleanZeroesEveryCell()
        {
            OpenCalculator();
            App.Store.Data.matrixs[0] = Matrix(new double[] { 1, 2 }, new double[] { 3, 4 });
            Phone.Menu("Matrices");
            Phone.Tap("Mat(A)");
            Phone.Menu("Clean");
            Assert.Equal(new[] { "0", "0", "0", "0" }, Cells(App.Store.Data.matrixs[0]));
            // Clean zeroes the store's cells, and the box for the selected cell shows 0 as well.
            Assert.Equal("0", Box.Content);
        }

        [Fact]
        public void AMatrixResultOpensTheEditorOnMatAns()
        {
            OpenCalculator();
            App.Store.Data.matrixs[0] = Matrix(new double[] { 1, 2 }, new double[] { 3, 4 });
            // [[1,2],[3,4]]×2 = [[2,4],[6,8]]. A matrix result goes to matrixs[26] and opens the
            // editor on it instead of the sheet.
            Phone.Tap("MORE", "\ue802", "Mat", "A", "×", "2", "=");
            Assert.IsType<Matrix_set_up>(Host.Top);
            Assert.Equal("matrix Ans", Host.Top.Title);
            Assert.Equal(new[] { "2", "4", "6", "8" }, Cells(App.Store.Data.matrixs[26]));
        }

        [Fact]
        public void AListResultOpensTheEditorWithoutRowOrColumnNumbers()
        {
            OpenCalculator();
            Phone.Tap("MORE", "\ue809");
            // The same key swiped up-right types "{" and swiped down-right types "}", so the input
            // is {12}, a one-item list.
            Phone.Swipe("{.,.}", 1, -1); // {
            Phone.Tap("1", "2");
            Phone.Tap("MORE", "\ue809");
            Phone.Swipe("{.,.}", 1, 1); // }
            Phone.Tap("=");
            Assert.Equal("Answer Ans", Host.Top.Title);
            // A list editor has no row or column labels, so the only non-blank text left is the
            // item itself.
            var labels = Phone.Tree(Phone.Screen.OfType<MatrixControl>().Single()).OfType<TextView>().Select(t => t.Text).Where(t => t != "");
            Assert.Equal(new[] { "12" }, labels);
        }

        [Fact]
        public void EditorBoxCopiesIntoPasteAndSendsBySms()
        {
            OpenCalculator();
            // [4,0]: copy the 4, move right, paste and commit with "=", and both cells hold 4.
            App.Store.Data.matrixs[0] = Matrix(new double[] { 4, 0 });
            Phone.Menu("Matrices");
            Phone.Tap("Mat(A)");
            Long(Box);
            Phone.Menu("Copy");
            Phone.Tap("→");
            Phone.Menu("Paste");
            Phone.Tap("=");
            Assert.Equal(new[] { "4", "4" }, Cells(App.Store.Data.matrixs[0]));

            Long(Box);
            Phone.Menu("SMS");
            // The SMS intent carries the selected box's content as its extra text.
            Assert.Contains("android.intent.extra.TEXT=4", SentText);
        }

        [Fact]
        public void EditorToolbarOpensAboutAndSettings()
        {
            OpenCalculator();
            // A non-empty matrix opens the editor directly; an empty one would show the size
            // dialog first.
            App.Store.Data.matrixs[0] = new Mtrx(1, 1);
            Phone.Menu("Matrices");
            Phone.Tap("Mat(A)");
            Phone.Menu("About");
            // The About screen from the editor shows its version text in "differ", while the lists
            // page uses "textView1".
            Assert.StartsWith("ElriRix ", Phone.Id<TextView>("differ").Text);
            Host.Back();
            Phone.Menu("Settings");
            Assert.IsType<GeneralOptions>(Host.Top);
        }

        [Fact]
        public void ListAFilledWithExeSortsBothWays()
        {
            OpenCalculator();
            Phone.Menu("Lists");
            // The page opens on List(ans), which refuses input, so → first moves to list A; each
            // "=" then stores one item.
            Phone.Tap("→", "3", "=", "1", "=", "2", "=");
            Assert.Equal(new[] { "3", "1", "2" }, Items(App.Store.Data.lists[0]));
            Phone.Menu("Sort");
            Phone.Menu("Ascending");
            Assert.Equal(new[] { "1", "2", "3" }, Items(App.Store.Data.lists[0]));
            Phone.Menu("Sort");
            Phone.Menu("Descending");
            Assert.Equal(new[] { "3", "2", "1" }, Items(App.Store.Data.lists[0]));
            // Seventeen more 2s join the one already there, giving 20 items with 18 twos between 1
            // and 3 once sorted.
            Phone.Tap(Enumerable.Repeat(new[] { "2", "=" }, 17).SelectMany(keys => keys).ToArray());
            Phone.Menu("Sort");
            Phone.Menu("Ascending");
            Assert.Equal(Enumerable.Repeat("2", 18).Prepend("1").Append("3"), Items(App.Store.Data.lists[0]));
            Phone.Menu("Sort");
            Phone.Menu("Descending");
            Assert.Equal(Enumerable.Repeat("2", 18).Prepend("3").Append("1"), Items(App.Store.Data.lists[0]));
        }

        [Fact]
        public void ListsInsertDeleteAndClearAtTheSelectedElement()
        {
            OpenCalculator();
            Phone.Menu("Lists");
            // After 1, 2 and 3 are entered, two ↑ presses select the 2, and Insert puts a 0 ahead
            // of it.
            Phone.Tap("→", "1", "=", "2", "=", "3", "=", "↑", "↑");
            Phone.Menu("Insert");
            Assert.Equal(new[] { "1", "0", "2", "3" }, Items(App.Store.Data.lists[0]));
            Phone.Menu("Delete");
            // The two deletes remove the inserted 0 and then the 2, leaving 1 and 3.
            Phone.Menu("Delete");
            Assert.Equal(new[] { "1", "3" }, Items(App.Store.Data.lists[0]));
            Phone.Menu("Clear");
            Assert.Empty(App.Store.Data.lists[0].list);
        }

        [Fact]
        public void ALongListGetsARowNumberForEachRow()
        {
            OpenCalculator();
            // Index 1 is list A, filled with 25 items. The page must show the row label "26 ", one
            // past the item count, trailing space included.
            App.Store.Data.lists[1] = new Lst(Enumerable.Range(1, 25).Select(v => new Cmplx(v, 0)).ToList());
            Phone.Menu("Lists");
            Assert.Contains("26 ", Phone.Screen.OfType<TextView>().Select(t => t.Text));
        }

        [Fact]
        public void ListAnsCannotBeTypedInto()
        {
            OpenCalculator();
            Phone.Menu("Lists");
            Phone.Tap("5");
            // The refused 5 leaves List(ans)'s box at 0.
            Assert.Contains("List(ans) cannot be changed.", Host.Toasts);
            Assert.Equal("0", Box.Content);
        }

        [Fact]
        public void ListsBoxCopiesIntoPasteAndSendsBySms()
        {
            OpenCalculator();
            Phone.Menu("Lists");
            // Enter 4, step back up onto it, copy it, move down to the next slot, then paste and
            // commit, giving 4 and 4.
            Phone.Tap("→", "4", "=", "↑");
            Long(Box);
            Phone.Menu("Copy");
            Phone.Tap("↓");
            Phone.Menu("Paste");
            Phone.Tap("=");
            Assert.Equal(new[] { "4", "4" }, Items(App.Store.Data.lists[0]));

            Phone.Tap("↑");
            Long(Box);
            Phone.Menu("SMS");
            Assert.Contains("android.intent.extra.TEXT=4", SentText);
        }

        [Fact]
        public void ListsToolbarOpensAboutAndSettings()
        {
            OpenCalculator();
            Phone.Menu("Lists");
            Phone.Menu("About");
            Assert.StartsWith("ElriRix ", Phone.Id<TextView>("textView1").Text);
            Host.Back();
            Phone.Menu("Settings");
            Assert.IsType<GeneralOptions>(Host.Top);
        }

        [Fact]
        public void HistoryListsEarlierCalculationsNewestFirst()
        {
            OpenCalculator();
            Phone.Tap("2", "+", "3", "=", "4", "×", "5", "=");
            Phone.Menu("History");
            Assert.IsType<History>(Host.Top);
            string[] boxes = Phone.Screen.OfType<AdvancedTextBox>().Select(b => b.Content.Trim()).ToArray();
            // The newest calculation, 4×5, comes first, each as a formula box then a result box.
            Assert.Equal(new[] { "4×5", "20", "2+3", "5" }, boxes);
        }

        [Fact]
        public void EachSettingLandsInTheStoreAndIsSavedWhenTheScreenCloses()
        {
            string phone = OpenCalculator();
            Phone.Menu("Settings");
            var screen = (PreferenceActivity)Host.Top;
            foreach (var (title, value) in new[] { ("Number length", "7"), ("Format", "HEX"), ("Angle mode", "GRAD"), ("Theme", "Dark"), ("Colouring", "false"), ("Text size", "20") })
                Host.Run(() => screen.SetPreference(title, value));
            Host.Back();

            // A restart without Host.Launch only reloads the store, so any value that wasn't saved
            // would come back as its default.
            AppHost.Start(phone);
            var s = App.Store.Settings;
            // The strings map to store values, such as "HEX" to HistType.HEX and "GRAD" to
            // AngleType.Grad.
            Assert.Equal((7, HistType.HEX, AngleType.Grad, ThemeMode.Dark, false, 20), (s.NumLenght, s.ModeType, s.angle, s.Theme, s.color, s.TextSize));
        }

        [Fact]
        public void ANumberLengthThatIsNotANumberFallsBackTo10()
        {
            OpenCalculator();
            Phone.Menu("Settings");
            var screen = (PreferenceActivity)Host.Top;
            Host.Run(() => screen.SetPreference("Number length", "4"));
            // The final setting is 10, not 4, so a value that isn't a number falls back to 10
            // rather than keeping the previous one.
            Host.Run(() => screen.SetPreference("Number length", "abc"));
            Host.Back();
            Assert.Equal(10, App.Store.Settings.NumLenght);
        }

        [Fact]
        public void DegreesShowInTheAppBarAndSin30GivesOneHalf()
        {
            OpenCalculator();
            Phone.Menu("Settings");
            Host.Run(() => ((PreferenceActivity)Host.Top).SetPreference("Angle mode", "DEG"));
            Host.Back();
            Assert.Equal("DEG", Phone.Id<TextView>("textView4").Text);
            // With DEG set, swiping up-right on "9" enters sin(, and sin 30° = 0.5.
            Phone.Swipe("9", 1, -1);
            Phone.Tap("3", "0", "=");
            Assert.Equal(new[] { "sin(30)", "0.5", "" }, Phone.Boxes());
        }
    }
}

using Android.Content;
using Android.Views;
using Android.Widget;
using ElriRix;
using StandIn;
using WelbeRel;
using Xunit;

namespace ElriRix.Tests
{
    public class CalculatorSheetTests
    {
        /// <summary>
        /// This is shared between the tests, which is only sound because test parallelization is
        /// turned off for the assembly.
        /// </summary>
        static string phone;

        /// <summary>
        /// The format is set before Launch so the calculator opens in it, and Skip passes the intro
        /// slides that a first launch shows.
        /// </summary>
        static void OpenCalculator(HistType format = HistType.NORM)
        {
            phone = AppHost.Start();
            App.Store.Settings.ModeType = format;
            Host.Launch();
            Phone.Tap("Skip");
        }

        // The next launch of the same phone; the first launch's time in AppRater's store is first moved back by that many days.
        static void Relaunch(int daysLater = 0)
        {
            AppHost.Start(phone);
            var rater = Host.App.GetSharedPreferences("app_rater", FileCreationMode.Private);
            // 86400000 ms is one day. The L suffix keeps the product in long, because in int it
            // would overflow beyond 24 days. The shifts add up, because each call subtracts from
            // the stored value. Commit writes the value before Launch reads it.
            rater.Edit().PutLong("first_launch_time", rater.GetLong("first_launch_time", 0) - daysLater * 86400000L).Commit();
            Host.Launch();
        }

        static View Box(int i) => ((ViewGroup)Phone.Id<View>("TextBlockX")).GetChildAt(i);

        /// <summary>
        /// Dialog buttons are pressed inside Host.Run.
        /// </summary>
        static void Press(string button) => Host.Run(() => Host.Dialog.Press(button));

        static string Text(string id) => Phone.Id<TextView>(id).Text;

        [Fact]
        public void FirstLaunchShowsFourSlidesThenTheCalculatorAndLaterLaunchesGoStraightThere()
        {
            phone = AppHost.Start();
            Host.Launch();
            var intro = Assert.IsType<IntroActivity>(Host.Top);
            // Three taps on Next reach the fourth and last slide, where the dot turns blue, the
            // button reads Start and Skip is hidden.
            Phone.Tap("Next", "Next", "Next");
            Assert.Equal(4, Phone.Id<LinearLayout>("layoutDots").ChildCount);
            Assert.Equal((int)Android.Graphics.Color.Blue, intro.dots[3].TextColors.Colors[0]);
            Assert.Equal("Start", Text("btn_next"));
            Assert.Equal(ViewStates.Gone, intro.btnSkip.Visibility);
            Phone.Tap("Start");
            Assert.IsType<MainActivity>(Host.Top);

            // On a later launch the intro is skipped, so the only activity left is the calculator.
            Relaunch();
            Assert.IsType<MainActivity>(Assert.Single(Host.Activities));
        }

        [Fact]
        public void KeysTypeAFormulaAndEqualsShowsItsResult()
        {
            OpenCalculator();
            // textView2 shows the format, and textView4 shows the angle mode.
            Assert.Equal(("NORM", "RAD"), (Text("textView2"), Text("textView4")));
            Phone.Tap("2", "+");
            Phone.Swipe("6", 1, -1); // cot
            Phone.Tap("(...)", "=");
            // The empty parentheses leave nothing to calculate, so the formula stays in its box
            // and a toast reports the error.
            Assert.Equal(new[] { "2+cot(())", "Nothing to calculate" }, new[] { Phone.Boxes()[0], Host.Toasts.Last() });
            // An operator pressed right after a result begins a new formula with ans. Boxes
            // alternate between formula and result and end with the empty input box; results show
            // 10 significant digits.
            Phone.Tap("1", "=", "−", "2", "=");
            Assert.Equal(new[] { "2+cot((1))", "2.642092616", "ans-2", "0.6420926159", "" }, Phone.Boxes());
        }

        [Fact]
        public void SwipesTypeCornersDiagonallyAndOnEdgeKeysStraightUpOrDown()
        {
            OpenCalculator();
            Phone.Swipe("8", -1, -1); // letter B
            Phone.Swipe("8", -1, 1); // prefix ᴛ
            Phone.Swipe("7", 0, -1); // left edge: letter A
            Phone.Swipe("7", 0, 1); // left edge: prefix ᴘ
            Phone.Swipe("=", 0, -1); // right edge: ':'
            Phone.Swipe(".", -1, 1); // prefix f
            Phone.Swipe("0", 0, 1); // bottom edge, no down-left text: π alone
            Phone.Swipe(".", 0, 1); // bottom edge: ',' alone
            Phone.Swipe("8", 0, 1); // straight down off a middle key: nothing
            // The texts from all the swipes above are joined in order.
            Assert.Equal("BᴛAᴘ:fπ,", Phone.Boxes()[0]);
            Phone.Swipe("ກ", 0, 1); // right edge: AC
            Assert.Equal(new[] { "" }, Phone.Boxes());
        }

        [Fact]
        public void LeftRightAndDelEditAtTheCursorAndUpAndDownStepThroughEarlierFormulas()
        {
            OpenCalculator();
            // The input box, Boxes()[4], now holds "12". Two lefts move the cursor in front of the
            // 1, typing 5 gives "512", right moves past the 1, and Del removes that 1, which
            // leaves "52".
            Phone.Tap("1", "+", "2", "=", "3", "=", "1", "2");
            Phone.Tap("←", "←", "5", "→", "ກ");
            Assert.Equal("52", Phone.Boxes()[4]);
            // Up replaces the input with earlier formulas, newest first, and Down steps forward
            // again.
            Phone.Tap("↑");
            Assert.Equal("3", Phone.Boxes()[4]);
            Phone.Tap("↑");
            Assert.Equal("1+2", Phone.Boxes()[4]);
            Phone.Tap("↓");
            Assert.Equal("3", Phone.Boxes()[4]);
        }

        [Fact]
        public void HoldingDelRepeatsItsLongClickOnTheUiThread()
        {
            OpenCalculator();
            Phone.Tap("1", "2", "3");
            View del = Phone.Find("ກ");
            // The label found may not take clicks itself, so the walk climbs to the parent key
            // view that does.
            while (!del.Clickable)
                del = (View)del.Parent;
            var onUiThread = new System.Collections.Concurrent.ConcurrentQueue<bool>();
            del.LongClick += (s, e) => onUiThread.Enqueue(Host.IsUiThread);
            // The touch goes down first, so the key counts as held when the long click starts its
            // repeating timer.
            Host.Run(() => { del.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 1, 1, 0)); del.PerformLongClick(); });
            // A second entry shows that the timer has repeated the long click.
            Assert.True(SpinWait.SpinUntil(() => onUiThread.Count > 1, 5000)); // the timer's repeat
            // Lifting the touch stops the repeat.
            Host.Run(() => del.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 1, 1, 0)));
            Assert.All(onUiThread, Assert.True);
            Assert.Contains(Phone.Boxes()[0], new[] { "1", "" }); // 3 by the press, 2 (and maybe 1) by the repeat
        }

        [Fact]
        public void BaseFormatsShowAnIntegerResultInItsFourForms()
        {
            OpenCalculator(HistType.HEX);
            Assert.Equal("HEX", Text("textView2"));
            Phone.Tap("2", "5", "5", "=");
            // 255 is 11111111 in binary, 377 in octal and FF in hex.
            Assert.Equal("BIN: 11111111\nOCT: 377\nDEC: 255\nHEX: FF", Phone.Boxes()[1]);
        }

        [Fact]
        public void BaseFormatsRefuseFractionsNegativesAndNumbersTooBig()
        {
            OpenCalculator(HistType.DEC);
            var errors = new List<string>();
            // The three formulas are 7÷2 = 3.5, which is a fraction, 2−5 = −3, which is negative,
            // and 2^40, which is too big. After each one, OK closes the dialog and a swipe down on
            // Del clears the input for the next formula.
            foreach (var keys in new[] { new[] { "7", "÷", "2" }, new[] { "2", "−", "5" }, new[] { "2", "𝑥ʸ", "4", "0" } })
            {
                Phone.Tap(keys);
                Phone.Tap("=");
                errors.Add(Host.Dialog.Message);
                Press("OK");
                Phone.Swipe("ກ", 0, 1);
            }
            Assert.Equal(new[] { "Only whole numbers can be shown in this format.", "This type of calculation support only calculation with positive answer", "Too big!" }, errors);
        }

        [Fact]
        public void LongPressOnABoxCopiesItForPasteOrSendsItBySms()
        {
            OpenCalculator();
            Phone.Tap("2", "+", "3", "=");
            // Paste stays disabled until something has been copied.
            Assert.False(PasteEnabled());
            Phone.Long(Box(1));
            Phone.Menu("Copy");
            Assert.True(PasteEnabled());
            Phone.Tap("×");
            Phone.Menu("Paste");
            // A pasted result is wrapped in parentheses after ans×.
            Assert.Equal("ans×(5)", Phone.Boxes()[2]);

            Phone.Long(Box(0));
            Phone.Menu("SMS");
            // SMS sends the formula box as text, including its trailing space.
            Assert.Contains("act=android.intent.action.SEND typ=text/plain extras=Bundle[{android.intent.extra.TEXT=2+3 }]", Assert.Single(Host.OutsideIntents).ToString());
        }

        /// <summary>
        /// Item 4 of the toolbar menu is the item that Copy enables, the Paste item.
        /// </summary>
        static bool PasteEnabled() => ((MenuItemImpl)Phone.Screen.OfType<Android.Support.V7.Widget.Toolbar>().Single().Menu.GetItem(4)).Enabled;

        [Fact]
        public void PasteKeepsAnAssignmentAsItIs()
        {
            OpenCalculator();
            Phone.Tap("7", "➜", "A", "="); // ➜ turns the keys to letters
            Phone.Long(Box(0));
            Phone.Menu("Copy");
            Phone.Menu("Paste");
            // A copied assignment is pasted without the parentheses that a pasted result gets.
            Assert.Equal("7➜A", Phone.Boxes()[2]);
        }

        [Fact]
        public void AboutShowsTheVersionAndItsFeedbackButtonTheMailIntent()
        {
            OpenCalculator();
            Phone.Menu("About");
            Assert.Equal("ElriRix 3.8.0 (1)", Text("textView1"));
            Phone.Tap("Send feedback");
            Assert.Contains("typ=message/rfc822", Assert.Single(Host.OutsideIntents).ToString());
        }

        [Fact]
        public void TheRatePromptOpensOnTheThirdLaunchADayAfterTheFirstAndRateNowOpensTheMarket()
        {
            // The first launch, then the second, then the third with the first launch a day back:
            // this is when the prompt opens. After Rate now, even a launch five days later shows
            // no prompt.
            OpenCalculator();
            Relaunch();
            Relaunch(daysLater: 1);
            Assert.Equal("Rate this app", Host.Dialog.Title);
            Press("Rate now");
            Assert.Contains("act=android.intent.action.VIEW dat=market://details?id=com.elririx.calculator", Assert.Single(Host.OutsideIntents).ToString());
            Relaunch(daysLater: 5);
            Assert.Null(Host.Dialog);
        }

        [Fact]
        public void TheRatePromptWaitsForThreeLaunchesLaterPutsItOffADayAndNoThanksForGood()
        {
            // One day has passed but there have been only two launches, so no prompt yet. On the
            // third launch the prompt shows and Later puts it off: a launch on the same day shows
            // nothing, and a launch a day later asks again. After No, thanks, even five more days
            // bring no prompt.
            OpenCalculator();
            Relaunch(daysLater: 1);
            Assert.Null(Host.Dialog);
            Relaunch();
            Press("Later");
            Relaunch();
            Assert.Null(Host.Dialog);
            Relaunch(daysLater: 1);
            Press("No, thanks");
            Relaunch(daysLater: 5);
            Assert.Null(Host.Dialog);
        }
    }
}

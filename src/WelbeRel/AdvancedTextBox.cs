/*
 * Shows a calculator expression or result as coloured, wrapped text and lets the user edit it with
 * a block cursor. Each rendering turns the string into Run and LineBreak items, wrapping by
 * character count times the glyph widths from SetUpWidths, and hands their font-tag HTML to
 * Html.FromHtml. CursorPos indexes Content; Left, Right, InsertText and Delete treat "ans", a
 * letter name with its '(', and some letter groups as single units. A 50 ms timer, run on the UI
 * thread, swaps the cursor glyph in and out and redraws only on change. Taps map back to an index
 * through the stored item list.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Text;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Util;
using System.Collections.Generic;
using ElriRix;
using ElriRix.MyMath;
using System.Timers;
using Android.Text;
using Android.Text.Style;
using Android.Content.Res;

namespace WelbeRel
{
    /// <summary>
    /// A LinearLayout holding one grid with one text view. The Content setter picks the result
    /// renderer or the edit renderer from IsResult at the moment of assignment, so IsResult must be
    /// set before Content. In the edit renderer, IsTimerWork then chooses between UpdateTextBlock2,
    /// with bracket highlighting, and UpdateTextBlock.
    /// </summary>
    public class AdvancedTextBox : LinearLayout
    {
        /// <summary>
        /// Two-column grid with MainTextBlock in column 1, row 0. Its measured width is the wrap
        /// limit in UpdateTextBlock2. As the text view's parent it is also the limit in
        /// UpdateTextBlock and before '×' in results. A width of 0, before layout, turns wrapping
        /// off in each of these checks.
        /// </summary>
        GridLayout AdvancedTextBoxGrid;
        /// <summary>
        /// The one text view that shows every rendering. Its TextFormatted is replaced as a whole
        /// on each redraw, and its Tap event drives cursor placement.
        /// </summary>
        MyATextView MainTextBlock;
        /// <summary>
        /// Index in Content of the character the cursor glyph covers, not a gap between characters.
        /// The movement methods keep it in 0..Content.Length - 1, and the last index serves as the
        /// end-of-input position. It must stay below Content.Length for the tick's Insert and
        /// Remove to succeed.
        /// </summary>
        public int CursorPos;
        /// <summary>
        /// Cursor index drawn by the previous tick; a difference from CursorPos triggers a redraw.
        /// </summary>
        private int PrevCursorPos;
        /// <summary>
        /// Counts 50 ms ticks for blinking. Values below 8 show the cursor. Each movement and edit
        /// method resets it to 0 so the glyph appears on the next tick.
        /// </summary>
        private int blinkTick;
        /// <summary>
        /// Visibility chosen by the latest tick. It is compared with prev_cursorHidden so that the
        /// text is redrawn at the flip, not on every tick.
        /// </summary>
        bool cursorHidden = true;
        bool prev_cursorHidden = false;
        /// <summary>
        /// Content as of the last tick. Because it starts empty, the first tick after a non-empty
        /// Content is set always redraws.
        /// </summary>
        private string prev_main_str = "";
        /// <summary>
        /// Created once in Initialize, with a 50 ms interval and an Elapsed handler that runs the
        /// tick on the UI thread. IsTimerWork stops and restarts this same instance, and
        /// UpdateForResult stops it.
        /// </summary>
        System.Timers.Timer myDispatcherTimer;
        /// <summary>
        /// Set for this box's FontSize by SetUpWidths. GetTextWidth multiplies character counts by
        /// these two values.
        /// </summary>
        double OneLetterWidth;
        double OneArrowWidth;

        /// <summary>
        /// Backing flag for edit mode. While it is true, non-result Content is drawn by
        /// UpdateTextBlock2, and taps move the cursor.
        /// </summary>
        private bool _IsTimerWork;

        /// <summary>
        /// Raised on each tap while IsEditable, before any cursor work; the sender is this box and
        /// the event args are null.
        /// </summary>
        public event EventHandler Taped;
        /// <summary>
        /// Raised by the context menu's Copy item with the current Content. ContextMenuSMS follows
        /// the same path for the SMS item.
        /// </summary>
        public event ContextMenuClick ContextMenuCopy;
        public event ContextMenuClick ContextMenuSMS;
        /// <summary>
        /// Turns the blinking edit cursor on or off. The timer is stopped first in both cases, so
        /// it never runs twice. On true, the blink counter restarts at 0 so the cursor shows on the
        /// first tick. On false, a result box is set to right gravity and an edit box to start
        /// alignment.
        /// </summary>
        public bool IsTimerWork
        {
            get { return _IsTimerWork; }
            set
            {
                if (myDispatcherTimer != null)
                    myDispatcherTimer.Stop();

                // Turning the cursor on reuses the timer from Initialize, whose Elapsed handler
                // and 50 ms interval stay in effect; a new timer is created only when none exists.
                if (value == true)
                {
                    MainTextBlock.TextAlignment = TextAlignment.TextStart;
                    blinkTick = 0;
                    if (myDispatcherTimer == null)
                    {
                        myDispatcherTimer = new System.Timers.Timer();
                    }
                    myDispatcherTimer.Start();

                    if (MainTextBlock != null)
                        MainTextBlock.TextAlignment = TextAlignment.TextStart;
                }
                else if (MainTextBlock != null)
                {
                    if (IsResult)
                        MainTextBlock.Gravity = GravityFlags.Right;
                    else
                        MainTextBlock.TextAlignment = TextAlignment.TextStart;
                }
                _IsTimerWork = value;
            }
        }
        /// <summary>
        /// Gate for all editing. When false, taps, Left, Right, MoveToFirst, MoveToLast, InsertText
        /// and Delete return at once. UpdateTextBlock then draws the raw text in gray, and
        /// UpdateTextBlock2 turns every run gray.
        /// </summary>
        public bool IsEditable = true;
        private Mth _result;
        public Mth result
        {
            get { return _result; }
            set { _result = value; }
        }
        private AtomOper[] _history;
        public AtomOper[] history
        {
            get { return _history; }
            set { _history = value; }
        }
        private bool _IsResult;

        /// <summary>
        /// Chooses result rendering for the next Content assignment, and aligns the text right when
        /// true and left when false. MainTextBlock is used without a null check; it exists once
        /// Initialize has run in the constructor.
        /// </summary>
        public bool IsResult
        {
            get { return _IsResult; }
            set
            {
                if (value == true)
                    MainTextBlock.Gravity = GravityFlags.Right;
                else
                    MainTextBlock.Gravity = GravityFlags.Left;
                _IsResult = value;
            }
        }
        private string _Content;
        /// <summary>          
        /// If IsResult = false then update with hightlighting,
        /// if IsResult = true then without.
        /// </summary>
        public string Content
        {
            get { return _Content; }
            set
            {
                // The value is stored before rendering, so the renderers, and any code that reads
                // Content during the redraw, see the new text.
                _Content = value;
                if (!IsResult)
                    UpdateForNotResult(Content);
                else
                {
                    UpdateForResult(Content);
                }
            }
        }
        /// <summary>
        /// In edit mode the text is passed as both display and raw text, so no cursor glyph is
        /// drawn yet; a later timer tick adds it. Outside edit mode the plain colouring path runs
        /// with the Mode property and FontSize rounded to an int.
        /// </summary>
        private void UpdateForNotResult(string text)
        {
            ShowNumberInfo(false);
            if (MainTextBlock != null)
            {
                if (IsTimerWork)
                    UpdateTextBlock2(text, text);
                else
                    UpdateTextBlock(text, Convert.ToInt32(FontSize), Mode);
            }

        }
        /// <summary>
        /// Draws Content as a result and stops the blink timer. _IsTimerWork is left as it was.
        /// </summary>
        public void UpdateForResult(string text)
        {
            ShowNumberInfo(true);
            if (MainTextBlock != null)
            {
                UpdateResultTextBlock(text, Convert.ToInt32(FontSize));
                // Blinking stops here for result display; the timer restarts only through the
                // IsTimerWork setter.
                if (myDispatcherTimer != null)
                    myDispatcherTimer.Stop();
            }
        }

        /// <summary>
        /// Item list from the latest UpdateTextBlock2 or UpdateResultTextBlock call. LineCount and
        /// GetTextBlockLine read it to map taps to characters. UpdateTextBlock builds a local list
        /// of the same name and leaves this field as it is.
        /// </summary>
        List<Inlines> control_inlines = new List<Inlines>();
        /// <summary>
        /// Colours a result with one run per character and wraps only before operators. Colours are
        /// read from App.Store.Settings on each call, so a change of theme or colour setting shows
        /// on the next redraw. It returns without drawing when text is null.
        /// </summary>
        public void UpdateResultTextBlock(string text, int TextSize)
        {
            if (text == null)
                return;
            Android.Util.Log.Debug("UpdateResultTextBlock", "1");
            Stopwatch stopWatch = Stopwatch.StartNew();
            MainTextBlock.TextSize = FontSize;

            // The placeholder words are drawn as plain text in the theme colour and no items are
            // built, so control_inlines keeps its previous list in this case.
            if (text == "matrix" || text == "list")
            {
                MainTextBlock.Text = text;
                MainTextBlock.Gravity = GravityFlags.Right;
                if (App.Store.Settings.Theme == ThemeMode.Dark)
                    MainTextBlock.SetTextColor(Color.White);
                else
                    MainTextBlock.SetTextColor(Color.Black);
                return;
            }
            Android.Util.Log.Debug("UpdateResultTextBlock", "2");
            // A new list replaces the field, so taps map against this rendering. Each character
            // below gets one run, and its default foreground is the theme colour.
            control_inlines = new List<Inlines>();
            MainTextBlock.Gravity = GravityFlags.Right;
            for (int i = 0; i < text.Length; i++)
            {
                AdvancedTextBox.Run r = new AdvancedTextBox.Run();
                if (App.Store.Settings.Theme == ThemeMode.Dark)
                    r.Foreground = Color.White;
                else
                    r.Foreground = Color.Black;
                if (text[i] == 'ĩ')
                {
                    r.Text = "ĩ";
                    control_inlines.Add(r);
                }
                else if (text[i] == 'ᴘ' || text[i] == 'ᴛ' ||
                    text[i] == 'ɢ' || text[i] == 'ᴍ' ||
                    text[i] == 'ᴋ' || text[i] == '\u03BC' ||
                    text[i] == 'n' || text[i] == 'm' ||
                    text[i] == '\u0440' || text[i] == 'f')
                {
                    // For 'n': after 'a' it is green, after 'o' it keeps the theme colour, and
                    // otherwise it is magenta even with the colour setting off. The other
                    // characters of this set turn magenta only when colour is on and Mode is NORM.
                    if (text[i] == 'n')
                    {
                        if (i > 0 && text[i - 1] == 'a')
                            r.Foreground = Color.Argb(255, 0, 150, 0);
                        else if (i > 0 && text[i - 1] == 'o')
                        {
                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                r.Foreground = Color.White;
                            else
                                r.Foreground = Color.Black;
                        }
                        else
                            r.Foreground = Color.Argb(255, 255, 0, 255);
                    }
                    else
                    {
                        if (App.Store.Settings.color == true && Mode == HistType.NORM)
                            r.Foreground = Color.Argb(255, 255, 0, 255);
                    }
                    r.Text = text[i].ToString();
                    control_inlines.Add(r);
                }
                else if (text[i] == 'ᴇ' && i != 0)
                {
                    // A 'ᴇ' right after a digit is the exponent mark and is drawn green unchanged;
                    // anywhere else except index 0 it is shown as a plain 'E'. At index 0 the last
                    // branch draws it unchanged. Example: in "1ᴇ5" the 'ᴇ' stays and turns green.
                    if (char.IsNumber(text[i - 1]))
                    {
                        r.Foreground = Color.Argb(255, 0, 150, 0);
                        r.Text = "ᴇ";
                        control_inlines.Add(r);
                    }
                    else
                    {
                        r.Text = "E";
                        control_inlines.Add(r);
                    }
                }
                else if (text[i] == '+' || text[i] == '-' || text[i] == '×' || text[i] == '/')
                {
                    // Operators are red whenever the colour setting is on, without the NORM check
                    // that the prefix letters use.
                    if (App.Store.Settings.color == true)
                        r.Foreground = Color.Argb(255, 222, 0, 0);
                    else
                    {
                        if (App.Store.Settings.Theme == ThemeMode.Dark)
                            r.Foreground = Color.White;
                        else
                            r.Foreground = Color.Black;
                    }
                    r.Text = text[i].ToString();
                    // Wrapping only breaks before an operator, and the test uses the width of the
                    // whole text, not of the current line. So once the text is too wide, every
                    // qualifying operator starts a line. With '×' present only '×' qualifies,
                    // checked against the parent grid. Otherwise '+' and '-' qualify, except after
                    // 'ᴇ', and are checked against this view's Width. Example: an overflowing
                    // "1+2-3" becomes "1", "+2" and "-3" on three lines.
                    if (text.Contains("×"))
                    {
                        if (text[i] == '×' &&
                            GetTextWidth(text, TextSize, FontFamily) > (MainTextBlock.Parent as GridLayout).Width && (MainTextBlock.Parent as GridLayout).Width != 0)
                            control_inlines.Add(new LineBreak());
                    }
                    else
                    {
                        if ((i != 0 && text[i] == '-' && text[i - 1] != 'ᴇ') ||
                            text[i] == '+' && text[i - 1] != 'ᴇ')
                        {
                            if (GetTextWidth(text, TextSize, FontFamily) > Width && Width != 0)
                                control_inlines.Add(new LineBreak());
                        }
                    }
                    // When a break was added, it comes before the operator's run, so the operator
                    // leads the new line.
                    control_inlines.Add(r);
                }
                else
                {
                    r.Text = text[i].ToString();
                    control_inlines.Add(r);
                }
            }
            Android.Util.Log.Debug("UpdateResultTextBlock", "2");
            stopWatch.Stop();
            long time = stopWatch.ElapsedMilliseconds;
            // The runs are joined into font-tag HTML and parsed once into the view's formatted
            // text.
            MainTextBlock.TextFormatted = Android.Text.Html.FromHtml(InlinesToString(control_inlines));
        }
        private void ShowNumberInfo(bool v)
        {
        }
        /// <summary>
        /// Default text size is 30. Initialize measures the glyph widths at this size before any
        /// caller sets FontSize.
        /// </summary>
        private float _FontSize = 30;

        /// <summary>
        /// Remeasures the glyph widths only when the value changes, then always redraws Content
        /// with the renderer that IsResult selects, so widths and wrapping follow the new size at
        /// once. FontFamily starts as "" and therefore passes the null check.
        /// </summary>
        public float FontSize
        {
            get { return _FontSize; }
            set
            {
                if (_FontSize != value && FontFamily != null)
                    SetUpWidths(value, FontFamily);
                _FontSize = value;
                if (!IsResult)
                    UpdateForNotResult(Content);
                else
                    UpdateForResult(Content);
            }
        }
        /// <summary>
        /// Only its null check in the FontSize setter affects behaviour. SetUpWidths and
        /// GetTextWidth take it, but measuring uses the font asset that GetTextWidth2 loads.
        /// </summary>
        public string FontFamily = "";
        private HistType _Mode = HistType.NORM;
        /// <summary>
        /// Colouring mode for the plain and cursor renderers. In those renderers, names, other
        /// letters, arrows and operators get colour only when the colour setting is on and Mode is
        /// NORM. In results it gates only the prefix letters other than 'n'.
        /// </summary>
        public HistType Mode
        {
            get { return _Mode; }
            set
            {
                _Mode = value;
            }
        }

        /// <summary>
        /// Every constructor runs Initialize, so the grid, text view, widths and timer exist before
        /// any property is set. The Context must be an Activity, because ticks, Delete and
        /// Initialize cast it to reach RunOnUiThread.
        /// </summary>
        public AdvancedTextBox(Context context) :
            base(context)
        {
            Initialize();
        }
        /// <summary>
        /// Sets one colour on the whole text view. The next rendering that assigns font-tagged
        /// TextFormatted gives every run its own colour over this one.
        /// </summary>
        public void SetTextColor(Color color)
        {
            MainTextBlock.SetTextColor(color);
        }
        /// <summary>
        /// Builds the display string with the glyph in place, and redraws only when the text, the
        /// cursor index or the visibility changed since the last tick. In the steady cycle, after a
        /// reset, counts 1..7 show the cursor and 8..16 hide it: 350 ms on and 450 ms off at the 50
        /// ms interval.
        /// </summary>
        private void myDispatcherTimer_Tick(object sender, ElapsedEventArgs e)
        {
            string text = Content;
            string main_str = Content;
            // A null Content skips the whole tick, including the counter increment and the stored
            // comparison values.
            if (main_str == null)
                return;
            // The glyph replaces the character at CursorPos rather than being added: Insert
            // followed by Remove(CursorPos + 1, 1) keeps the length, so every index in text still
            // matches main_str. Example: Content "12+ " with CursorPos 1 becomes "1▋+ ".
            if ((blinkTick < 8) && IsTimerWork)
            {
                cursorHidden = false;
                text = text.Insert(CursorPos, "▋");
                text = text.Remove(CursorPos + 1, 1);
            }
            else
                cursorHidden = true;
            // This is true at 0 and at 16, so the counter stays in 0..16. Movement methods set
            // blinkTick = 0 so the cursor shows at once after a key press.
            if (blinkTick % 16 == 0)
            {
                blinkTick = 0;
            }
            // The tick already runs on the UI thread, where Activity.RunOnUiThread runs the
            // delegate at once. Both strings are passed so that bracket and name lookups can still
            // see the character under the glyph.
            if ((prev_main_str != main_str || PrevCursorPos != CursorPos || prev_cursorHidden != cursorHidden))
            {
                (Context as Android.App.Activity).RunOnUiThread(delegate
                {
                    UpdateTextBlock2(text, main_str);
                });
            }
            // These are stored after the redraw. The next tick compares against them.
            prev_main_str = main_str;
            PrevCursorPos = CursorPos;
            prev_cursorHidden = cursorHidden;
            blinkTick++;
        }
        public AdvancedTextBox(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize();
        }
        public AdvancedTextBox(Context context, IAttributeSet attrs, int defStyle)
            :
            base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// Builds the view tree in order: the grid, then the text view with its layout params, tap
        /// handler and font, then the timer. At this point _IsTimerWork is false and _Content is
        /// null, so the timer is left stopped and nothing is drawn; setting IsTimerWork starts it.
        /// </summary>
        private void Initialize()
        {
            AdvancedTextBoxGrid = new GridLayout(Context);
            AdvancedTextBoxGrid.ColumnCount = 2;
            AdvancedTextBoxGrid.RowCount = 4;
            LayoutParams param = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            AdvancedTextBoxGrid.LayoutParameters = param;
            // SetUpWidths runs before the text view exists; it needs only Context, for the font
            // asset and the display density, and measures at the default size of 30.
            SetUpWidths(FontSize, FontFamily);

            MainTextBlock = new MyATextView(Context);
            GridLayout.LayoutParams param1 = new GridLayout.LayoutParams();
            param1.Height = GridLayout.LayoutParams.WrapContent;
            param1.Width = GridLayout.LayoutParams.MatchParent;
            param1.RightMargin = 1;
            param1.TopMargin = 1;
            param1.SetGravity(GravityFlags.Center);
            param1.ColumnSpec = GridLayout.InvokeSpec(1);
            param1.RowSpec = GridLayout.InvokeSpec(0);
            MainTextBlock.LayoutParameters = param1;
            // Taps on the text view drive cursor placement through MainTextBlock_Tap.
            MainTextBlock.Tap += MainTextBlock_Tap;
            // The same font asset is loaded again in GetTextWidth2, so the drawn glyphs and the
            // measured widths come from one typeface.
            Typeface tf = Typeface.CreateFromAsset(Context.Assets, "Fonts/InconsolataNew.ttf");
            MainTextBlock.SetTypeface(tf, TypefaceStyle.Normal);

            AdvancedTextBoxGrid.AddView(MainTextBlock);

            AddView(AdvancedTextBoxGrid);
            // The 50 ms interval sets the tick rate that blinkTick counts.
            myDispatcherTimer = new System.Timers.Timer();
            myDispatcherTimer.Interval = 50;
            // Elapsed fires on a thread-pool thread; the tick runs on the UI thread, where Content
            // and CursorPos are changed.
            myDispatcherTimer.Elapsed += (a, b) => (Context as Android.App.Activity).RunOnUiThread(() => myDispatcherTimer_Tick(a, b));
            if (IsTimerWork)
                myDispatcherTimer.Start();

            if (Content != null)
            {
                ((Context as Android.App.Activity)).RunOnUiThread(delegate
                {
                    UpdateTextBlock2(Content, Content);
                });
            }
        }

        /// <summary>
        /// Maps a tap to a Content index. The row comes from y and an even split of the view's
        /// height over LineCount(). The column is the first prefix of that row that is wider than
        /// x, using the same per-character widths as wrapping. The lengths of earlier rows are
        /// added to reach the Content index.
        /// </summary>
        void MainTextBlock_Tap(object sender, float x, float y)
        {
            if (!IsEditable)
                return;
            if (Taped != null)
                Taped(this, null);
            // The widths are refreshed for the current FontSize before the tap is measured.
            SetUpWidths(FontSize, FontFamily);
            // Only an editing, non-result box with the cursor running maps taps; otherwise the tap
            // only raises Taped and refreshes the widths.
            if (IsTimerWork && !IsResult)
            {
                sender = MainTextBlock;
                double need_line = Math.Floor((y - 2) / ((sender as TextView).Height / LineCount())) + 1;
                // '𝒙' and '𝒚' are two UTF-16 units each but stand for one Content character, 'Ч'
                // or 'Щ'. They are replaced by one-unit letters before lengths and widths are
                // taken, so counts line up with Content.
                for (int c = 0; c < GetTextBlockLine((int)need_line).Replace("𝒙", "a").Replace("𝒚", "b").Length; c++)
                {
                    // The loop stops at the first c whose prefix width exceeds x, so the tapped
                    // character is c - 1. Example: OneLetterWidth 20 and x = 45 give prefix widths
                    // 0, 20, 40 and 60, so c = 3 and the cursor goes to index 2 of the row, the
                    // character that spans 40 to 60.
                    if (x < GetTextWidth(
                        GetTextBlockLine((int)need_line).Replace("𝒙", "a").Replace("𝒚", "b").Substring(0, c), FontSize, FontFamily))
                    {
                        // The run texts of earlier rows are summed as string lengths to give the
                        // Content offset at which this row starts.
                        int earlierLinesLength = 0;
                        for (int i = 1; i < need_line; i++)
                            earlierLinesLength += GetTextBlockLine(i).Replace("𝒙", "a").Replace("𝒚", "b").Length;

                        // c = 0 happens only for a negative x, because the empty prefix measures
                        // 0; the row start is used then.
                        if (c > 0)
                            CursorPos = (c - 1 + earlierLinesLength);
                        else
                            CursorPos = 0;

                        // An index past the end falls back to 0 before Content is indexed.
                        if (Content.Length <= CursorPos)
                            CursorPos = 0;
                        // A tap on a lowercase letter or '(' that follows a letter moves back to
                        // the first letter of that run, so the cursor sits at the start of a name.
                        // Example: "2+sin(x)" tapped on 'i' (index 3) walks back to 1, sees '+',
                        // steps forward and lands on 2, the 's'. A name that starts at index 0
                        // ends at 0.
                        if (Content[CursorPos] == '(' || char.IsLower(Content[CursorPos]))
                        {
                            if (CursorPos - 1 >= 0 && char.IsLetter(Content[CursorPos - 1]))
                            {
                                CursorPos--;
                                while (CursorPos > 0)
                                {
                                    if (!char.IsLetter(Content[CursorPos]))
                                    {
                                        CursorPos++;
                                        break;
                                    }
                                    CursorPos--;
                                }
                            }
                        }
                        // The blink restarts so the glyph appears at the new place on the next
                        // tick.
                        blinkTick = 0;
                        return;
                    }
                    else if (x > GetTextWidth(GetTextBlockLine((int)need_line), FontSize, FontFamily))
                    {
                        // A tap beyond the full width of the row sends the cursor to the last
                        // index.
                        ToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Number of drawn rows in the stored item list: LineBreak items plus one. Example: two
        /// breaks give 3. An empty list gives 1, which keeps the division in the tap handler
        /// defined.
        /// </summary>
        private int LineCount()
        {
            int count = 0;
            for (int i = 0; i < control_inlines.Count; i++)
            {
                if (control_inlines[i] is LineBreak)
                    count++;
            }
            count++;
            return count++;
        }

        /// <summary>
        /// Returns the text of the 1-based row number from the stored items by joining run texts
        /// between breaks. Row 1 starts at item 0, each row ends just before its closing break, and
        /// the last row runs to the end of the list. Example: for [R, R, Br, R, R, Br, R] and
        /// number 2, the first break sets start 3, the second sets end 4, and items 3 and 4 are
        /// joined.
        /// </summary>
        private string GetTextBlockLine(int number)
        {
            int start = 0;
            int end = control_inlines.Count - 1;
            int count = 0;
            if (number == 0)
                start = 0;
            for (int i = 0; i < control_inlines.Count; i++)
            {
                if (control_inlines[i] is LineBreak)
                {
                    count++;
                    if (count == number - 1)
                        start = i + 1;
                    if (count == number)
                    {
                        end = i - 1;
                        break;
                    }
                }
            }
            string line = "";
            for (int i = start; i <= end; i++)
            {
                if (i < control_inlines.Count)
                    line += (control_inlines[i] as AdvancedTextBox.Run).Text;
                else
                    return "-azys";
            }
            return line;
        }
        /// <summary>
        /// Results are redrawn so their operator breaks follow the new width. Edit boxes are not
        /// redrawn here.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            if (IsResult)
                UpdateForResult(Content);
            base.OnSizeChanged(w, h, oldw, oldh);
        }

        /// <summary>
        /// Concatenates the HTML of each item: font tags for runs and &lt;br&gt; for breaks.
        /// </summary>
        private string InlinesToString(List<Inlines> inlines)
        {
            string ret = "";
            for (int i = 0; i < inlines.Count; i++)
            {
                ret += inlines[i].ToString();
            }
            return ret;
        }
        /// <summary>
        /// text is the string to draw and may hold the cursor glyph '▋'. rawText is the raw Content
        /// at the same indices. Lookups that must see the character hidden by the cursor read
        /// rawText.
        /// </summary>
        void UpdateTextBlock2(string text, string rawText)
        {
            // The field is replaced before the null check, so a null input leaves an empty item
            // list for tap mapping.
            control_inlines = new List<Inlines>();
            if (text == null || rawText == null)
                return;
            MainTextBlock.TextSize = FontSize;
            // end is the text width at the start of the current row, and row width is measured as
            // prefix width minus end. l and r are the indices of the bracket pair to highlight, or
            // -1 when there is none.
            double end = 0;
            int l = -1;
            int r = -1;
            // When the cursor sits on a bracket, its partner is found by counting nesting depth in
            // rawText, which still holds the bracket that the glyph covers. Example: "(1+(2))"
            // with CursorPos 0 scans forward: '(' at 3 raises the depth to 1, ')' at 5 lowers it
            // to 0, and ')' at 6 is the match, so l = 0 and r = 6.
            if (rawText.Length > CursorPos)
            {
                if (rawText[CursorPos] == '(' || rawText[CursorPos] == ')')
                {
                    if (rawText[CursorPos] == '(')
                    {
                        l = CursorPos;
                        int skip = 0;
                        for (int i = CursorPos + 1; i < rawText.Length; i++)
                        {
                            if (rawText[i] == '(')
                                skip++;
                            if (rawText[i] == ')')
                            {
                                if (skip == 0)
                                {
                                    r = i;
                                    break;
                                }
                                else
                                    skip--;
                            }
                        }
                    }
                    else
                    {
                        // The same depth count runs backward from a closing bracket. Without a
                        // partner, the other index stays -1 and only the cursor's own bracket can
                        // be marked.
                        r = CursorPos;
                        int skip = 0;
                        for (int i = CursorPos - 1; i >= 0; i--)
                        {
                            if (rawText[i] == ')')
                                skip++;
                            if (rawText[i] == '(')
                            {
                                if (skip == 0)
                                {
                                    l = i;
                                    break;
                                }
                                else
                                    skip--;
                            }
                        }
                    }
                }
            }
            // One run per character of text, except that a recognised name becomes one run and i
            // advances past its remaining characters. After the colour branches, the break checks
            // run before the run is added.
            for (int i = 0; i < text.Length; i++)
            {
                AdvancedTextBox.Run run = new AdvancedTextBox.Run();
                // Digits and dots keep the theme colour unless their digit group follows 'Ф'. When
                // the whole text is one of the placeholder words, every character takes this
                // branch and stays plain.
                if (char.IsDigit(text[i]) || text[i] == '.' || text == "Done" || text == "matrix" || text == "list")
                {
                    // Walks back over digits in rawText to the character before the digit group.
                    // Example: rawText "Ф12(" at i = 2 walks back to index 0 and finds 'Ф', so
                    // both digits share the 'Ф' colour.
                    int count = 0;
                    while (i - (count) > 0 && char.IsDigit(rawText[i - (count)]))
                    {
                        count++;
                    }
                    if (rawText[i - count] == 'Ф')
                    {
                        if (App.Store.Settings.color)
                        {
                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                run.Foreground = Color.DodgerBlue;
                            else
                                run.Foreground = Color.Blue;

                            // This branch sees a digit at CursorPos only while the glyph is
                            // hidden; the '▋' branch below covers the shown phase, so the
                            // highlight holds through the blink. skip starts at -1, so the first
                            // '(' both sets l and brings the depth to 0. Example: "Ф1(2,(3))" from
                            // index 1: '(' at 2 sets l, '(' at 5 raises the depth, ')' at 7 lowers
                            // it, and ')' at 8 becomes r.
                            if (i == CursorPos)
                            {
                                int skip = -1;
                                for (int j = i + 1; j < text.Length; j++)
                                {
                                    if (text[j] == '(')
                                    {
                                        if (skip == -1)
                                        {
                                            l = j;
                                        }
                                        skip++;
                                    }
                                    if (text[j] == ')')
                                    {
                                        if (skip == 0)
                                        {
                                            r = j;
                                            break;
                                        }
                                        else
                                            skip--;
                                    }
                                }
                            }

                        }
                        else
                        {
                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                run.Foreground = Color.White;
                            else
                                run.Foreground = Color.Black;
                        }
                    }
                    else
                    {
                        if (App.Store.Settings.Theme == ThemeMode.Dark)
                            run.Foreground = Color.White;
                        else
                            run.Foreground = Color.Black;
                    }
                    run.Text = text[i].ToString();
                }
                else if (char.IsLetter(text[i]) || text[i] == '▋' || text[i] == '√' || text[i] == 'Ф')
                {
                    // Skips name matching when the cursor glyph stands on the 'a' of "ans".
                    // Otherwise "▋ns" could match a function name through rawText and be drawn as
                    // one.
                    if (text.Length < i + 3 || (text.Length >= i + 3 && text.Substring(i, 3) != "▋ns"))
                    {
                        // Tries each entry of Calculate.funk_sort at i in list order. The first
                        // match wins, so list order decides between entries that share a prefix.
                        // When none matches, iterator ends equal to Count and single-character
                        // colouring follows.
                        int iterator = 0;

                        for (iterator = 0; iterator < ElriRix.MyMath.Calculate.funk_sort.Count; iterator++)
                        {
                            // An entry matches when text holds it at i, or when rawText holds it
                            // and it is longer than one character. The rawText test lets a name
                            // whose first letter is under the glyph still be recognised.
                            // One-letter entries are left out of that test, so a glyph over a
                            // single letter is drawn as the glyph.
                            if (text.Length - i >= ElriRix.MyMath.Calculate.funk_sort[iterator].Length)
                                if (text.Substring(i, ElriRix.MyMath.Calculate.funk_sort[iterator].Length) == ElriRix.MyMath.Calculate.funk_sort[iterator] ||
                                    ((rawText.Substring(i, ElriRix.MyMath.Calculate.funk_sort[iterator].Length) == ElriRix.MyMath.Calculate.funk_sort[
                                        iterator]) && ElriRix.MyMath.Calculate.funk_sort[
                                        iterator].Length > 1))
                                {
                                    // The cursor covers the first character of the name. The
                                    // cursor run is emitted first and run then gets the rest of the
                                    // name, Substring(1), so the name keeps its width.
                                    if (text[i] == '▋')
                                    {
                                        AdvancedTextBox.Run cursorRun = new AdvancedTextBox.Run();
                                        if (App.Store.Settings.Theme == ThemeMode.Dark)
                                            cursorRun.Foreground = Color.White;
                                        else
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                cursorRun.Foreground = Color.White;
                                            else
                                                cursorRun.Foreground = Color.Black;
                                        }
                                        // These break checks run while i is still at the first
                                        // character of the name; the shared check after the
                                        // branches sees i after it has moved to the last character
                                        // of the name.
                                        if (i > 0)
                                        {
                                            if (text[i - 1] == '↲' || rawText[i - 1] == '↲')
                                            {
                                                end = GetTextWidth(text.Substring(0, (i)), FontSize, FontFamily);
                                                control_inlines.Add(new LineBreak());
                                            }
                                        }
                                        cursorRun.Text = "▋";
                                        control_inlines.Add(cursorRun);

                                        // The remaining letters of the name are coloured like any
                                        // name. Because the cursor covers the first character of
                                        // the name, the call's brackets are highlighted with the
                                        // same forward scan as above.
                                        if (App.Store.Settings.color == true && Mode == HistType.NORM)
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                run.Foreground = Color.DodgerBlue;
                                            else
                                                run.Foreground = Color.Blue;

                                            int skip = -1;
                                            for (int j = i + 1; j < text.Length; j++)
                                            {
                                                if (text[j] == '(')
                                                {
                                                    if (skip == -1)
                                                    {
                                                        l = j;
                                                    }
                                                    skip++;
                                                }
                                                if (text[j] == ')')
                                                {
                                                    if (skip == 0)
                                                    {
                                                        r = j;
                                                        break;
                                                    }
                                                    else
                                                        skip--;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                run.Foreground = Color.White;
                                            else
                                                run.Foreground = Color.Black;
                                        }
                                        // Only the tail goes into run, because cursorRun already
                                        // stands for the first character. Example: the name "sin"
                                        // under the cursor gives the runs "▋" and "in".
                                        run.Text = ElriRix.MyMath.Calculate.funk_sort[
                                                    iterator].Substring(1);

                                        // Moves i to the last character of the name, and the
                                        // loop's increment then steps past it. The break leaves
                                        // the entry loop before the full-name assignment below, so
                                        // run keeps only the tail.
                                        i += ElriRix.MyMath.Calculate.funk_sort[
                                                    iterator].Length - 1;
                                        break;
                                    }
                                    else
                                    {
                                        if (App.Store.Settings.color == true && Mode == HistType.NORM)
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                run.Foreground = Color.DodgerBlue;
                                            else
                                                run.Foreground = Color.Blue;

                                            // The cursor index can equal i here only while the
                                            // glyph is hidden or not drawn, so the same bracket
                                            // scan is repeated for that phase.
                                            if (i == CursorPos)
                                            {
                                                int skip = -1;
                                                for (int j = i + 1; j < text.Length; j++)
                                                {
                                                    if (text[j] == '(')
                                                    {
                                                        if (skip == -1)
                                                        {
                                                            l = j;
                                                        }
                                                        skip++;
                                                    }
                                                    if (text[j] == ')')
                                                    {
                                                        if (skip == 0)
                                                        {
                                                            r = j;
                                                            break;
                                                        }
                                                        else
                                                            skip--;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                run.Foreground = Color.White;
                                            else
                                                run.Foreground = Color.Black;
                                        }
                                        if (i > 0)
                                        {
                                            if (text[i - 1] == '↲' || rawText[i - 1] == '↲')
                                            {
                                                end = GetTextWidth(text.Substring(0, (i)), FontSize, FontFamily);
                                                control_inlines.Add(new LineBreak());
                                            }
                                        }
                                    }
                                    // The whole name becomes one run. The wrap test after the
                                    // branches measures through the name's last character, so a
                                    // name is never split across rows; the break goes before it.
                                    run.Text = ElriRix.MyMath.Calculate.funk_sort[
                                                iterator];

                                    // Example: "sin" found at i = 2 sets i to 4, and the for loop
                                    // continues at 5.
                                    i += ElriRix.MyMath.Calculate.funk_sort[
                                                iterator].Length - 1;
                                    break;
                                }
                        }
                        // No entry matched at i, so the character is coloured on its own.
                        if (iterator == ElriRix.MyMath.Calculate.funk_sort.Count)
                        {
                            // 'Ф' is drawn as 'f' by the replacement at the end of this block, and
                            // the digits after it share its colour. With the cursor index on it,
                            // its call's brackets are highlighted.
                            if (text[i] == 'Ф')
                            {
                                if (App.Store.Settings.color)
                                {
                                    if (App.Store.Settings.Theme == ThemeMode.Dark)
                                        run.Foreground = Color.DodgerBlue;
                                    else
                                        run.Foreground = Color.Blue;

                                    if (CursorPos == i)
                                    {
                                        int skip = -1;
                                        for (int j = i + 1; j < text.Length; j++)
                                        {
                                            if (text[j] == '(')
                                            {
                                                if (skip == -1)
                                                {
                                                    l = j;
                                                }
                                                skip++;
                                            }
                                            if (text[j] == ')')
                                            {
                                                if (skip == 0)
                                                {
                                                    r = j;
                                                    break;
                                                }
                                                else
                                                    skip--;
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    if (App.Store.Settings.Theme == ThemeMode.Dark)
                                        run.Foreground = Color.White;
                                    else
                                        run.Foreground = Color.Black;
                                }
                            }
                            else if (text[i] == 'ĩ')
                            {
                                if (App.Store.Settings.Theme == ThemeMode.Dark)
                                    run.Foreground = Color.White;
                                else
                                    run.Foreground = Color.Black;
                            }
                            else if (text[i] == 'Ч' || text[i] == '\u03C6' || text[i] == 'Ж' || text[i] == 'Щ')
                            {
                                // 'Ч', 'φ', 'Ж' and 'Щ' are green whenever the colour setting is
                                // on, whatever the Mode. Three of them are swapped for
                                // math-alphabet letters by the replacement below.
                                if (App.Store.Settings.color == true)
                                    run.Foreground = Color.Green;
                                else
                                {
                                    if (App.Store.Settings.Theme == ThemeMode.Dark)
                                        run.Foreground = Color.White;
                                    else
                                        run.Foreground = Color.Black;
                                }
                            }
                            else if (text[i] == 'ᴘ' || text[i] == 'ᴛ' || text[i] == 'ɢ' || text[i] == 'ᴍ' ||
                                 text[i] == 'ᴋ' || text[i] == '\u03BC' || text[i] == 'n' || text[i] == 'm' ||
                                 text[i] == '\u0440' || text[i] == 'f')
                            {
                                // An 'n' right after 'a' in rawText, as in "ans", is green when
                                // colour is on and Mode is NORM. rawText is read because the 'a'
                                // may be covered by the glyph. The other characters of this set
                                // are drawn magenta.
                                if (rawText[i] == 'n' && i > 0 && rawText[i - 1] == 'a')
                                {
                                    if (App.Store.Settings.color == true && Mode == HistType.NORM)
                                        run.Foreground = Color.Argb(255, 0, 150, 0);
                                    else
                                    {
                                        if (App.Store.Settings.Theme == ThemeMode.Dark)
                                            run.Foreground = Color.White;
                                        else
                                            run.Foreground = Color.Black;
                                    }
                                }
                                else
                                    run.Foreground = Color.Argb(255, 255, 0, 255);

                                run.Text = text[i].ToString();
                            }
                            else if (text[i] == '▋')
                            {
                                if (App.Store.Settings.Theme == ThemeMode.Dark)
                                    run.Foreground = Color.White;
                                else
                                    run.Foreground = Color.Black;
                                // The glyph covers a character, and rawText tells whether it was
                                // 'Ф'. If it was, its brackets are highlighted during the shown
                                // phase too.
                                if (CursorPos == i && rawText[i] == 'Ф')
                                {
                                    int skip = -1;
                                    for (int j = i + 1; j < text.Length; j++)
                                    {
                                        if (text[j] == '(')
                                        {
                                            if (skip == -1)
                                            {
                                                l = j;
                                            }
                                            skip++;
                                        }
                                        if (text[j] == ')')
                                        {
                                            if (skip == 0)
                                            {
                                                r = j;
                                                break;
                                            }
                                            else
                                                skip--;
                                        }
                                    }
                                }
                                // The cursor hides a digit. Look back through rawText to see whether
                                // that digit belongs to a user-function index after 'Ф', and if so
                                // highlight the brackets that follow.
                                if (char.IsDigit(rawText[i]))
                                {
                                    int count1 = 0;
                                    while (i - (count1) > 0 && char.IsDigit(rawText[i - (count1)]))
                                    {
                                        count1++;
                                    }
                                    if (rawText[i - count1] == 'Ф')
                                    {
                                        int skip = -1;
                                        for (int j = i + 1; j < text.Length; j++)
                                        {
                                            if (text[j] == '(')
                                            {
                                                if (skip == -1)
                                                {
                                                    l = j;
                                                }
                                                skip++;
                                            }
                                            if (text[j] == ')')
                                            {
                                                if (skip == 0)
                                                {
                                                    r = j;
                                                    break;
                                                }
                                                else
                                                    skip--;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Remaining letters and '√' are green when colour is on and Mode
                                // is NORM.
                                if (App.Store.Settings.color == true && Mode == HistType.NORM)
                                    run.Foreground = Color.Argb(255, 0, 150, 0);
                                else
                                {
                                    if (App.Store.Settings.Theme == ThemeMode.Dark)
                                        run.Foreground = Color.White;
                                    else
                                        run.Foreground = Color.Black;
                                }
                            }
                            // Each substitution turns one character into one string. 'Ч' and 'Щ'
                            // become two UTF-16 units each, which the tap handler maps back before
                            // measuring.
                            run.Text = text[i].ToString().Replace('Ф', 'f').Replace("Ч", "𝒙").Replace("Щ", "𝒚").Replace("Ж", "𝑡");

                        }
                    }
                    else
                    {
                        // Reached only when the text at i starts with "▋ns": the glyph is drawn in
                        // the theme colour, and the following "ns" is handled character by
                        // character.
                        if (text[i] == '▋')
                        {
                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                run.Foreground = Color.White;
                            else
                                run.Foreground = Color.Black;
                        }
                        else
                        {
                            if (App.Store.Settings.color == true && Mode == HistType.NORM)
                                run.Foreground = Color.Argb(255, 0, 150, 0);
                            else
                            {
                                if (App.Store.Settings.Theme == ThemeMode.Dark)
                                    run.Foreground = Color.White;
                                else
                                    run.Foreground = Color.Black;
                            }
                        }
                        run.Text = text[i].ToString();
                    }
                }
                else if (text[i] == '➜' || text[i] == '~')
                {
                    // Arrows and '~' follow the same green rule as letters.
                    if (App.Store.Settings.color == true && Mode == HistType.NORM)
                        run.Foreground = Color.Argb(255, 0, 150, 0);
                    else
                    {
                        if (App.Store.Settings.Theme == ThemeMode.Dark)
                            run.Foreground = Color.White;
                        else
                            run.Foreground = Color.Black;
                    }
                    run.Text = text[i].ToString();
                }
                else
                {
                    // Everything else, including operators and brackets, is red when colour is on
                    // and Mode is NORM, and the bracket pair found for the cursor turns green
                    // instead. Without colour, the pair is not marked.
                    if (App.Store.Settings.color == true && Mode == HistType.NORM)
                    {
                        run.Foreground = Color.Argb(255, 222, 0, 0);
                        if (i == l || i == r)
                        {
                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                run.Foreground = Color.Argb(255, 0, 255, 0);
                            else
                                run.Foreground = Color.ForestGreen;
                        }
                    }
                    else
                    {
                        if (App.Store.Settings.Theme == ThemeMode.Dark)
                            run.Foreground = Color.White;
                        else
                            run.Foreground = Color.Black;
                    }
                    run.Text = text[i].ToString();
                }

                // A '↲' ends a row: the break goes before the character after it, and end restarts
                // the row measurement there. Both strings are checked because the glyph may cover
                // the '↲'.
                if (i > 0)
                {
                    if (rawText[i - 1] == '↲' || text[i - 1] == '↲')
                    {
                        end = GetTextWidth(text.Substring(0, (i)), FontSize, FontFamily);
                        control_inlines.Add(new LineBreak());
                    }
                }
                // Wraps when the current row, measured from end through this character, is wider
                // than the grid. Example: with letter width 20 and grid width 100, index 4 ends at
                // 100 and fits. Index 5 reaches 120, so a break goes before it and end becomes
                // 100. Index 10 then measures 220 - 100 = 120 and breaks again, giving five
                // characters per row.
                if((GetTextWidth(text.Substring(0, (i + 1)), FontSize, FontFamily) - end)>AdvancedTextBoxGrid.Width && AdvancedTextBoxGrid.Width != 0)
                {
                    end = GetTextWidth(text.Substring(0, (i)), FontSize, FontFamily);
                    control_inlines.Add(new LineBreak());
                }

                control_inlines.Add(run);
            }
            // Adjacent breaks are collapsed by removing the second break of each pair found in
            // this pass.
            for (int i = 1; i < control_inlines.Count; i++)
            {
                if (control_inlines[i] is LineBreak && control_inlines[i - 1] is LineBreak)
                {
                    control_inlines.Remove(control_inlines[i]);
                }
            }
            // A non-editable box keeps the layout but draws every run gray, in place of the
            // colours chosen above.
            if (!IsEditable)
            {
                for (int i = 0; i < control_inlines.Count; i++)
                {
                    if (control_inlines[i] is AdvancedTextBox.Run)
                        (control_inlines[i] as AdvancedTextBox.Run).Foreground = Color.Gray;
                }
            }
            // The stored list now matches what is shown, which the tap handler relies on.
            MainTextBlock.TextFormatted = Android.Text.Html.FromHtml(InlinesToString(control_inlines));
        }

        /// <summary>
        /// fontSize and fontFamily are not read. The result depends only on this box's widths last
        /// set by SetUpWidths.
        /// </summary>
        private double GetTextWidth(string text, float fontSize, string fontFamily)
        {
            // Arrows are counted by how much removing them shortens the string, and every other
            // UTF-16 unit counts as one letter. Example: "2➜x" measures OneArrowWidth + 2 ×
            // OneLetterWidth.
            double arrowCount = text.Length - text.Replace("➜", "").Length;
            double letterCount = ((text.Length - arrowCount));
            return (arrowCount * OneArrowWidth + letterCount * OneLetterWidth);
        }

        /// <summary>
        /// Moves the cursor one step left, treating a name with its '(' and "ans" as single steps.
        /// It does nothing at 0 or when the box is not editable.
        /// </summary>
        public void Left()
        {
            if (!IsEditable)
                return;
            string text = Content;
            if (CursorPos > 1)
            {
                // Stepping left over a '(' that follows a letter, or follows "Q1" or "Q3", skips
                // back to the first character of that name. Example: "2+sin(x" with CursorPos 6
                // moves to 5, then past 'n', 'i' and 's', and stops on index 2 when '+' is seen.
                // For "Q1(5" from 3, the digit after 'Q' counts as part of the name and the cursor
                // ends at 0.
                if (text[CursorPos - 1] == '(')
                {
                    if (char.IsLetter(text[CursorPos - 2]) ||
                        (CursorPos > 2 && (text[CursorPos - 2] == '1' || text[CursorPos - 2] == '3') && text[
                            CursorPos - 3] == 'Q'))
                    {
                        CursorPos--;
                        while (CursorPos > 0)
                        {
                            if (!char.IsLetter(text[CursorPos - 1]) &&
                                !(CursorPos > 1 && (text[CursorPos - 1] == '1' || text[CursorPos - 1] == '3') && text[CursorPos - 2] ==
                                  'Q'))
                            {
                                break;
                            }
                            CursorPos--;
                        }
                    }
                    else
                        CursorPos--;
                }
                else
                {
                    // "ans" just left of the cursor is one unit: with CursorPos 3 in "ans+1" the
                    // cursor goes to 0. CursorPos - 2 > 0 means that at least three characters lie
                    // before the cursor.
                    if (CursorPos - 2 > 0 && text[CursorPos - 1] == 's' && text[CursorPos - 2] == 'n' &&
                        text[CursorPos - 3] == 'a')
                    {
                        CursorPos -= 2;
                    }
                    CursorPos--;
                }
            }
            else
            {
                // From index 1 the only move is to 0; at 0 nothing changes.
                if (CursorPos == 1)
                    CursorPos = 0;
            }
            blinkTick = 0;
        }
        /// <summary>
        /// Moves the cursor right, stepping over "ans", names up to and including their '(', and
        /// some fixed letter groups in one press. Non-letters and 'Ф', 'Ч', 'φ', 'Ж' and 'Щ' move
        /// by one.
        /// </summary>
        public void Right()
        {
            if (!IsEditable)
                return;
            string text = Content;
            // At the last index, the end position, nothing moves, but the blink is still
            // restarted.
            if (CursorPos != text.Length - 1)
            {
                if (char.IsLetter(text[CursorPos]) && text[CursorPos] != 'Ф' && text[CursorPos] != 'Ч' && text[CursorPos] != '\u03C6' && text[CursorPos] != 'Ж' && text[CursorPos] != 'Щ')
                {
                    // Single-symbol letters are uppercase A–Z, 'π', 'e', 'ĩ', 'ᴇ' and the prefix
                    // letters. They move by one except for the groups checked next.
                    if (text[CursorPos] == 'A'
                   || text[CursorPos] == 'B'
                   || text[CursorPos] == 'C'
                   || text[CursorPos] == 'D'
                   || text[CursorPos] == 'E'
                   || text[CursorPos] == 'F'
                   || text[CursorPos] == 'G'
                   || text[CursorPos] == 'H'
                   || text[CursorPos] == 'I'
                   || text[CursorPos] == 'J'
                   || text[CursorPos] == 'K'
                   || text[CursorPos] == 'L'
                   || text[CursorPos] == 'M'
                   || text[CursorPos] == 'N'
                   || text[CursorPos] == 'O'
                   || text[CursorPos] == 'P'
                   || text[CursorPos] == 'Q'
                   || text[CursorPos] == 'R'
                   || text[CursorPos] == 'S'
                   || text[CursorPos] == 'T'
                   || text[CursorPos] == 'U'
                   || text[CursorPos] == 'V'
                   || text[CursorPos] == 'W'
                   || text[CursorPos] == 'X'
                   || text[CursorPos] == 'Y'
                   || text[CursorPos] == 'Z'
                   || text[CursorPos] == 'π'
                   || text[CursorPos] == 'e' || text[CursorPos] == 'ĩ' || text[CursorPos] == 'ᴇ'
                   || text[CursorPos] == 'ᴘ'
                   || text[CursorPos] == 'ᴛ'
                   || text[CursorPos] == 'ɢ'
                   || text[CursorPos] == 'ᴍ'
                   || text[CursorPos] == 'ᴋ'
                   || text[CursorPos] == '\u03BC' || text[CursorPos] == 'm' ||
                   text[CursorPos] == 'n' ||
                   text[CursorPos] == '\u0440' ||
                   text[CursorPos] == 'f')
                    {
                        // An 'n' followed by 'C' or 'P', with at least four characters from the
                        // cursor onward, is a four-character group skipped at once.
                        if (text[CursorPos] == 'n' && text.Length - CursorPos > 3)
                        {
                            if (text[CursorPos + 1] == 'C' || text[CursorPos + 1] == 'P')
                            {
                                CursorPos += 4;
                                return;
                            }
                        }
                        // An 'I' followed by "nv" is skipped as four characters in the same way.
                        if (text[CursorPos] == 'I' && text.Length - CursorPos > 3)
                        {
                            if (text[CursorPos + 1] == 'n' && text[CursorPos + 2] == 'v')
                            {
                                CursorPos += 4;
                                return;
                            }
                        }
                        // When the next character is also one of these letters, the cursor moves
                        // by one, except that "LU(" and "QR(" are jumped over whole. A lowercase
                        // letter next that is not a prefix letter drops through to the name scan
                        // below.
                        if (CursorPos + 1 < text.Length && char.IsLetter(text[CursorPos + 1]))
                        {
                            if ((char.IsUpper(text[CursorPos + 1])
                                 || text[CursorPos + 1] == 'ᴇ'
                                 || text[CursorPos + 1] == 'ᴘ'
                                 || text[CursorPos + 1] == 'ᴛ'
                                 || text[CursorPos + 1] == 'ɢ'
                                 || text[CursorPos + 1] == 'ᴍ'
                                 || text[CursorPos + 1] == 'ᴋ'
                                 || text[CursorPos + 1] == '\u03BC' || text[CursorPos + 1] == 'm' ||
                                 text[CursorPos + 1] == 'n' ||
                                 text[CursorPos + 1] == '\u0440' ||
                                 text[CursorPos + 1] == 'f'))
                            {
                                if (CursorPos + 2 < text.Length)
                                {
                                    string ch = text.Substring(CursorPos, 3);
                                    if (ch == "LU(" || ch == "QR(")
                                    {
                                        CursorPos += 3;
                                        return;
                                    }
                                    else
                                    {
                                        CursorPos++;
                                        return;
                                    }
                                }
                                else
                                {
                                    CursorPos++;
                                    return;
                                }


                            }
                        }
                        else
                        {
                            // When no letter follows, "Q1(" and "Q3(" are jumped over whole, and
                            // anything else moves by one.
                            if (CursorPos + 2 < text.Length)
                            {
                                string ch = text.Substring(CursorPos, 3);
                                if (ch == "Q1(" || ch == "Q3(")
                                {
                                    CursorPos += 3;
                                    return;
                                }
                                else
                                {
                                    CursorPos++;
                                    return;
                                }
                            }
                            else
                            {
                                CursorPos++;
                                return;
                            }

                        }
                    }
                    // "ans" at the cursor is skipped as one unit.
                    if (CursorPos + 3 <= text.Length)
                    {
                        if (text[CursorPos] == 'a' && text[CursorPos + 1] == 'n' && text[CursorPos + 2] == 's')
                        {
                            CursorPos += 3;
                            return;
                        }
                    }
                    // Other letters start a name: the cursor jumps just past the next '(' found
                    // before the last index, or moves by one when there is none. Example: "sin(x)
                    // " from 0 finds '(' at 3 and lands on 4.
                    int i = 1;
                    while (CursorPos + i < text.Length - 1 && text[CursorPos + i] != '(')
                    {
                        i++;
                    }
                    if (text[CursorPos + i] == '(')
                        CursorPos += (i + 1);
                    else
                        CursorPos++;
                }
                else
                {
                    CursorPos++;
                }
            }
            blinkTick = 0;
        }
        /// <summary>
        /// Puts the cursor on index 0 and restarts the blink.
        /// </summary>
        public void MoveToFirst()
        {
            if (!IsEditable)
                return;
            CursorPos = 0;
            blinkTick = 0;
        }
        /// <summary>
        /// Puts the cursor on the last index, the end position. When the cursor is already there,
        /// the blink is not restarted.
        /// </summary>
        public void MoveToLast()
        {
            if (!IsEditable)
                return;
            if (CursorPos == Content.Length - 1)
                return;
            CursorPos = Content.Length - 1;
            blinkTick = 0;
        }

        /// <summary>
        /// Inserts str before the character under the cursor, redraws, then places the cursor
        /// inside the inserted template. Setting Content redraws with the setter's renderer, then
        /// UpdateTextBlock draws again in mode t. In edit mode the next tick sees the changed
        /// Content and redraws with the cursor. The cursor adjustments below add up, so one string
        /// can match several rules.
        /// </summary>
        public void InsertText(string str, HistType t)
        {
            if (!IsEditable)
                return;
            string text = Content;
            // The character that was under the cursor ends up after str.
            text = text.Insert(CursorPos, str);
            Content = text;
            // The cursor first lands just past the inserted text.
            CursorPos += (str.Length);
            UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
            // A template with brackets puts the cursor on its first argument slot: one step back
            // per comma, plus one for the closing bracket. Example: "sin()" ends with the cursor
            // on ')', so typing goes inside, and "max(,)" ends on ','. Strings containing 'Ф' step
            // back 2 instead.
            if (str.Contains("(") && str.Contains(")"))
            {
                if (str.Contains("Ф"))
                    CursorPos -= 2;
                else
                    CursorPos -= (CommaCount(str) + 1);
            }
            // "rand()" first gets the step back onto ')', then this step forward past it, which
            // leaves the cursor after the call.
            if (str == "rand()")
                CursorPos++;
            // A nested empty call gets one more step back. Example: "sin(cos())" ends on the outer
            // ')' after the rule above, then moves to the inner ')', inside cos().
            if (str.Contains("))"))
                CursorPos--;
            // "[,]" has no '(', so only this rule applies: the cursor moves from after ']' onto
            // ','.
            if (str == "[,]")
                CursorPos -= 2;
            // A single uppercase letter typed right after "Mat(", with ')' next, steps past that
            // ')'. Example: "Mat() " with the cursor on ')' at 4: inserting "A" gives "Mat(A) "
            // with CursorPos 5, then 6.
            if (str.Length == 1 && char.IsUpper(str[0]) && CursorPos - 5 >= 0 && CursorPos - 1 < text.Length)
            {
                if (((text.Substring(CursorPos - 5, 4)) == "Mat(") &&
                    text[CursorPos] == ')')
                    CursorPos++;
            }
            // Strings containing "QR" or "LU" step back two more, on top of any bracket rule
            // above.
            if (str.Contains("QR") ||
                str.Contains("LU"))
                CursorPos -= 2;
            blinkTick = 0;
        }

        /// <summary>
        /// Counts the commas in t. InsertText steps back one extra position for each.
        /// </summary>
        private static int CommaCount(string t)
        {
            int count = 0;
            for (int i = 0; i < t.Length; i++)
            {
                if (t[i] == ',')
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Update with hightlighting.
        /// </summary>
        public void UpdateTextBlock(string text, int TextSize, HistType Mode)
        {
            if (X == null)
                return;
            // A null text returns before anything is drawn. The Mode parameter, not the property
            // of the same name, decides the colouring below.
            if (text == null)
                return;
            Stopwatch stopWatch = Stopwatch.StartNew();
            // A local list, not the field: this rendering is not recorded, so tap mapping keeps
            // using the list from the last UpdateTextBlock2 or result rendering.
            List<Inlines> control_inlines = new List<Inlines>();
            MainTextBlock.TextSize = FontSize;

            // A non-editable box shows the raw characters in gray with no substitutions or breaks,
            // so 'Ф' and the other marks appear as stored.
            if (!IsEditable)
            {
                MainTextBlock.Text = text;
                MainTextBlock.SetTextColor(Color.Gray);
                return;
            }

            double end = 0;
            // Same character classes and colours as UpdateTextBlock2, but without the cursor-based
            // bracket search; nothing here is highlighted as a pair.
            for (int i = 0; i < text.Length; i++)
            {
                AdvancedTextBox.Run run = new AdvancedTextBox.Run();
                if (char.IsDigit(text[i]) || text[i] == '.' || text == "Done" || text == "matrix" || text == "list")
                {
                    int count = 0;
                    // The same digit walk as the cursor renderer, read from text alone because no
                    // glyph is drawn here.
                    while (i - count > 0 && char.IsDigit(text[i - count]))
                    {
                        count++;
                    }
                    if (text[i - count] == 'Ф')
                    {
                        if (App.Store.Settings.color)
                        {
                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                run.Foreground = Color.DodgerBlue;
                            else
                                run.Foreground = Color.Blue;
                        }
                        else
                        {
                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                run.Foreground = Color.White;
                            else
                                run.Foreground = Color.Black;
                        }
                    }
                    else
                    {
                        if (App.Store.Settings.Theme == ThemeMode.Dark)
                            run.Foreground = Color.White;
                        else
                            run.Foreground = Color.Black;
                    }
                    run.Text = text[i].ToString();
                }
                else if (char.IsLetter(text[i]) || text[i] == '▋' || text[i] == '√' || text[i] == 'Ф')
                {
                    // The "▋ns" and '▋' cases matter only if a caller passes text that contains
                    // the glyph; this renderer adds none itself.
                    if (text.Length < i + 3 || (text.Length >= i + 3 && text.Substring(i, 3) != "▋ns"))
                    {
                        int iterator = 0;
                        // Both sides of this test read text, so a name matches only when it is
                        // written out in full at i.
                        for (iterator = 0; iterator < ElriRix.MyMath.Calculate.funk_sort.Count; iterator++)
                        {
                            if (text.Length - i >= ElriRix.MyMath.Calculate.funk_sort[iterator].Length)
                                if (text.Substring(i, ElriRix.MyMath.Calculate.funk_sort[iterator].Length) == ElriRix.MyMath.Calculate.funk_sort[iterator] ||
                                    ((text.Substring(i, ElriRix.MyMath.Calculate.funk_sort[iterator].Length) == ElriRix.MyMath.Calculate.funk_sort[
                                        iterator]) && ElriRix.MyMath.Calculate.funk_sort[
                                        iterator].Length > 1))
                                {
                                    if (text[i] == '▋')
                                    {
                                        AdvancedTextBox.Run cursorRun = new AdvancedTextBox.Run();
                                        if (App.Store.Settings.Theme == ThemeMode.Dark)
                                            cursorRun.Foreground = Color.White;
                                        else
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                cursorRun.Foreground = Color.White;
                                            else
                                                cursorRun.Foreground = Color.Black;
                                        }
                                        cursorRun.Text = "▋";
                                        control_inlines.Add(cursorRun);

                                        if (App.Store.Settings.color == true && Mode == HistType.NORM)
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                run.Foreground = Color.DodgerBlue;
                                            else
                                                run.Foreground = Color.Blue;
                                        }
                                        else
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                run.Foreground = Color.White;
                                            else
                                                run.Foreground = Color.Black;
                                        }
                                        run.Text = ElriRix.MyMath.Calculate.funk_sort[
                                                    iterator].Substring(1);

                                        i += ElriRix.MyMath.Calculate.funk_sort[
                                                    iterator].Length - 1;
                                        break;
                                    }
                                    else
                                    {
                                        if (App.Store.Settings.color == true && Mode == HistType.NORM)
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                run.Foreground = Color.DodgerBlue;
                                            else
                                                run.Foreground = Color.Blue;
                                        }
                                        else
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                run.Foreground = Color.White;
                                            else
                                                run.Foreground = Color.Black;
                                        }
                                        // Break before a name that follows '↲', decided while i is
                                        // still at the start of the name.
                                        if (i > 0)
                                        {
                                            if (text[i - 1] == '↲')
                                            {
                                                end = GetTextWidth(text.Substring(0, (i)), TextSize, FontFamily);
                                                control_inlines.Add(new LineBreak());
                                            }
                                        }
                                    }
                                    run.Text = ElriRix.MyMath.Calculate.funk_sort[
                                                iterator];

                                    i += ElriRix.MyMath.Calculate.funk_sort[
                                                iterator].Length - 1;
                                    break;
                                }
                        }
                        if (iterator == ElriRix.MyMath.Calculate.funk_sort.Count)
                        {
                            if (text[i] == 'Ф')
                            {
                                if (App.Store.Settings.color)
                                {
                                    if (App.Store.Settings.Theme == ThemeMode.Dark)
                                        run.Foreground = Color.DodgerBlue;
                                    else
                                        run.Foreground = Color.Blue;
                                }
                                else
                                {
                                    if (App.Store.Settings.Theme == ThemeMode.Dark)
                                        run.Foreground = Color.White;
                                    else
                                        run.Foreground = Color.Black;
                                }
                            }
                            else if (text[i] == 'Ч' || text[i] == '\u03C6' || text[i] == 'Ж' || text[i] == 'Щ')
                            {
                                if (App.Store.Settings.color == true)
                                    run.Foreground = Color.Green;
                                else
                                {
                                    if (App.Store.Settings.Theme == ThemeMode.Dark)
                                        run.Foreground = Color.White;
                                    else
                                        run.Foreground = Color.Black;
                                }
                            }
                            else if (text[i] == 'ĩ')
                            {
                                if (App.Store.Settings.Theme == ThemeMode.Dark)
                                    run.Foreground = Color.White;
                                else
                                    run.Foreground = Color.Black;
                            }
                            else if (text[i] == 'ᴘ' || text[i] == 'ᴛ' || text[i] == 'ɢ' || text[i] == 'ᴍ' ||
                                 text[i] == 'ᴋ' || text[i] == '\u03BC' || text[i] == 'n' || text[i] == 'm' ||
                                 text[i] == '\u0440' || text[i] == 'f')
                            {
                                // Same 'n' rule as the cursor renderer, read from text.
                                if (text[i] == 'n')
                                {
                                    if (i > 0 && text[i - 1] == 'a')
                                    {
                                        if (App.Store.Settings.color == true && Mode == HistType.NORM)
                                            run.Foreground = Color.Argb(255, 0, 150, 0);
                                        else
                                        {
                                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                                run.Foreground = Color.White;
                                            else
                                                run.Foreground = Color.Black;
                                        }
                                    }
                                    else
                                        run.Foreground = Color.Argb(255, 255, 0, 255);
                                }
                                else
                                    run.Foreground = Color.Argb(255, 255, 0, 255);
                            }
                            else if (text[i] == '▋')
                            {
                                if (App.Store.Settings.Theme == ThemeMode.Dark)
                                    run.Foreground = Color.White;
                                else
                                    run.Foreground = Color.Black;
                            }
                            else
                            {
                                if (App.Store.Settings.color == true && Mode == HistType.NORM)
                                    run.Foreground = Color.Argb(255, 0, 150, 0);
                                else
                                {
                                    if (App.Store.Settings.Theme == ThemeMode.Dark)
                                        run.Foreground = Color.White;
                                    else
                                        run.Foreground = Color.Black;
                                }
                            }
                            run.Text = text[i].ToString().Replace('Ф', 'f').Replace("Ч", "𝒙").Replace("Щ", "𝒚").Replace("Ж", "𝑡");
                        }
                    }
                    else
                    {
                        if (text[i] == '▋')
                        {
                            if (App.Store.Settings.Theme == ThemeMode.Dark)
                                run.Foreground = Color.White;
                            else
                                run.Foreground = Color.Black;
                        }
                        else
                        {
                            if (App.Store.Settings.color == true && Mode == HistType.NORM)
                                run.Foreground = Color.Argb(255, 0, 150, 0);
                            else
                            {
                                if (App.Store.Settings.Theme == ThemeMode.Dark)
                                    run.Foreground = Color.White;
                                else
                                    run.Foreground = Color.Black;
                            }
                        }
                        run.Text = text[i].ToString();
                    }
                }
                else if (text[i] == '➜' || text[i] == '~')
                {
                    if (App.Store.Settings.color == true && Mode == HistType.NORM)
                        run.Foreground = Color.Argb(255, 0, 150, 0);
                    else
                    {
                        if (App.Store.Settings.Theme == ThemeMode.Dark)
                            run.Foreground = Color.White;
                        else
                            run.Foreground = Color.Black;
                    }
                    run.Text = text[i].ToString();
                }
                else
                {
                    if (App.Store.Settings.color == true && Mode == HistType.NORM)
                        run.Foreground = Color.Argb(255, 222, 0, 0);
                    else
                    {
                        if (App.Store.Settings.Theme == ThemeMode.Dark)
                            run.Foreground = Color.White;
                        else
                            run.Foreground = Color.Black;
                    }
                    run.Text = text[i].ToString();
                }
                // Breaks work as in UpdateTextBlock2, but they wrap against the parent grid, found
                // through the text view, and check '↲' in text only.
                if (i > 0)
                {
                    if (text[i - 1] == '↲')
                    {
                        end = GetTextWidth(text.Substring(0, (i)), TextSize, FontFamily);
                        control_inlines.Add(new LineBreak());
                    }
                }
                if (GetTextWidth(text.Substring(0, (i + 1)), TextSize, FontFamily) - end > (MainTextBlock.Parent as GridLayout).Width && (MainTextBlock.Parent as GridLayout).Width != 0)
                {
                    end = GetTextWidth(text.Substring(0, (i)), TextSize, FontFamily);
                    control_inlines.Add(new LineBreak());
                }
                // Characters with code 8232 still get the break checks but add no run, so they
                // take no space in the drawn text.
                if (text[i] != 8232)
                    control_inlines.Add(run);
            }
            MainTextBlock.TextFormatted = Android.Text.Html.FromHtml(InlinesToString(control_inlines));
            stopWatch.Stop();
            long time = stopWatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Removes text at the cursor on the UI thread. It acts as backspace on the character
        /// before the cursor, removing "ans", a name with its '(' and some letter groups as whole
        /// units. At index 0 it deletes the character under the cursor instead. Content is set
        /// after each removal, and UpdateTextBlock then redraws in mode t.
        /// </summary>
        public void Delete(HistType t)
        {
            ((Context as Android.App.Activity)).RunOnUiThread(delegate
            {
                // The checks run inside the delegate, so IsEditable and Content are read when the
                // work runs. Called off the UI thread, Delete returns before the text changes.
                if (!IsEditable)
                    return;
                blinkTick = 0;
                string text = Content;
                // Three cases: the cursor inside the text (backspace), at 0 (forward delete), or
                // at the last index (backspace with shorter rules). With a one-character Content
                // and the cursor at 0, nothing is removed.
                if (CursorPos != text.Length - 1)
                {
                    if (CursorPos != 0)
                    {
                        // A letter before the cursor: a lone symbol letter is removed alone, "ans"
                        // as three characters, some letter groups as four, and otherwise one
                        // character.
                        if (char.IsLetter(text[CursorPos - 1]))
                        {
                            if (text[CursorPos - 1] == 'A'
                                 || text[CursorPos - 1] == 'B'
                                 || text[CursorPos - 1] == 'C'
                                 || text[CursorPos - 1] == 'D'
                                 || text[CursorPos - 1] == 'E'
                                 || text[CursorPos - 1] == 'F'
                                 || text[CursorPos - 1] == 'G'
                                 || text[CursorPos - 1] == 'H'
                                 || text[CursorPos - 1] == 'I'
                                 || text[CursorPos - 1] == 'J'
                                 || text[CursorPos - 1] == 'K'
                                 || text[CursorPos - 1] == 'L'
                                 || text[CursorPos - 1] == 'M'
                                 || text[CursorPos - 1] == 'N'
                                 || text[CursorPos - 1] == 'O'
                                 || text[CursorPos - 1] == 'P'
                                 || text[CursorPos - 1] == 'Q'
                                 || text[CursorPos - 1] == 'R'
                                 || text[CursorPos - 1] == 'S'
                                 || text[CursorPos - 1] == 'T'
                                 || text[CursorPos - 1] == 'U'
                                 || text[CursorPos - 1] == 'V'
                                 || text[CursorPos - 1] == 'W'
                                 || text[CursorPos - 1] == 'X'
                                 || text[CursorPos - 1] == 'Y'
                                 || text[CursorPos - 1] == 'Z'
                                 || text[CursorPos - 1] == 'π'
                                 || text[CursorPos - 1] == 'e' || text[CursorPos - 1] == 'ĩ'
                                 || text[CursorPos - 1] == 'ᴇ'
                                 || text[CursorPos - 1] == 'ᴘ'
                                 || text[CursorPos - 1] == 'ᴛ'
                                 || text[CursorPos - 1] == 'ɢ'
                                 || text[CursorPos - 1] == 'ᴍ'
                                 || text[CursorPos - 1] == 'ᴋ'
                                 || text[CursorPos - 1] == '\u03BC' || text[CursorPos - 1] == 'm' ||
                                 text[CursorPos - 1] == 'n' ||
                                 text[CursorPos - 1] == '\u0440' ||
                                 text[CursorPos - 1] == 'f' ||
                                text[CursorPos - 1] == 'Ч' || text[CursorPos - 1] == '\u03C6' || text[CursorPos - 1] == 'Ж' || text[CursorPos - 1] == 'Щ')
                            {
                                // A symbol letter followed by a non-letter is a standalone symbol,
                                // so only it is removed and the cursor follows it back.
                                if (!char.IsLetter(text[CursorPos - 1 + 1]))
                                {
                                    text = text.Remove(CursorPos - 1, 1);
                                    Content = text;
                                    CursorPos--;
                                    UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                    blinkTick = 0;
                                    return;
                                }
                            }
                            // "ans" ending just before the cursor is removed whole. Example:
                            // "ans+1" with CursorPos 3 becomes "+1" with CursorPos 0.
                            if (CursorPos >= 3)
                            {
                                if (text[CursorPos - 3] == 'a' && text[CursorPos - 2] == 'n' && text[CursorPos - 1] == 's')
                                {
                                    text = text.Remove(CursorPos - 3, 3);
                                    Content = text;
                                    CursorPos -= 3;
                                    UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                    blinkTick = 0;
                                    return;
                                }
                            }
                            // Both neighbours are symbol letters. For an 'n' followed by 'P' or
                            // 'C', or an 'I' followed by "nv", with enough characters after them,
                            // four characters from the one before the cursor are removed and the
                            // cursor index stays. Otherwise only the one before goes.
                            if ((char.IsUpper(text[CursorPos - 1])
                                 || text[CursorPos - 1] == 'ᴇ'
                                 || text[CursorPos - 1] == 'ᴘ'
                                 || text[CursorPos - 1] == 'ᴛ'
                                 || text[CursorPos - 1] == 'ɢ'
                                 || text[CursorPos - 1] == 'ᴍ'
                                 || text[CursorPos - 1] == 'ᴋ'
                                 || text[CursorPos - 1] == '\u03BC' || text[CursorPos - 1] == 'm' ||
                                 text[CursorPos - 1] == 'n' ||
                                 text[CursorPos - 1] == '\u0440' ||
                                 text[CursorPos - 1] == 'f'))
                            {

                                if (char.IsUpper(text[CursorPos - 1 + 1])
                                 || text[CursorPos - 1 + 1] == 'ᴇ'
                                 || text[CursorPos - 1 + 1] == 'ᴘ'
                                 || text[CursorPos - 1 + 1] == 'ᴛ'
                                 || text[CursorPos - 1 + 1] == 'ɢ'
                                 || text[CursorPos - 1 + 1] == 'ᴍ'
                                 || text[CursorPos - 1 + 1] == 'ᴋ'
                                 || text[CursorPos - 1 + 1] == '\u03BC' || text[CursorPos - 1 + 1] == 'm' ||
                                 text[CursorPos - 1 + 1] == 'n' ||
                                 text[CursorPos - 1 + 1] == '\u0440' ||
                                 text[CursorPos - 1 + 1] == 'f')
                                {
                                    if (text[CursorPos - 1] == 'n' && text.Length - CursorPos - 1 > 4)
                                    {
                                        if (text[CursorPos - 1 + 1] == 'P' || text[CursorPos - 1 + 1] == 'C')
                                        {
                                            text = text.Remove(CursorPos - 1, 4);
                                            Content = text;
                                            UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                            blinkTick = 0;
                                            return;
                                        }
                                    }
                                    else if (text[CursorPos - 1] == 'I' && text.Length - CursorPos - 1 > 4)
                                    {
                                        if (text[CursorPos - 1 + 1] == 'n' && text[CursorPos - 1 + 2] == 'v')
                                        {
                                            text = text.Remove(CursorPos - 1, 4);
                                            Content = text;
                                            UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                            blinkTick = 0;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        text = text.Remove(CursorPos - 1, 1);
                                        Content = text;
                                        CursorPos--;
                                        UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                        return;
                                    }
                                }
                            }
                            // Default for a letter: remove the one character before the cursor.
                            text = text.Remove(CursorPos - 1, 1);
                            Content = text;
                            CursorPos--;
                            UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                        }
                        else
                        {
                            // A '(' before the cursor takes the letters before it too, removing
                            // the name and its opening bracket. Example: "2+sin(x)" with CursorPos
                            // 6 removes '(' and then 'n', 'i' and 's', leaving "2+x)" with
                            // CursorPos 2.
                            if (text[CursorPos - 1] == '(')
                            {

                                text = text.Remove(CursorPos - 1, 1);
                                CursorPos--;
                                while (CursorPos - 1 >= 0 && char.IsLetter(text[CursorPos - 1]))
                                {
                                    text = text.Remove(CursorPos - 1, 1);
                                    CursorPos--;
                                }
                                Content = text;
                                UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                            }
                            else
                            {
                                text = text.Remove(CursorPos - 1, 1);
                                Content = text;
                                CursorPos--;
                                UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                            }
                        }
                    }
                    else
                    {
                        // Cursor at 0: forward delete of the character under the cursor, applying
                        // the same unit rules to the right-hand side.
                        if (char.IsLetter(text[CursorPos]))
                        {
                            if (text[CursorPos] == 'A'
                                 || text[CursorPos] == 'B'
                                 || text[CursorPos] == 'C'
                                 || text[CursorPos] == 'D'
                                 || text[CursorPos] == 'E'
                                 || text[CursorPos] == 'F'
                                 || text[CursorPos] == 'G'
                                 || text[CursorPos] == 'H'
                                 || text[CursorPos] == 'I'
                                 || text[CursorPos] == 'J'
                                 || text[CursorPos] == 'K'
                                 || text[CursorPos] == 'L'
                                 || text[CursorPos] == 'M'
                                 || text[CursorPos] == 'N'
                                 || text[CursorPos] == 'O'
                                 || text[CursorPos] == 'P'
                                 || text[CursorPos] == 'Q'
                                 || text[CursorPos] == 'R'
                                 || text[CursorPos] == 'S'
                                 || text[CursorPos] == 'T'
                                 || text[CursorPos] == 'U'
                                 || text[CursorPos] == 'V'
                                 || text[CursorPos] == 'W'
                                 || text[CursorPos] == 'X'
                                 || text[CursorPos] == 'Y'
                                 || text[CursorPos] == 'Z'
                                 || text[CursorPos] == 'π'
                                 || text[CursorPos] == 'e' || text[CursorPos] == 'ĩ'
                                 || text[CursorPos] == 'ᴇ'
                                 || text[CursorPos] == 'ᴘ'
                                 || text[CursorPos] == 'ᴛ'
                                 || text[CursorPos] == 'ɢ'
                                 || text[CursorPos] == 'ᴍ'
                                 || text[CursorPos] == 'ᴋ'
                                 || text[CursorPos] == '\u03BC' || text[CursorPos] == 'm' ||
                                 text[CursorPos] == 'n' ||
                                 text[CursorPos] == '\u0440' ||
                                 text[CursorPos] == 'f' ||
                                text[CursorPos] == 'Ч' || text[CursorPos] == '\u03C6' || text[CursorPos] == 'Ж' || text[CursorPos] == 'Щ')
                            {
                                // A symbol letter followed by a non-letter is removed alone.
                                if (!char.IsLetter(text[CursorPos + 1]))
                                {
                                    text = text.Remove(CursorPos, 1);
                                    Content = text;
                                    UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                    blinkTick = 0;
                                    return;
                                }
                            }
                            // "ans" at the start is removed whole.
                            if (CursorPos + 2 < text.Length)
                            {
                                if (text[CursorPos] == 'a' && text[CursorPos + 1] == 'n' && text[CursorPos + 2] == 's')
                                {
                                    text = text.Remove(CursorPos, 3);
                                    Content = text;
                                    UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                    blinkTick = 0;
                                    return;
                                }
                            }
                            // Two symbol letters in a row: a four-character group starting with
                            // 'n' plus 'P' or 'C', or 'I' plus "nv", goes as a whole; otherwise
                            // one character goes.
                            if ((char.IsUpper(text[CursorPos])
                                 || text[CursorPos] == 'ᴇ'
                                 || text[CursorPos] == 'ᴘ'
                                 || text[CursorPos] == 'ᴛ'
                                 || text[CursorPos] == 'ɢ'
                                 || text[CursorPos] == 'ᴍ'
                                 || text[CursorPos] == 'ᴋ'
                                 || text[CursorPos] == '\u03BC' || text[CursorPos] == 'm' ||
                                 text[CursorPos] == 'n' ||
                                 text[CursorPos] == '\u0440' ||
                                 text[CursorPos] == 'f'))
                            {
                                if (char.IsUpper(text[CursorPos + 1])
                                 || text[CursorPos + 1] == 'ᴇ'
                                 || text[CursorPos + 1] == 'ᴘ'
                                 || text[CursorPos + 1] == 'ᴛ'
                                 || text[CursorPos + 1] == 'ɢ'
                                 || text[CursorPos + 1] == 'ᴍ'
                                 || text[CursorPos + 1] == 'ᴋ'
                                 || text[CursorPos + 1] == '\u03BC' || text[CursorPos + 1] == 'm' ||
                                 text[CursorPos + 1] == 'n' ||
                                 text[CursorPos + 1] == '\u0440' ||
                                 text[CursorPos + 1] == 'f')
                                {
                                    if (text[CursorPos] == 'n' && text.Length - CursorPos > 4)
                                    {
                                        if (text[CursorPos + 1] == 'P' || text[CursorPos + 1] == 'C')
                                        {
                                            text = text.Remove(CursorPos, 4);
                                            Content = text;
                                            UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                            blinkTick = 0;
                                            return;
                                        }
                                    }
                                    if (text[CursorPos] == 'I' && text.Length - CursorPos > 4)
                                    {
                                        if (text[CursorPos + 1] == 'n' && text[CursorPos + 2] == 'v')
                                        {
                                            text = text.Remove(CursorPos, 4);
                                            Content = text;
                                            UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                            blinkTick = 0;
                                            return;
                                        }
                                    }
                                    text = text.Remove(CursorPos, 1);
                                    Content = text;
                                    UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                    return;
                                }
                            }
                            // Any other letter starts a name. Letters are removed until a
                            // non-letter is under the cursor, and then that character is removed
                            // as well. Example: "sin(x)" loses "sin" and then '(', leaving "x)".
                            do
                            {
                                text = text.Remove(CursorPos, 1);
                                Content = text;
                            } while (char.IsLetter(text[CursorPos]));
                            text = text.Remove(CursorPos, 1);
                            Content = text;
                            UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                        }
                        else
                        {
                            text = text.Remove(CursorPos, 1);
                            Content = text;
                            UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                        }
                    }
                }
                else
                {
                    // Cursor at the last index: backspace, where a '(' before the cursor takes the
                    // letters before it along.
                    if (CursorPos > 0)
                    {
                        if (text[CursorPos - 1] == '(')
                        {
                            // iter counts the letters before the '('. Example: "2+sin( " with
                            // CursorPos 6 counts 3 ('n', 'i' and 's'), removes 4 characters from
                            // index 2, and leaves "2+ " with CursorPos 2.
                            int iter = 0;
                            while (CursorPos - 1 - iter > 0 && char.IsLetter(text[CursorPos - 2 - iter])) iter++;

                            text = text.Remove((CursorPos - 1) - iter, 1 + iter);
                            Content = text;
                            UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                            // UpdateTextBlock does not read CursorPos, so adjusting it after the
                            // redraw gives the same picture.
                            CursorPos -= iter + 1;
                        }
                        else
                        {
                            // "ans" just before the end position is removed as one unit.
                            if (CursorPos - 2 > 0 && text[CursorPos - 1] == 's' && text[CursorPos - 2] == 'n' && text[CursorPos - 3] == 'a')
                            {
                                text = text.Remove(CursorPos - 3, 3);
                                Content = text;
                                CursorPos -= 3;
                                UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                                blinkTick = 0;
                                return;
                            }
                            text = text.Remove(CursorPos - 1, 1);
                            Content = text;
                            UpdateTextBlock(text, Convert.ToInt32(FontSize), t);
                            CursorPos--;
                        }
                    }
                }
                blinkTick = 0;
            });
        }
        /// <summary>
        /// Puts the cursor on the last index without the IsEditable check or a blink reset. The tap
        /// handler uses it for taps past the end of a row.
        /// </summary>
        public void ToEnd()
        {
            CursorPos = (Content.Length - 1);
        }
        /// <summary>
        /// Restarts the blink and redraws Content with the plain renderer in mode t.
        /// </summary>
        public void Update(HistType t)
        {
            blinkTick = 0;
            UpdateTextBlock(Content, Convert.ToInt32(FontSize), t);
        }

        /// <summary>
        /// The widths belong to this box, measured at the text size given. Call this again
        /// whenever FontSize changes, before measuring text.
        /// </summary>
        private void SetUpWidths(float textSize, string fontFamily)
        {
            // Measures one digit and one arrow. Every other character is taken to be as wide as a
            // digit, which suits the monospace font, while the arrow gets its own width.
            OneLetterWidth = GetTextWidth2("1", textSize);
            OneArrowWidth = GetTextWidth2("➜", textSize);
        }

        /// <summary>
        /// Measures text with a Paint sized at fontSize pixels and the same font asset as the view,
        /// then multiplies by the display density. Example: a 10 px measurement at density 2 gives
        /// 20. The typeface is loaded from assets on every call.
        /// </summary>
        private double GetTextWidth2(string text, float fontSize)
        {
            Paint paint = new Paint();
            paint.TextSize = fontSize;
            Typeface tf = Typeface.CreateFromAsset(Context.Assets, "Fonts/InconsolataNew.ttf");
            paint.SetTypeface(tf);
            paint.Color = Color.Black;
            paint.SetStyle(Paint.Style.Fill);

            // The text view receives the same number through TextSize, which Android treats as
            // scaled units. Scaling by density brings the measurement near the drawn width in
            // pixels, the unit of the grid width it is compared with.
            float density = Context.Resources.DisplayMetrics.Density;
            return (paint.MeasureText(text) * density);
        }
        /// <summary>
        /// Adds Copy and SMS items with localised titles. Each listener receives its CopySMS value
        /// and this box.
        /// </summary>
        protected override void OnCreateContextMenu(IContextMenu menu)
        {
            base.OnCreateContextMenu(menu);
            IMenuItem copy = menu.Add(App.loader.GetString(Resource.String.MSG_COPY));
            IMenuItem sms = menu.Add(App.loader.GetString(Resource.String.MSG_SMS));
            copy.SetOnMenuItemClickListener(new ContextMenuItemOnMenuItemClickListener(CopySMS.Copy, this));
            sms.SetOnMenuItemClickListener(new ContextMenuItemOnMenuItemClickListener(CopySMS.SMS, this));
        }

        /// <summary>
        /// Raises the event that matches the menu choice, passing the current Content. With no
        /// subscriber, nothing happens.
        /// </summary>
        public void RiseContextMenuCopy(CopySMS _CopySMS)
        {
            switch (_CopySMS)
            {
                case CopySMS.Copy:
                    if (ContextMenuCopy != null)
                        ContextMenuCopy(this, Content);
                    break;
                case CopySMS.SMS:
                    if (ContextMenuSMS != null)
                        ContextMenuSMS(this, Content);
                    break;
            }
        }
        /// <summary>
        /// Base of the items a rendering is built from; the ToString of each item yields its HTML.
        /// </summary>
        public abstract class Inlines
        {
            protected Inlines() { }
        }
        /// <summary>
        /// A character, or a whole name, drawn in one colour.
        /// </summary>
        public class Run : AdvancedTextBox.Inlines
        {
            public string Text;
            public Color Foreground;
            public override string ToString()
            {
                // Color.ToArgb gives a negative int for an opaque colour, whose hex form has eight
                // digits, "FFRRGGBB"; Substring(2) drops the alpha. Example: Argb(255, 222, 0, 0)
                // gives "FFDE0000" and the tag colour #DE0000. Text is placed into the markup as
                // it is.
                return "<font color=\"#" + Foreground.ToArgb().ToString("X").Substring(2) + "\">" + Text + "</font>";
            }
        }
        /// <summary>
        /// Row break, written as &lt;br&gt; in the markup.
        /// </summary>
        public class LineBreak : AdvancedTextBox.Inlines
        {
            public override string ToString()
            {
                return "<br>";
            }
        }
    }
}

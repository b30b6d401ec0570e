/*
 * Draws a calculator key as a RelativeLayout with one centered label and four corner labels. Each
 * corner can also have a small colored outline that marks it. Public properties push text, fonts,
 * sizes, margins and colors straight onto the child TextViews and outline views built in
 * Initialize, so they work only after a constructor has run. In OnTouchEvent, a release outside
 * the key after a long enough move becomes one of four diagonal drag events, chosen by the swipe's
 * angle, with the angle ranges shifted by Position for edge keys. A held key raises LongClick, and
 * when LongRepeateble is set a 300 ms timer raises it again until the finger lifts.
 */
namespace WelbeRel {
    using System;
    using System.Linq;
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Util;
    using Android.Views;
    using Android.Views.Animations;
    using Android.Widget;
    using ElriRix;
    using ElriRix.MyMath;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// CalcButton
    /// </summary>
    public class CalcButton : RelativeLayout {
        #region Private fields
        /// <summary>
        /// Corner and center labels: LB bottom-left, LT top-left, RB bottom-right, RT top-right and
        /// M centered, as placed by the layout rules in Initialize.
        /// </summary>
        private TextView LB;
        private TextView LT;
        private TextView RB;
        private TextView RT;
        private TextView M;
        /// <summary>
        /// Set by the long-click handler and cleared on every finger-up; while it is true, a
        /// release is not treated as a swipe and the repeat timer keeps raising the long click
        /// again.
        /// </summary>
        private bool Holded = false;
        /// <summary>
        /// Fires 300 ms after a long click when LongRepeateble is set; its handler stops it and
        /// raises the long click again, and that long click starts it again.
        /// </summary>
        private Timer LongTimer;
        /// <summary>
        /// Touch-down position. It is NaN until the first Down, so every distance test against it
        /// is false and no swipe is raised.
        /// </summary>
        private _Point start_m = new _Point();
        private class _Point {
            public float X;
            public float Y;
            public _Point(float x, float y) {
                X = x;
                Y = y;
            }
            public _Point() {
                X = float.NaN;
                Y = float.NaN;
            }
        }
        #endregion Private fields

        #region Public fields
        /// <summary>
        /// Raised from OnTouchEvent, with null event args, when a swipe's angle falls in the
        /// matching diagonal range.
        /// </summary>
        public EventHandler DragLeftUp;
        public EventHandler DragRightUp;
        public EventHandler DragLeftDown;
        public EventHandler DragRightDown;
        public string Name;
        public bool LongRepeateble;
        public string _TextMain;
        public string _TextFuncUp;
        public string _TextFuncDown;
        public string _TextLetter;
        public string _EngText;

        #endregion Public fields

        #region Public Properties

        /// <summary>
        /// Any value other than "sans-serif" is treated as a path inside the app's assets and
        /// loaded with CreateFromAsset; "sans-serif" is resolved as a system font family.
        /// </summary>
        public string MainFontFamily {
            get {
                return mainFontFamily;
            }
            set {
                if(M != null) {
                    if(value != "sans-serif") {
                        var TextFont = Typeface.CreateFromAsset(Context.Assets, value);
                        M.SetTypeface(TextFont, TypefaceStyle.Normal);
                    } else {
                        M.SetTypeface(Typeface.Create(value, TypefaceStyle.Normal), TypefaceStyle.Normal);
                    }
                }
                mainFontFamily = value;
            }
        }

        /// <summary>
        /// Loads the value as an asset font path and applies it to the top-right label with Normal
        /// style.
        /// </summary>
        public string FuncUpFontFamily {
            get {
                return funcUpFontFamily;
            }
            set {
                if(M != null) {
                    var TextFont = Typeface.CreateFromAsset(Context.Assets, value);
                    RT.SetTypeface(TextFont, TypefaceStyle.Normal);
                }
                funcUpFontFamily = value;
            }
        }

        /// <summary>
        /// The getter falls back to App.KeyboardSettings.LetterColor while no color is set. Setting
        /// null is ignored, so once a color is set it cannot be cleared back to the default.
        /// </summary>
        public Color? LetterColor {
            get {
                return letterColor ?? App.KeyboardSettings.LetterColor; 
            }
            set {
                if(value == null) {
                    return;
                }
                letterColor = value;

                // Rebuilds the top-left outline so its stroke uses the new color, keeping the
                // insets for the current Position.
                SetUpCorner(LTN, InputType.Letter, this.Position);
                int[][] states = new int[][] {
                            new int[] { Android.Resource.Attribute.StatePressed}, // Pressed
                            StateSet.WildCard.ToArray()      // Default
                        };

                // The pressed state shows black text to match the white pressed background from
                // Initialize; every other state uses the letter color.
                int[] colors = new int[] { (int)Color.Black, (int)(letterColor ?? App.KeyboardSettings.LetterColor) };

                Android.Content.Res.ColorStateList myList = new Android.Content.Res.ColorStateList(states, colors);
                LT.SetTextColor(myList);
            }
        }

        /// <summary>
        /// Same scheme as LetterColor, for the bottom-left label and its outline: null is ignored
        /// and the getter falls back to App.KeyboardSettings.PicoColor.
        /// </summary>
        public Color? PicoColor {
            get {
                return picoColor ?? App.KeyboardSettings.PicoColor;
            }
            set {
                if(value == null) {
                    return;
                }
                picoColor = value;

                SetUpCorner(LBN, InputType.Pico, this.Position);

                int[] colors = new int[] { (int)Color.Black, (int)(picoColor ?? App.KeyboardSettings.PicoColor) };
                var myList = new Android.Content.Res.ColorStateList(new[] {new[] { Android.Resource.Attribute.StatePressed}, StateSet.WildCard.ToArray() }, colors);
                LB.SetTextColor(myList);
            }
        }

        /// <summary>
        /// Upper Right Corner
        /// </summary>
        public string TextFuncUp {
            get {
                return textFuncUp;
            }
            set {
                RT.Text = value;
                this.textFuncUp = value;
                if(this.RTN != null) {
                    // The outline is hidden when the label is null, empty or one of the two circle
                    // glyphs, so those keys show no top-right mark.
                    if(value == null || value == "" || value == "●" || value == "○") {
                        this.RTN.Visibility = ViewStates.Invisible;
                    } else {
                        this.RTN.Visibility = ViewStates.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Bottom Right Corner
        /// </summary>
        public string TextFuncDown {
            get {
                if(textFuncDown != null) {
                    if(Calculate.funk.Any(textFuncDown.Contains)) {

                    }
                }
                return textFuncDown;
            }
            set {
                RB.Text = value;
                this.textFuncDown = value;
                // The bottom-right outline is shown only while the label has text; the LetterText
                // and EngText setters follow the same rule for their corners.
                if(this.RBN != null) {
                    if(value == null || value == "" ) {
                        this.RBN.Visibility = ViewStates.Invisible;
                    } else {
                        this.RBN.Visibility = ViewStates.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Upper Left Corner
        /// </summary>
        public string LetterText {
            get {
                return letterText;
            }
            set {
                LT.Text = value;
                this.letterText = value;
                if(this.LTN != null) {
                    if(value == null || value == "") {
                        this.LTN.Visibility = ViewStates.Invisible;
                    } else {
                        this.LTN.Visibility = ViewStates.Visible;
                    }
                }
            }
        }
        /// <summary>
        /// Buttom Left Corner
        /// </summary>
        public string EngText {
            get {
                return engText;
            }
            set {
                LB.Text = value;
                this.engText = value;
                if(this.LBN != null) {
                    if(value == null || value == "") {
                        this.LBN.Visibility = ViewStates.Invisible;
                    } else {
                        this.LBN.Visibility = ViewStates.Visible;
                    }
                }
            }
        }
        /// <summary>
        /// Center Position
        /// </summary>
        public string MainText {
            get {
                return mainText;
            }
            set {
                // The center label has no outline, so only the text changes.
                M.Text = value;
                this.mainText = value;
            }
        }

        /// <summary>
        /// Each size is handed to TextView.TextSize, which reads it as scaled pixels (sp).
        /// </summary>
        public float EngFontSize {
            get {
                return engFontSize;
            }
            set {
                LB.TextSize = value;
                this.engFontSize = value;
            }
        }

        public float FuncUpFontSize {
            get {
                return funcUpFontSize;
            }
            set {
                RT.TextSize = value;
                this.funcUpFontSize = value;
            }
        }

        public float LetterFontSize {
            get {
                return this.letterFontSize;
            }
            set {
                LT.TextSize = value;
                this.letterFontSize = value;
            }
        }

        public float FuncDownFontSize {
            get {
                return this.funcDownFontSize;
            }
            set {
                RB.TextSize = value;
                this.funcDownFontSize = value;
            }
        }

        public float MainFontSize {
            get {
                return mainFontSize;
            }
            set {
                M.TextSize = value;
                this.mainFontSize = value;
            }
        }

        /// <summary>
        /// Set the Margin of FuncUp
        /// "left, top, right, bottom"
        /// </summary>
        public string FuncUpMargin {
            get {
                return funcUpMargin;
            }
            set {
                // Expects four comma-separated integers in pixels, such as "4,2,0,0". Empty
                // entries are dropped, so "4,,2,0,0" also parses, and int.TryParse accepts spaces
                // around each number. A wrong count or any unparsable part returns early and
                // leaves both the margins and the stored string unchanged.
                string[] para = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if(para.Length != 4) {
                    return;
                }

                int leftMargin, topMargin, rightMargin, bottomMargin;
                if(!int.TryParse(para[0], out leftMargin)) {
                    return;
                }
                if(!int.TryParse(para[1], out topMargin)) {
                    return;
                }
                if(!int.TryParse(para[2], out rightMargin)) {
                    return;
                }
                if(!int.TryParse(para[3], out bottomMargin)) {
                    return;
                }

                ((RelativeLayout.LayoutParams)RT.LayoutParameters).SetMargins(leftMargin, topMargin, rightMargin, bottomMargin);
                // Margins changed through LayoutParameters take effect only after a new layout
                // pass, so a layout is requested.
                this.RT.RequestLayout();
                funcUpMargin = value;
            }
        }

        /// <summary>
        /// Set the Margin of FuncDown
        /// "left, top, right, bottom"
        /// </summary>
        public string FuncDownMargin {
            get {
                return funcDownMargin;
            }
            set {
                // Same format and failure rules as FuncUpMargin, applied to the bottom-right
                // label.
                string[] para = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if(para.Length != 4) {
                    return;
                }

                int leftMargin, topMargin, rightMargin, bottomMargin;
                if(!int.TryParse(para[0], out leftMargin)) {
                    return;
                }
                if(!int.TryParse(para[1], out topMargin)) {
                    return;
                }
                if(!int.TryParse(para[2], out rightMargin)) {
                    return;
                }
                if(!int.TryParse(para[3], out bottomMargin)) {
                    return;
                }

                ((RelativeLayout.LayoutParams)RB.LayoutParameters).SetMargins(leftMargin, topMargin, rightMargin, bottomMargin);
                this.RB.RequestLayout();
                funcDownMargin = value;
            }
        }

        /// <summary>
        /// Set the Margin of Letter
        /// "left, top, right, bottom"
        /// </summary>
        public string LetterMargin {
            get {
                return letterMargin;
            }
            set {
                // Same format and failure rules as FuncUpMargin, applied to the top-left label.
                string[] para = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if(para.Length != 4) {
                    return;
                }

                int leftMargin, topMargin, rightMargin, bottomMargin;
                if(!int.TryParse(para[0], out leftMargin)) {
                    return;
                }
                if(!int.TryParse(para[1], out topMargin)) {
                    return;
                }
                if(!int.TryParse(para[2], out rightMargin)) {
                    return;
                }
                if(!int.TryParse(para[3], out bottomMargin)) {
                    return;
                }

                ((RelativeLayout.LayoutParams)LT.LayoutParameters).SetMargins(leftMargin, topMargin, rightMargin, bottomMargin);
                this.LT.RequestLayout();
                letterMargin = value;
            }
        }

        /// <summary>
        /// Set the Margin of Eng
        /// "left, top, right, bottom"
        /// </summary>
        public string EngMargin {
            get {
                return engMargin;
            }
            set {
                // Same format and failure rules as FuncUpMargin, applied to the bottom-left label.
                string[] para = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if(para.Length != 4) {
                    return;
                }

                int leftMargin, topMargin, rightMargin, bottomMargin;
                if(!int.TryParse(para[0], out leftMargin)) {
                    return;
                }
                if(!int.TryParse(para[1], out topMargin)) {
                    return;
                }
                if(!int.TryParse(para[2], out rightMargin)) {
                    return;
                }
                if(!int.TryParse(para[3], out bottomMargin)) {
                    return;
                }

                ((RelativeLayout.LayoutParams)LB.LayoutParameters).SetMargins(leftMargin, topMargin, rightMargin, bottomMargin);
                this.LB.RequestLayout();
                engMargin = value;
            }
        }


        public TypefaceStyle FontStyleFuncUp {
            get {
                return fontStyleFuncUp;
            }
            set {
                // Keeps the label's current typeface and changes only its style. A later
                // FuncUpFontFamily or MainFontFamily assignment resets that label to Normal, so
                // set the family before the style.
                RT.SetTypeface(RT.Typeface, value);
                fontStyleFuncUp = value;
            }
        }

        public TypefaceStyle FontStyleFuncDown {
            get {
                return fontStyleFuncDown;
            }
            set {
                RB.SetTypeface(RB.Typeface, value);
                fontStyleFuncDown = value;
            }
        }

        public TypefaceStyle FontStyleMain {
            get {
                return fontStyleMain;
            }
            set {
                M.SetTypeface(M.Typeface, value);
                this.fontStyleMain = value;
            }
        }


        public PositionType Position {
            get {
                return position;
            }
            set {
                this.position = value;

                // Only these edge positions rebuild the four outlines with edge-specific insets.
                // Any other value, Centered included, leaves the outlines as they were.
                if(value == PositionType.Left ||
                    value == PositionType.Right ||
                    value == PositionType.LeftBottom ||
                    value == PositionType.RightBottom ||
                    value == PositionType.Bottom) {
                    SetUpCorner(LBN, InputType.Pico, value);
                    SetUpCorner(LTN, InputType.Letter, value);
                    SetUpCorner(RBN, InputType.FuncDown, value);
                    SetUpCorner(RTN, InputType.FuncUp, value);
                }
            }
        }


        #endregion


        /// <summary>
        /// Builds the whole key once per constructor: the long-press timer, the pressed and normal
        /// background, four outlines, five labels with their corner layout rules, padding and color
        /// lists, and finally the child views.
        /// </summary>
        private void Initialize(Color BackGround) {
            // Border stroke width, 2 dp converted to pixels; it is also the unit for the label
            // padding below.
            int Corner = (int)SimpleCalcButton.dipToPixels(Context, 2);
            this.Clickable = true;
            this.LongClickable = true;
            this.LongTimer = new Timer(300);
            // Elapsed fires on a thread-pool thread, so the check and the long click are posted to
            // the UI thread.
            this.LongTimer.Elapsed += (a, b) => {
                // Stopping first keeps the timer from firing again before the posted check runs;
                // the next cycle restarts it from the long-click handler.
                LongTimer.Stop();
                this.Post(new Java.Lang.Runnable(delegate () {
                    if(Holded) {
                        this.PerformLongClick();
                    }
                }));
            };

            // Corner Values
            var gd = new GradientDrawable();
            // Normal state: filled with the given background color and stroked in the same color,
            // so the border only stands out when pressed.
            gd.SetColor((int)BackGround);
            gd.SetCornerRadius(((int)SimpleCalcButton.dipToPixels(Context, App.KeyboardSettings.CornerRadius)));
            gd.SetStroke(Corner, BackGround);
            gd.SetBounds(10, 10, 10, 10);
            var layerDrawable = new LayerDrawable(new Drawable[] { gd });

            var gd2 = new GradientDrawable();
            // Pressed state: white fill with a black border, paired with the black pressed text
            // color set on every label below.
            gd2.SetColor((int)Color.White);
            gd2.SetCornerRadius(((int)SimpleCalcButton.dipToPixels(Context, App.KeyboardSettings.CornerRadius)));
            gd2.SetStroke(Corner, Color.Black);
            var layerDrawable2 = new LayerDrawable(new Drawable[] { gd2 });

            var StateF = new StateListDrawable();
            StateF.AddState(new int[] { Android.Resource.Attribute.StatePressed }, layerDrawable2);
            // The wildcard state matches every state, so it must come after the pressed state,
            // because StateListDrawable uses the first matching entry.
            StateF.AddState(StateSet.WildCard.ToArray(), layerDrawable);
            this.SetBackgroundDrawable(StateF);

            this.LBN = new View(Context);
            // The outlines start with the default Centered layout; the Position setter lays them
            // out again for edge keys.
            SetUpCorner(LBN, InputType.Pico);

            this.LTN = new View(Context);
            SetUpCorner(LTN, InputType.Letter);

            this.RTN = new View(Context);
            SetUpCorner(RTN, InputType.FuncUp);

            this.RBN = new View(Context);
            SetUpCorner(RBN, InputType.FuncDown);


            this.LB = new TextView(Context) {
                Text = this.EngText,
            };

            this.LT = new TextView(Context) {
                Text = this.LetterText,
            };

            this.RB = new TextView(Context) {
                Text = this.TextFuncDown,
            };

            this.RT = new TextView(Context) {
                Text = this.TextFuncUp,
            };

            this.M = new TextView(Context) {
                Text = this.MainText,
            };

            // The center label starts with a bundled font asset, which MainFontFamily can replace.
            var TextFont = Typeface.CreateFromAsset(Context.Assets, "Fonts/InconsolataNew.ttf");
            M.SetTypeface(TextFont, TypefaceStyle.Normal);

            #region LayoutParam
            // Every label wraps its content and is pinned to one corner of the key, except M,
            // which is centered both ways.
            var param = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            param.AddRule(LayoutRules.AlignParentLeft);
            param.AddRule(LayoutRules.AlignParentBottom);

            this.LB.LayoutParameters = param;

            var param2 = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            param2.AddRule(LayoutRules.AlignParentLeft);
            param2.AddRule(LayoutRules.AlignParentTop);

            this.LT.LayoutParameters = param2;

            var param3 = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            param3.AddRule(LayoutRules.AlignParentRight);
            param3.AddRule(LayoutRules.AlignParentBottom);

            this.RB.LayoutParameters = param3;

            var param4 = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            param4.AddRule(LayoutRules.AlignParentRight);
            param4.AddRule(LayoutRules.AlignParentTop);

            this.RT.LayoutParameters = param4;

            var param5 = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            param5.AddRule(LayoutRules.CenterInParent);
            this.M.LayoutParameters = param5;
            #endregion

            // Label padding in pixels. With hints on it becomes 2.5 border widths sideways and one
            // border width vertically, so with a 4 px border that is 10 by 4; with hints off it is
            // 4 by 0.
            int BoundX = Corner;
            int BoundY = 0;
            if(App.KeyboardSettings.KeyBoardHints) {
                BoundX = (int)(2.5 * Corner);
                BoundY = (Corner);
            }
            LB.SetPadding(BoundX, BoundY, BoundX, BoundY);
            LT.SetPadding(BoundX, BoundY, BoundX, BoundY);
            RB.SetPadding(BoundX, BoundY, BoundX, BoundY);
            RT.SetPadding(BoundX, BoundY, BoundX, BoundY);

            // Every label is black while pressed. Otherwise each uses its configured color, and
            // the center label is white.
            int[][] states = new int[][] {
                new int[] { Android.Resource.Attribute.StatePressed}, // Pressed
                StateSet.WildCard.ToArray()      // Default
            };
            int[] colors = new int[] { (int)Color.Black, (int)App.KeyboardSettings.PicoColor };
            int[] colors2 = new int[] { (int)Color.Black, (int)(letterColor ?? App.KeyboardSettings.LetterColor) };
            int[] colors3 = new int[] { (int)Color.Black, (int)App.KeyboardSettings.FuncDownColor };
            int[] colors4 = new int[] { (int)Color.Black, (int)App.KeyboardSettings.FuncUpColor };
            int[] colors5 = new int[] { (int)Color.Black, (int)Color.White };

            var myList = new Android.Content.Res.ColorStateList(states, colors);
            var myList2 = new Android.Content.Res.ColorStateList(states, colors2);
            var myList3 = new Android.Content.Res.ColorStateList(states, colors3);
            var myList4 = new Android.Content.Res.ColorStateList(states, colors4);
            var myList5 = new Android.Content.Res.ColorStateList(states, colors5);

            LB.SetTextColor(myList);
            LT.SetTextColor(myList2);
            RB.SetTextColor(myList3);
            RT.SetTextColor(myList4);
            M.SetTextColor(myList5);

            // The outline views are added before the labels, so the labels are drawn on top of
            // them. With hints off the outlines are built but never attached.
            if(App.KeyboardSettings.KeyBoardHints) {
                this.AddView(this.LBN);
                this.AddView(this.LTN);
                this.AddView(this.RTN);
                this.AddView(this.RBN);
            }

            this.AddView(this.LB);
            this.AddView(this.LT);
            this.AddView(this.RB);
            this.AddView(this.RT);
            this.AddView(this.M);

            // Long clicks come from base.OnTouchEvent because LongClickable is set above; this
            // handler marks the hold and starts the repeat timer.
            this.LongClick += CalcButton_LongClick;
        }

        /// <summary>
        /// Makes a hint view a square in the corner that matches type and strokes a transparent
        /// rounded rectangle in that corner's color. Negative layer insets push chosen sides of the
        /// rectangle past the square, so only the remaining sides show as a corner mark. pos picks
        /// which sides remain, so edge keys get a different mark shape.
        /// </summary>
        private void SetUpCorner(View view, InputType type, PositionType pos = PositionType.Centered) {
            // Outline stroke width, also used as the outline's margin from the key edge.
            int LineWidth = (int)SimpleCalcButton.dipToPixels(Context, 1.5f);
            Color matColor = Color.Black;
            // 12 dp square, converted to pixels like every other size here.
            var param = new RelativeLayout.LayoutParams((int)SimpleCalcButton.dipToPixels(Context, 12f), (int)SimpleCalcButton.dipToPixels(Context, 12f));
            switch(type) {
                case InputType.Pico:
                    param.AddRule(LayoutRules.AlignParentLeft);
                    param.AddRule(LayoutRules.AlignParentBottom);
                    param.LeftMargin = LineWidth;
                    param.BottomMargin = LineWidth;
                    // Pico reads the backing field and Letter reads the property, but both end at
                    // the App.KeyboardSettings color when nothing is set.
                    matColor = picoColor ?? App.KeyboardSettings.PicoColor;
                    break;
                case InputType.Letter:
                    param.AddRule(LayoutRules.AlignParentLeft);
                    param.AddRule(LayoutRules.AlignParentTop);
                    param.LeftMargin = LineWidth;
                    param.TopMargin = LineWidth;
                    matColor = LetterColor ?? App.KeyboardSettings.LetterColor;
                    break;
                case InputType.FuncUp:
                    param.AddRule(LayoutRules.AlignParentRight);
                    param.AddRule(LayoutRules.AlignParentTop);
                    param.RightMargin = LineWidth;
                    param.TopMargin = LineWidth;
                    matColor = App.KeyboardSettings.FuncUpColor;
                    break;
                case InputType.FuncDown:
                    param.AddRule(LayoutRules.AlignParentRight);
                    param.AddRule(LayoutRules.AlignParentBottom);
                    param.RightMargin = LineWidth;
                    param.BottomMargin = LineWidth;
                    matColor = App.KeyboardSettings.FuncDownColor;
                    break;
            }
            view.LayoutParameters = param;

            var gd = new GradientDrawable();
            gd.SetGradientType(GradientType.LinearGradient);
            gd.SetBounds(0, 0, 20, 20);
            gd.SetColor(Color.Transparent);
            gd.SetCornerRadius(((int)SimpleCalcButton.dipToPixels(Context, App.KeyboardSettings.CornerRadius)));
            gd.SetStroke(LineWidth, matColor);
            var layerDrawable = new LayerDrawable(new Drawable[] { gd });

            // Each inset of -(LineWidth + 5) pixels moves that side of the outline outward. For
            // Pico in the default case with a 3 px line, the insets are 0, -8, -8, 0: the top and
            // right sides are pushed out and the left and bottom sides remain, an L in the
            // bottom-left corner.
            switch(type) {
                case InputType.Pico:
                    // On left-edge keys the left side is pushed out as well, leaving only the
                    // bottom stroke; on bottom keys only the left stroke remains.
                    if(pos == PositionType.Left) {
                        layerDrawable.SetLayerInset(0, -1 * LineWidth - 5, -1 * LineWidth - 5, -1 * LineWidth - 5, 0);
                    } else if(pos == PositionType.Bottom || pos == PositionType.RightBottom) {
                        layerDrawable.SetLayerInset(0, 0, -1 * LineWidth - 5, -1 * LineWidth - 5, -1 * LineWidth - 5);
                    } else {
                        layerDrawable.SetLayerInset(0, 0, -1 * LineWidth - 5, -1 * LineWidth - 5, 0);
                    }
                    break;
                case InputType.Letter:
                    // The default keeps the left and top sides; on left-edge keys only the top
                    // side remains.
                    if(pos == PositionType.Left || pos == PositionType.LeftBottom) {
                        layerDrawable.SetLayerInset(0, -1 * LineWidth - 5, 0, -1 * LineWidth - 5, -1 * LineWidth - 5);
                    } else {
                        layerDrawable.SetLayerInset(0, 0, 0, -1 * LineWidth - 5, -1 * LineWidth - 5);
                    }
                    break;
                case InputType.FuncUp:
                    // The default keeps the top and right sides; on right-edge keys only the top
                    // side remains.
                    if(pos == PositionType.Right || pos == PositionType.RightBottom) {
                        layerDrawable.SetLayerInset(0, -1 * LineWidth - 5, 0, -1 * LineWidth - 5, -1 * LineWidth - 5);
                    } else {
                        layerDrawable.SetLayerInset(0, -1 * LineWidth - 5, 0, 0, -1 * LineWidth - 5);
                    }
                    break;
                case InputType.FuncDown:
                    // The default keeps the right and bottom sides; right-edge keys keep only the
                    // bottom side, and Bottom or LeftBottom keys keep only the right side.
                    if(pos == PositionType.Right) {
                        layerDrawable.SetLayerInset(0, -1 * LineWidth - 5, -1 * LineWidth - 5, -1 * LineWidth - 5, 0);
                    } else if(pos == PositionType.Bottom || pos == PositionType.LeftBottom) {
                        layerDrawable.SetLayerInset(0, -1 * LineWidth - 5, -1 * LineWidth - 5, 0, -1 * LineWidth - 5);
                    } else {
                        layerDrawable.SetLayerInset(0, -1 * LineWidth - 5, -1 * LineWidth - 5, 0, 0);
                    }
                    break;
            }

            // The pressed state draws a fully transparent outline, so the marks disappear while
            // the key is held down.
            var gd2 = new GradientDrawable();
            gd2.SetColor(Color.Transparent);
            gd2.SetCornerRadius(((int)SimpleCalcButton.dipToPixels(Context, App.KeyboardSettings.CornerRadius)));
            gd2.SetStroke(LineWidth, Color.Transparent);
            var layerDrawable2 = new LayerDrawable(new Drawable[] { gd2 });

            var StateF = new StateListDrawable();
            StateF.AddState(new int[] { Android.Resource.Attribute.StatePressed }, layerDrawable2);
            StateF.AddState(StateSet.WildCard.ToArray(), layerDrawable);
            view.SetBackgroundDrawable(StateF);
        }

        /// <summary>
        /// Sets the hold flag, which stops swipe handling on release. For repeatable keys it also
        /// starts the timer that calls PerformLongClick again after 300 ms, which comes back into
        /// this handler; the chain ends when OnTouchEvent clears Holded on Up.
        /// </summary>
        private void CalcButton_LongClick(object sender, View.LongClickEventArgs e) {
            Holded = true;
            if(LongRepeateble) {
                LongTimer.Start();
            }
        }

        /// <summary>
        /// Records the Down position, and on Up decides whether the gesture was a swipe. Control
        /// always goes on to base.OnTouchEvent, which drives normal click and long-click detection.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e) {
            switch(e.Action) {
                case MotionEventActions.Down:
                    start_m.X = e.GetX();
                    start_m.Y = e.GetY();
                    break;
                case MotionEventActions.Up:
                    if(!Holded) {
                        // A release inside the key's bounds is a plain tap and raises no drag
                        // event.
                        if(e.GetX() >= 0 && e.GetX() < Width && e.GetY() >= 0 && e.GetY() <= Height) {
                            Holded = false;
                        } else {
                            _Point end = new _Point(e.GetX(), e.GetY());
                            // The move must be more than 1.1 times the key's width horizontally or
                            // its height vertically. On a 100 px wide key, a release 120 px left
                            // of the touch-down qualifies.
                            if(Math.Abs(end.X - start_m.X) > Width * 1.1 || Math.Abs(end.Y - start_m.Y) > Height * 1.1) {
                                // Angle in degrees from -atan2(dx, dy), with screen y growing
                                // downward: straight down is 0, left 90, up 180 and right 270. For
                                // example, dx = -50 and dy = -50 give an atan2 of -135 degrees,
                                // negated to 135, which is up-left.
                                double Grad = (-Math.Atan2(end.X - start_m.X, end.Y - start_m.Y) / Math.PI * 180.0);
                                // Moves the negative half to 180..360, so every angle lies between
                                // 0 and 360.
                                if(Grad < 0) Grad = Grad + 360;
                                PositionType Pos = this.Position;
                                // Up-left is 105 to 165 degrees; on left-edge keys the range moves
                                // to 160 to 200, roughly straight up. Each of the four tests is
                                // independent, so an angle inside two ranges raises both events.
                                if((Grad > 105 && Grad < 165 && !(IsLeft(Pos)) ||
                                    (Grad > 160 && Grad < 200 && IsLeft(Pos)))) {
                                    PlaySoundEffect(SoundEffects.Click);
                                    DragLeftUp?.Invoke(this, null);
                                }
                                // Up-right is 195 to 255 on keys that are neither right nor
                                // bottom. Right-edge keys use 160 to 200 (straight up), bottom
                                // keys use 210 to 260, and right-bottom keys accept both 160 to
                                // 200 and 210 to 260.
                                if((Grad < 255 && Grad > 195 && !(IsRight(Pos)) && !(IsBottom(Pos)) ||
                                    (Grad < 200 && Grad > 160 && (IsRight(Pos)) && !(IsBottom(Pos)) ||
                                    (Grad < 260 && Grad > 210 && (IsBottom(Pos)) ||
                                    (Grad < 200 && Grad > 160 && IsRight(Pos) && IsBottom(Pos)))))) {
                                    PlaySoundEffect(SoundEffects.Click);
                                    DragRightUp?.Invoke(this, null);
                                }
                                // Down and to the left is about 15 to 75 degrees. On left-edge
                                // keys it becomes 345 to 15 degrees, roughly straight down, and
                                // on bottom keys it also covers 75 to 105, roughly straight left.
                                if((Grad > 15 && Grad < 75 && !(IsLeft(Pos)) ||
                                    ((Grad < 15 || Grad > 345) && IsLeft(Pos) ||
                                    (Grad < 105 && Grad > 75 && IsBottom(Pos))))) {
                                    PlaySoundEffect(SoundEffects.Click);
                                    DragLeftDown?.Invoke(this, null);
                                }
                                // Down-right is 285 to 345. Right-edge keys not on the bottom row
                                // use above 340 or below 20, roughly straight down; bottom keys
                                // widen it to above 260 or below 15, which also takes in straight
                                // right.
                                if((Grad < 345 && Grad > 285 && !(IsRight(Pos)) && !(IsBottom(Pos)) ||
                                    ((Grad > 340 || Grad < 20) && (IsRight(Pos) && !(IsBottom(Pos))) ||
                                    (Grad > 260 || Grad < 15) && (IsBottom(Pos))))) {
                                    PlaySoundEffect(SoundEffects.Click);
                                    DragRightDown?.Invoke(this, null);
                                }
                            }
                        }
                    }
                    // Cleared on every release, so a pending repeat timer finds no hold when it
                    // fires and the next gesture starts fresh.
                    Holded = false;
                    break;
                default:
                    break;
            }
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Left and LeftBottom count as left-edge keys; IsRight and IsBottom follow the same
        /// pattern, and together they choose the angle ranges in OnTouchEvent.
        /// </summary>
        static bool IsLeft(PositionType Pos) {
            if(Pos == PositionType.Left || Pos == PositionType.LeftBottom) {
                return true;
            }
            return false;
        }

        static bool IsRight(PositionType Pos) {
            if(Pos == PositionType.Right || Pos == PositionType.RightBottom) {
                return true;
            }
            return false;
        }

        static bool IsBottom(PositionType Pos) {
            if(Pos == PositionType.Bottom || Pos == PositionType.LeftBottom || Pos == PositionType.RightBottom) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The layout request is posted, so it runs after the current size change finishes rather
        /// than during it.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh) {
            base.OnSizeChanged(w, h, oldw, oldh);
            this.Post(new Java.Lang.Runnable(delegate () {
                this.RequestLayout();
            }));
        }

        #region Constructors
        /// <summary>
        /// Keys built without an explicit background color get red.
        /// </summary>
        public CalcButton(Context context) : base(context) {
            Initialize(Color.Red);
        }

        public CalcButton(Context context, Color BG) : base(context) {
            Initialize(BG);
        }

        public CalcButton(Context context, IAttributeSet attrs) : base(context, attrs) {
            Initialize(Color.Red);
        }

        public CalcButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
            Initialize(Color.Red);
        }
        #endregion

        #region Private fields
        private string mainFontFamily;
        private string funcUpFontFamily;

        private Color? letterColor;
        private Color? picoColor;
        private string textFuncUp;
        private string textFuncDown;
        private string letterText;
        private string engText;
        private string mainText;

        private float engFontSize;
        private float funcUpFontSize;
        private float letterFontSize;
        private float funcDownFontSize;
        private float mainFontSize;

        private string MainMargin;
        private string funcUpMargin;
        private string funcDownMargin;
        private string letterMargin;
        private string engMargin;

        private TypefaceStyle fontStyleFuncUp;
        private TypefaceStyle fontStyleFuncDown;
        private TypefaceStyle fontStyleMain;

        private string FontFamilyFuncUp;
        private string FontFamilyMain;
        private string FontFamilyFuncDown;

        PositionType position;

        /// <summary>
        /// Corner outlines: LBN bottom-left, LTN top-left, RTN top-right, RBN bottom-right. They
        /// are created in Initialize and attached only when hints are on.
        /// </summary>
        View LBN;
        View LTN;
        View RTN;
        View RBN;
        #endregion
    }
}

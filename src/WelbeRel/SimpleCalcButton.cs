/*
 * A calculator key built as a RelativeLayout holding one centred TextView. Initialize picks the
 * text colour, either the one given or one taken from App.KeyboardSettings by input type. It then
 * builds a state-list background and a colour state list. When pressed, the key shows a white fill
 * with a black outline and black text. Otherwise it shows the background colour with an outline
 * and text in the foreground colour. SetPressedState and SetNotPressedState switch between the two
 * looks from code, and all sizes are given in dip and converted with dipToPixels using the screen
 * density.
 */
using System;
using System.Linq;

using Android.Content;
using Android.Content.Res;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

using ElriRix;

namespace WelbeRel
{
    public class SimpleCalcButton : RelativeLayout
    {
        /// <summary>
        /// When _Text is non-null, the Text getter returns it instead of the last value assigned
        /// through Text.
        /// </summary>
        public string _Text;
        public InputType _Type;
        Color ForegroundColor = Color.White;
        TextView MainTextView;
        #region text
        /// <summary>
        /// Setting Text updates mText and the label but not _Text, so a non-null _Text still wins
        /// in the getter.
        /// </summary>
        public string Text {
            get {
                if (_Text == null)
                {
                    return mText;
                }
                return _Text;
            }
            set {
                mText = value;
                MainTextView.Text = value;
            }
        }
        string mText;
        #endregion
        /// <summary>
        /// This constructor and the two XML constructors use a green background and the default
        /// FuncUp input type, so their text colour comes from App.KeyboardSettings.FuncUpColor.
        /// </summary>
        public SimpleCalcButton(Context context) : base (context) //called by c#
        {
            Initialize(Color.Green);
        }

        public SimpleCalcButton (Context context, IAttributeSet attrs) : base(context, attrs) //called by XML
        {
            Initialize(Color.Green);
        }

        public SimpleCalcButton (Context context, IAttributeSet attrs, int defStyle) 
            : base (context, attrs, defStyle) //called by XML
        {
            Initialize(Color.Green);
        }

        public SimpleCalcButton(Context context, Color BackgroundColor, InputType type, Color? foregroundColor = null) : base(context) //called by c#
        {
            Initialize(BackgroundColor, type, foregroundColor);
        }

        /// <summary>
        /// Always reads App.KeyboardSettings, at least for CornerRadius, so it throws if a button
        /// is created before App.OnCreate has assigned them.
        /// </summary>
        void Initialize(Color BackgroundColor, InputType type = InputType.FuncUp, Color? foregroundColor = null)
        {
            if (foregroundColor == null)
            {
                // With no explicit colour, the input type picks one from the keyboard settings;
                // any type without a case falls back to black.
                switch (type)
                {
                    case InputType.Pico:
                        ForegroundColor = App.KeyboardSettings.PicoColor;
                        break;
                    case InputType.Letter:
                        ForegroundColor = App.KeyboardSettings.LetterColor;
                        break;
                    case InputType.FuncUp:
                        ForegroundColor = App.KeyboardSettings.FuncUpColor;
                        break;
                    case InputType.FuncDown:
                        ForegroundColor = App.KeyboardSettings.FuncDownColor;
                        break;
                    default:
                        ForegroundColor = Color.Black;
                        break;
                }
            } 
            else
            {
                ForegroundColor = foregroundColor ?? Color.Black;
            }

            MainTextView = new TextView(base.Context);
            Clickable = true;


            // mText is still null during construction, so the label starts empty until Text is
            // set.
            MainTextView.Text = mText;
            var layoutParams = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.CenterInParent);
            MainTextView.LayoutParameters = layoutParams;

            // Lower layer of the normal background: a fill in the background colour with a
            // transparent 2 dip stroke.
            GradientDrawable genericShape = new GradientDrawable();
            genericShape.SetColor((int)BackgroundColor);
            genericShape.SetCornerRadius((int)dipToPixels(Context, App.KeyboardSettings.CornerRadius));
            genericShape.SetStroke((int)dipToPixels(Context, 2), Color.Transparent);
            genericShape.SetBounds(10, 10, 10, 10);

            // Upper normal layer: a transparent fill with a 2 dip stroke in the foreground colour,
            // so the key shows an outline of that colour over the fill.
            GradientDrawable SelectedShape = new GradientDrawable();
            SelectedShape.SetColor((int)Color.Transparent);
            SelectedShape.SetCornerRadius((int)dipToPixels(Context, App.KeyboardSettings.CornerRadius));
            SelectedShape.SetStroke((int)dipToPixels(Context, 2), ForegroundColor);
            SelectedShape.SetBounds(10, 10, 10, 10);


            var holder = new LayerDrawable(new Drawable[] { genericShape, SelectedShape });

            // Pressed look: a white fill with a black stroke, covered by a transparent layer
            // carrying the same black stroke.
            GradientDrawable PressedShapeTop = new GradientDrawable();
            PressedShapeTop.SetColor((int)Color.White);
            PressedShapeTop.SetCornerRadius((int)dipToPixels(Context, App.KeyboardSettings.CornerRadius));
            PressedShapeTop.SetStroke((int)dipToPixels(Context, 2), Color.Black);

            GradientDrawable PressedShapeBottom = new GradientDrawable();
            PressedShapeBottom.SetColor((int)Color.Transparent);
            PressedShapeBottom.SetCornerRadius((int)dipToPixels(Context, App.KeyboardSettings.CornerRadius));
            PressedShapeBottom.SetStroke((int)dipToPixels(Context, 2), Color.Black);

            var holderPressed = new LayerDrawable(new Drawable[] { PressedShapeTop, PressedShapeBottom });

            // The pressed entry is added before the wildcard because a StateListDrawable uses the
            // first matching entry. In the reverse order the wildcard would match every state and
            // the pressed look would never appear.
            var states = new StateListDrawable();
            states.AddState(new int[] { Android.Resource.Attribute.StatePressed }, holderPressed);

            states.AddState(StateSet.WildCard.ToArray(), holder);

            this.SetBackgroundDrawable(states);
            

            // The same ordering rule applies to the text colour: the pressed state gives black,
            // and every other state gives the foreground colour.
            int[][] states2 = new int[][] {
                new int[] { Android.Resource.Attribute.StatePressed }, // pressed
                StateSet.WildCard.ToArray()
            };

            int[] colors = new int[] {
                Color.Black,
                ForegroundColor
            };
            ColorStateList myList = new ColorStateList(states2, colors);
            MainTextView.SetTextColor(myList);

            this.AddView(MainTextView);
        }
        #region helpers
        /// <summary>
        /// Converts dip to pixels by multiplying by the display density. For example, 2 dip on a
        /// density 2.0 screen gives 4.0, which callers cast to 4.
        /// </summary>
        public static float dipToPixels(Context context, float dipValue)
        {
            return dipValue * context.Resources.DisplayMetrics.Density;
        }
        #endregion
        /// <summary>
        /// Forces the pressed look from code by setting the background state and the text colour
        /// directly.
        /// </summary>
        public void SetPressedState()
        {
            Background.SetState(new int[] { Android.Resource.Attribute.StatePressed });
            MainTextView.SetTextColor(Color.Black);
        }

        public void SetNotPressedState()
        {
            // StateEnabled does not match the pressed entry, so the background falls through to
            // the wildcard layers and the text returns to the foreground colour.
            Background.SetState(new int[] { Android.Resource.Attribute.StateEnabled });
            MainTextView.SetTextColor(ForegroundColor);
        }
    }
}

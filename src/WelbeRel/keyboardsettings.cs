/*
 * Holds keyboard appearance settings whose defaults turn hints on, set a corner radius of zero, a
 * red pico color and a white letter color, and use yellow for both function corners.
 */
namespace WelbeRel {
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Util;
    using Android.Views;
    using Android.Views.Animations;
    using Android.Widget;
    using ElriRix.MyMath;
    using Java.Lang;

    public class keyboardsettings {
        public keyboardsettings() {
            CornerRadius = 0;
            PicoColor = Color.Red;
            LetterColor = Color.White;
            FuncUpColor = Color.Yellow;
            FuncDownColor = Color.Yellow;
        }

        public bool KeyBoardHints = true;
        public int CornerRadius;

        public Color PicoColor;
        public Color LetterColor;

        public Color FuncUpColor;
        public Color FuncDownColor;
    }
}

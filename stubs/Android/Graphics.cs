// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: colours, fonts and drawables; nothing is drawn.
using System.Globalization;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b, int a) : this((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255))
        {
        }

        public int ToArgb() => argb;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        // "#RRGGBB" or "#AARRGGBB".
        public static Color ParseColor(string colorString)
        {
            string hex = colorString.TrimStart('#');
            // Colour names such as "red" throw here, although Android's parseColor also accepts a
            // fixed set of names. The error is a System.ArgumentException rather than the Java
            // IllegalArgumentException that Mono.Android throws, so a catch clause written for one
            // misses the other.
            if (!colorString.StartsWith("#") || hex.Length != 6 && hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, null, out uint v))
            {
                throw new System.ArgumentException("Unknown color");
            }
            return new Color((int)(hex.Length == 6 ? v | 0xFF000000 : v));
        }

        public static implicit operator int(Color c) => c.argb;

        static Color Of(uint argb) => new Color((int)argb);

        public static Color Black => Of(0xFF000000);
        public static Color Blue => Of(0xFF0000FF);
        public static Color BlueViolet => Of(0xFF8A2BE2);
        public static Color DarkCyan => Of(0xFF008B8B);
        public static Color DarkGreen => Of(0xFF006400);
        public static Color DarkMagenta => Of(0xFF8B008B);
        public static Color DarkSlateGray => Of(0xFF2F4F4F);
        public static Color DodgerBlue => Of(0xFF1E90FF);
        public static Color ForestGreen => Of(0xFF228B22);
        public static Color Gray => Of(0xFF808080);
        public static Color Green => Of(0xFF008000);
        public static Color Red => Of(0xFFFF0000);
        public static Color Transparent => Of(0x00FFFFFF);
        public static Color White => Of(0xFFFFFFFF);
        public static Color Yellow => Of(0xFFFFFF00);
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public class Typeface : Java.Lang.Object
    {
        // As Android: the font must be among the app's assets.
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            try
            {
                mgr.Open(path).Dispose();
            }
            catch (Java.IO.IOException)
            {
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            }
            return new Typeface();
        }

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface();
    }

    public class Paint : Java.Lang.Object
    {
        // Text measuring everywhere: a character is this many times the text size wide.
        internal const float CharWidth = 0.6f;

        public float TextSize { get; set; } = 12;

        public Color Color { get; set; }

        public Typeface SetTypeface(Typeface typeface) => typeface;

        public void SetStyle(Style style)
        {
        }

        public float MeasureText(string text) => text.Length * TextSize * CharWidth;

        public class Style : Java.Lang.Object
        {
            public static Style Fill { get; } = new Style();
        }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
    }
}

namespace Android.Graphics.Drawables
{
    public enum GradientType { LinearGradient = 0 }

    public class Drawable : Java.Lang.Object
    {
        public virtual int Alpha { get; set; } = 255;

        /// <summary>
        /// This stub always returns true. Android's base Drawable returns false unless a subclass
        /// reports a visible change for the new state.
        /// </summary>
        public virtual bool SetState(int[] stateSet) => true;

        public void SetBounds(int left, int top, int right, int bottom)
        {
        }
    }

    public class GradientDrawable : Drawable
    {
        public void SetColor(int argb)
        {
        }

        public void SetCornerRadius(float radius)
        {
        }

        public void SetStroke(int width, int color)
        {
        }

        public void SetGradientType(GradientType gradient)
        {
        }
    }

    public class LayerDrawable : Drawable
    {
        public LayerDrawable(Drawable[] layers)
        {
        }

        public void SetLayerInset(int index, int l, int t, int r, int b)
        {
        }
    }

    public class StateListDrawable : Drawable
    {
        public void AddState(int[] stateSet, Drawable drawable)
        {
        }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Placeholder
    {
    }
}

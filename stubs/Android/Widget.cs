// Stand-in for Mono.Android's Android.Widget: plain working widgets and layouts written from the app's calls; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public enum LayoutRules
    {
        AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13
    }

    public enum ToastLength { Short = 0 }

    public class TextView : View
    {
        string text = "";
        Java.Lang.ICharSequence formatted;
        float size = 14 * StandIn.Host.Density;

        public TextView(Context context) : base(context)
        {
        }

        // What the view shows (the plain text of formatted text).
        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                formatted = null;
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => formatted;
            set
            {
                text = value?.ToString() ?? "";
                formatted = value;
            }
        }

        // In px; set in sp, as on Android.
        public virtual float TextSize
        {
            get => size;
            set => size = value * StandIn.Host.Density;
        }

        /// <summary>
        /// Ignores the unit and stores size as pixels, while Android converts it by the unit:
        /// SetTextSize(ComplexUnitType.Sp, 14) gives 14 px here, not 14 times the scaled density.
        /// </summary>
        public virtual void SetTextSize(ComplexUnitType unit, float size) => this.size = size;

        public virtual GravityFlags Gravity { get; set; }

        public virtual Typeface Typeface { get; private set; }

        public ColorStateList TextColors { get; private set; }

        public virtual void SetTextColor(Color color) => TextColors = new ColorStateList(new[] { new int[0] }, new int[] { color });

        public virtual void SetTextColor(ColorStateList colors) => TextColors = colors;

        /// <summary>
        /// The style argument is dropped and only tf is kept, whereas Android applies the style and
        /// picks or fakes a bold or italic face.
        /// </summary>
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

        // Text measuring: each character TextSize * Paint.CharWidth wide, lines wrapped to the room.
        internal override void MeasureContent(int w, int h, out int cw, out int ch)
        {
            int room = w >= 0 ? w - PadL - PadR : Free, lines = 0;
            float widest = 0;
            foreach (string line in text.Split('\n'))
            {
                float lw = line.Length * size * Paint.CharWidth;
                int n = room > 0 && lw > room ? (int)Math.Ceiling(lw / room) : 1;
                lines += n;
                widest = Math.Max(widest, n > 1 ? room : lw);
            }
            cw = (int)Math.Ceiling(widest) + PadL + PadR;
            ch = lines * (int)Math.Ceiling(size * 1.2f) + PadT + PadB;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Clickable = true;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public virtual Orientation Orientation { get; set; }

        internal override ViewGroup.LayoutParams DefaultParams() => new LayoutParams(Orientation == Orientation.Vertical ? LayoutParams.MatchParent : LayoutParams.WrapContent, LayoutParams.WrapContent);

        // Children one after another; the room left is shared by weight.
        internal override void MeasureContent(int w, int h, out int cw, out int ch)
        {
            bool v = Orientation == Orientation.Vertical;
            int iw = Inner(w, PadL + PadR), ih = Inner(h, PadT + PadB), room = v ? ih : iw, used = 0, cross = 0;
            float weights = 0;
            var weighted = new List<View>();
            foreach (var c in Children)
            {
                float wt = c.Gone || room < 0 ? 0 : (c.LayoutParameters as LayoutParams)?.Weight ?? 0;
                if (wt > 0)
                {
                    weights += wt;
                    weighted.Add(c);
                }
                if (c.Gone || wt > 0 && (v ? c.LayoutParameters.Height : c.LayoutParameters.Width) == 0)
                {
                    used += c.Gone ? 0 : v ? c.MarginV : c.MarginH;
                    continue;
                }
                MeasureChild(c, iw, ih);
                used += v ? c.MeasuredH + c.MarginV : c.MeasuredW + c.MarginH;
                cross = Math.Max(cross, v ? c.MeasuredW + c.MarginH : c.MeasuredH + c.MarginV);
            }
            int free = Math.Max(0, room - used);
            foreach (var c in weighted)
            {
                var p = c.LayoutParameters;
                int share = (int)(free * ((LayoutParams)p).Weight / weights);
                if (v)
                {
                    c.MeasureAs(Size(p.Width, Inner(iw, c.MarginH), FillW), (p.Height == 0 ? 0 : c.MeasuredH) + share, Inner(iw, c.MarginH), Inner(ih, c.MarginV));
                }
                else
                {
                    c.MeasureAs((p.Width == 0 ? 0 : c.MeasuredW) + share, Size(p.Height, Inner(ih, c.MarginV), FillH), Inner(iw, c.MarginH), Inner(ih, c.MarginV));
                }
                used += share;
                cross = Math.Max(cross, v ? c.MeasuredW + c.MarginH : c.MeasuredH + c.MarginV);
            }
            cw = (v ? cross : used) + PadL + PadR;
            ch = (v ? used : cross) + PadT + PadB;
        }

        internal override bool Arrange()
        {
            bool v = Orientation == Orientation.Vertical, changed = false;
            int pos = v ? PadT : PadL;
            foreach (var c in Children.ToArray())
            {
                if (c.Gone)
                {
                    continue;
                }
                changed |= v ? c.Layout(PadL + c.MarginL, pos + c.MarginT) : c.Layout(pos + c.MarginL, PadT + c.MarginT);
                pos += v ? c.MeasuredH + c.MarginV : c.MeasuredW + c.MarginH;
            }
            return changed;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public float Weight;
            /// <summary>
            /// Arrange never reads this, so each child sits at the start of the cross axis; Android
            /// places a child on that axis by this gravity.
            /// </summary>
            public GravityFlags Gravity;

            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        // Children placed by their rules: parent edges or centre.
        internal override bool Arrange()
        {
            bool changed = false;
            foreach (var c in Children.ToArray())
            {
                if (c.Gone)
                {
                    continue;
                }
                int x = PadL + c.MarginL, y = PadT + c.MarginT;
                if (c.LayoutParameters is LayoutParams p)
                {
                    if (p.Has(LayoutRules.AlignParentRight))
                    {
                        x = Width - PadR - p.RightMargin - c.MeasuredW;
                    }
                    else if (p.Has(LayoutRules.CenterInParent))
                    {
                        x = (Width - c.MeasuredW) / 2;
                    }
                    if (p.Has(LayoutRules.AlignParentBottom))
                    {
                        y = Height - PadB - p.BottomMargin - c.MeasuredH;
                    }
                    else if (p.Has(LayoutRules.CenterInParent))
                    {
                        y = (Height - c.MeasuredH) / 2;
                    }
                }
                changed |= c.Layout(x, y);
            }
            return changed;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            internal readonly HashSet<LayoutRules> Rules = new HashSet<LayoutRules>();

            public LayoutParams(int w, int h) : base(w, h)
            {
            }

            /// <summary>
            /// Every rule is kept, but Arrange acts only on AlignParentRight, AlignParentBottom and
            /// CenterInParent. The top-left corner is already where a child goes, so
            /// AlignParentLeft and AlignParentTop change nothing.
            /// </summary>
            public virtual void AddRule(LayoutRules verb) => Rules.Add(verb);

            internal bool Has(LayoutRules rule) => Rules.Contains(rule);
        }
    }

    public class GridLayout : ViewGroup
    {
        readonly List<(View View, int X, int Y)> cells = new List<(View, int, int)>();

        public GridLayout(Context context) : base(context)
        {
        }

        public virtual int ColumnCount { get; set; }

        public virtual int RowCount { get; set; }

        public static Spec InvokeSpec(int start) => new Spec { Start = start };

        public static Spec InvokeSpec(int start, int size) => new Spec { Start = start, Size = size };

        /// <summary>
        /// The weight is dropped, so a row or column given one does not stretch into spare room as
        /// it would on Android.
        /// </summary>
        public static Spec InvokeSpec(int start, float weight) => new Spec { Start = start };

        internal override ViewGroup.LayoutParams DefaultParams() => new LayoutParams();

        // Each column as wide as its widest cell, each row as high as its highest; a spanning
        // cell widens its columns evenly. Cells without a spec follow row by row.
        internal override void MeasureContent(int w, int h, out int cw, out int ch)
        {
            int iw = Inner(w, PadL + PadR), ih = Inner(h, PadT + PadB), r = 0, col = 0;
            var placed = new List<(View V, int R, int C, int Rs, int Cs)>();
            foreach (var v in Children)
            {
                if (v.Gone)
                {
                    continue;
                }
                var p = v.LayoutParameters as LayoutParams;
                Spec rs = p?.RowSpec ?? new Spec(), cs = p?.ColumnSpec ?? new Spec();
                if (rs.Start != Spec.Undefined && rs.Start != r)
                {
                    r = rs.Start;
                    col = 0;
                }
                if (cs.Start == Spec.Undefined && ColumnCount > 0 && col + cs.Size > ColumnCount)
                {
                    r++;
                    col = 0;
                }
                col = cs.Start != Spec.Undefined ? cs.Start : col;
                placed.Add((v, r, col, rs.Size, cs.Size));
                col += cs.Size;
                MeasureChild(v, iw, ih);
            }
            var cols = new int[Math.Max(ColumnCount, placed.Select(c => c.C + c.Cs).DefaultIfEmpty().Max())];
            var rows = new int[Math.Max(RowCount, placed.Select(c => c.R + c.Rs).DefaultIfEmpty().Max())];
            foreach (bool single in new[] { true, false })
            {
                foreach (var c in placed)
                {
                    if ((c.Cs == 1) == single)
                    {
                        Widen(cols, c.C, c.Cs, c.V.MeasuredW + c.V.MarginH);
                    }
                    if ((c.Rs == 1) == single)
                    {
                        Widen(rows, c.R, c.Rs, c.V.MeasuredH + c.V.MarginV);
                    }
                }
            }
            cells.Clear();
            foreach (var c in placed)
            {
                cells.Add((c.V, Sum(cols, c.C), Sum(rows, c.R)));
            }
            cw = Sum(cols, cols.Length) + PadL + PadR;
            ch = Sum(rows, rows.Length) + PadT + PadB;
        }

        static void Widen(int[] lines, int start, int span, int need)
        {
            int have = 0;
            for (int i = start; i < start + span; i++)
            {
                have += lines[i];
            }
            for (int i = start; i < start + span && need > have; i++)
            {
                lines[i] += (need - have) / span + (i == start + span - 1 ? (need - have) % span : 0);
            }
        }

        static int Sum(int[] lines, int count)
        {
            int s = 0;
            for (int i = 0; i < count; i++)
            {
                s += lines[i];
            }
            return s;
        }

        internal override bool Arrange()
        {
            bool changed = false;
            foreach (var c in cells.ToArray())
            {
                if (c.View.Parent == this)
                {
                    changed |= c.View.Layout(PadL + c.X + c.View.MarginL, PadT + c.Y + c.View.MarginT);
                }
            }
            return changed;
        }

        public class Spec : Java.Lang.Object
        {
            internal const int Undefined = int.MinValue;
            internal int Start = Undefined, Size = 1;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public Spec ColumnSpec = new Spec();
            public Spec RowSpec = new Spec();

            public LayoutParams() : base(WrapContent, WrapContent)
            {
            }

            /// <summary>
            /// Empty: the cell's gravity is ignored, where Android uses it to align or stretch the
            /// view within its cell.
            /// </summary>
            public void SetGravity(GravityFlags gravity)
            {
            }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        internal override ViewGroup.LayoutParams DefaultParams() => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

        // As Android's scroll views: kept within the child, 0 when the child fits.
        internal void ScrollClamped(int x, int y)
        {
            var c = GetChildAt(0);
            if (c != null)
            {
                base.ScrollTo(Clamp(x, Width - PadL - PadR, c.Width), Clamp(y, Height - PadT - PadB, c.Height));
            }
        }

        static int Clamp(int n, int my, int child) => my >= child || n < 0 ? 0 : my + n > child ? child - my : n;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class ScrollView : FrameLayout
    {
        bool toEnd;

        public ScrollView(Context context) : base(context)
        {
        }

        // Scrolls to the end now and again after the next layout, as the app posts it to run after one.
        public bool FullScroll(FocusSearchDirection direction)
        {
            // direction is not read: even Up scrolls to the bottom, whereas Android's FullScroll
            // goes to the top for Up.
            toEnd = true;
            ScrollTo(ScrollX, int.MaxValue / 2);
            return true;
        }

        public override void ScrollTo(int x, int y) => ScrollClamped(x, y);

        internal override void MeasureContent(int w, int h, out int cw, out int ch) => base.MeasureContent(w, Free, out cw, out ch);

        internal override bool Arrange()
        {
            bool changed = base.Arrange();
            ScrollTo(ScrollX, toEnd ? int.MaxValue / 2 : ScrollY);
            toEnd = false;
            return changed;
        }
    }

    // Rows come from the adapter when it is set; the list scrolls as a ScrollView does.
    public class ListView : ScrollView
    {
        BaseAdapter adapter;

        public ListView(Context context) : base(context)
        {
        }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                var rows = new LinearLayout(Context) { Orientation = Orientation.Vertical };
                // Every row is built at once with a null convertView and then kept, while
                // Android's ListView asks the adapter only for the rows on screen and recycles old
                // ones. The adapter is not observed, so changes to its data show only when Adapter
                // is set again.
                for (int i = 0; i < adapter.Count; i++)
                    rows.AddView(adapter.GetView(i, null, rows));
                RemoveAllViews();
                AddView(rows);
            }
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public override void ScrollTo(int x, int y) => ScrollClamped(x, y);

        internal override void MeasureContent(int w, int h, out int cw, out int ch) => base.MeasureContent(Free, h, out cw, out ch);

        internal override bool Arrange()
        {
            bool changed = base.Arrange();
            ScrollTo(ScrollX, ScrollY);
            return changed;
        }
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        /// <summary>
        /// duration is ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        /// <summary>
        /// Empty: the toast is not placed by gravity or offsets as it would be on Android.
        /// </summary>
        public virtual void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        /// <summary>
        /// Nothing is drawn: the text is added to a list on the host instead of being shown for a
        /// while as on Android.
        /// </summary>
        public virtual void Show() => StandIn.Host.Toasts.Add(text);
    }

    public class PopupMenu : Java.Lang.Object
    {
        readonly MenuBuilder menu = new MenuBuilder();

        /// <summary>
        /// context and anchor are dropped, whereas Android shows the popup beside the anchor view.
        /// </summary>
        public PopupMenu(Context context, View anchor)
        {
        }

        public void Inflate(int menuRes) => StandIn.Inflater.Menu(menuRes, menu);

        // On screen until an item is chosen, which MenuItemClick hears of.
        public void Show() => StandIn.Host.ShowMenu(menu, item =>
        {
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(item));
            return MenuItemClick != null;
        });

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public class MenuItemClickEventArgs : EventArgs
        {
            internal MenuItemClickEventArgs(IMenuItem item)
            {
                Item = item;
            }

            public IMenuItem Item { get; }
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }
}

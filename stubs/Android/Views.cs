// Stand-in for Mono.Android's Android.Views: a real view tree with touch dispatch, menus and a simple layout pass; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    [Flags]
    public enum GravityFlags { CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Fill = 119 }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum TextAlignment { TextStart = 2, Center = 4 }

    public enum FocusSearchDirection { Down = 130 }

    public enum SoundEffects { Click = 0 }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }

    public enum StatusBarVisibility { Hidden = 1 }

    [Flags]
    public enum SoftInput { StateAlwaysVisible = 5 }

    public interface IViewParent
    {
    }

    public interface IMenuItemOnMenuItemClickListener
    {
        bool OnMenuItemClick(IMenuItem item);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Drawable Icon { get; }
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
    }

    public interface IMenu
    {
        IMenuItem Add(string title);
        IMenuItem GetItem(int index);
    }

    public interface IContextMenu : IMenu
    {
    }

    // A menu (toolbar, popup or context menu) with its items in Android's order.
    internal class MenuBuilder : Java.Lang.Object, IContextMenu
    {
        internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();

        public IMenuItem Add(string title) => Insert(title);

        public IMenuItem GetItem(int index) => Items[index];

        internal MenuItemImpl Insert(string title)
        {
            var item = new MenuItemImpl { Title = title };
            Items.Add(item);
            return item;
        }
    }

    internal class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        internal string Title;
        internal bool Enabled = true;
        IMenuItemOnMenuItemClickListener listener;

        public int ItemId { get; internal set; }

        public Drawable Icon { get; internal set; }

        public IMenuItem SetEnabled(bool enabled)
        {
            Enabled = enabled;
            return this;
        }

        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
        {
            listener = menuItemClickListener;
            return this;
        }

        // Choosing the item: runs its listener; false when disabled or not handled.
        internal bool Invoke() => Enabled && listener != null && listener.OnMenuItemClick(this);
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;

        MotionEvent(MotionEventActions action, float x, float y, float rawX, float rawY)
        {
            Action = action;
            this.x = x;
            this.y = y;
            RawX = rawX;
            RawY = rawY;
        }

        public MotionEventActions Action { get; }

        public float RawX { get; }

        public float RawY { get; }

        public float GetX() => x;

        public float GetY() => y;

        // x and y are screen coordinates, as the device sends them to the activity.
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y, x, y);

        internal MotionEvent At(float localX, float localY) => new MotionEvent(Action, localX, localY, RawX, RawY);
    }

    public class View : Java.Lang.Object
    {
        internal const int Free = -1;
        internal int Left, Top, MeasuredW, MeasuredH, PadL, PadT, PadR, PadB, MinW, MinH;
        internal bool ContextMenuRegistered, ClipChildren = true, FillW, FillH;
        // The view that took the last Down, which a long press acts on.
        internal static View Held;
        int width, height;
        bool pressed, longDone;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; }

        public int Width => width;

        public int Height => height;

        public int ScrollX { get; private set; }

        public int ScrollY { get; private set; }

        /// <summary>
        /// X is simply Left here, as this stub has no translation; Android's X adds TranslationX to
        /// the left edge.
        /// </summary>
        public virtual float X => Left;

        public virtual ViewStates Visibility { get; set; }

        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

        public IViewParent Parent { get; internal set; }

        public Drawable Background { get; private set; }

        public virtual bool Clickable { get; set; }

        public virtual bool LongClickable { get; set; }

        public virtual TextAlignment TextAlignment { get; set; }

        public virtual StatusBarVisibility SystemUiVisibility { get; set; }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public class LongClickEventArgs : EventArgs
        {
        }

        public class LayoutChangeEventArgs : EventArgs
        {
        }

        /// <summary>
        /// The colour is dropped: the background becomes a plain Drawable, where Android installs a
        /// ColorDrawable of that colour.
        /// </summary>
        public virtual void SetBackgroundColor(Color color) => Background = new Drawable();

        public virtual void SetBackgroundDrawable(Drawable background) => Background = background;

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PadL = left;
            PadT = top;
            PadR = right;
            PadB = bottom;
        }

        public virtual void SetMinimumWidth(int minWidth) => MinW = minWidth;

        public virtual void SetMinimumHeight(int minHeight) => MinH = minHeight;

        public virtual void SetZ(float z)
        {
        }

        public bool Post(Java.Lang.IRunnable action)
        {
            StandIn.Host.Post(action.Run);
            return true;
        }

        // The host lays the window out whenever the UI thread is idle.
        public virtual void RequestLayout()
        {
        }

        public virtual void Invalidate()
        {
        }

        /// <summary>
        /// Always true here, and no focus moves; Android returns false when the view cannot take
        /// focus, for example when it is not focusable.
        /// </summary>
        public bool RequestFocus() => true;

        public void GetLocationOnScreen(int[] location)
        {
            // Only positions and parent scroll offsets count here; Android also applies each
            // view's translation and other transforms, and the window's place on the screen.
            location[0] = location[1] = 0;
            for (View v = this; v != null; v = v.Parent as View)
            {
                location[0] += v.Left - ((v.Parent as View)?.ScrollX ?? 0);
                location[1] += v.Top - ((v.Parent as View)?.ScrollY ?? 0);
            }
        }

        public void GetLocationInWindow(int[] location) => GetLocationOnScreen(location);

        public void GetHitRect(Rect outRect)
        {
            outRect.Left = Left;
            outRect.Top = Top;
            outRect.Right = Left + width;
            outRect.Bottom = Top + height;
        }

        public virtual bool CallOnClick()
        {
            if (Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        // As Android: the LongClick handlers, else the context menu of a view registered for one.
        public virtual bool PerformLongClick()
        {
            bool handled = LongClick != null;
            LongClick?.Invoke(this, new LongClickEventArgs());
            if (!handled && ContextMenuRegistered)
            {
                var menu = new MenuBuilder();
                OnCreateContextMenu(menu);
                if (menu.Items.Count > 0)
                {
                    StandIn.Host.ShowMenu(menu, item => ((MenuItemImpl)item).Invoke());
                    handled = true;
                }
            }
            longDone |= handled && pressed;
            return handled;
        }

        public virtual void PlaySoundEffect(SoundEffects soundConstant)
        {
        }

        public virtual void ScrollTo(int x, int y)
        {
            int ox = ScrollX, oy = ScrollY;
            if (x != ox || y != oy)
            {
                ScrollX = x;
                ScrollY = y;
                OnScrollChanged(x, y, ox, oy);
            }
        }

        public View FindViewById(int id) => Find(id);

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        /// <summary>
        /// An Id of 0 never matches, since 0 is the default Id in this stub; Android's default is
        /// View.NO_ID (-1), and a lookup of NO_ID finds nothing there.
        /// </summary>
        internal virtual View Find(int id) => id != 0 && Id == id ? this : null;

        public virtual bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);

        // A tap clicks when the finger goes up inside the view and no long press was taken.
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!(Clickable || LongClickable || ContextMenuRegistered || Click != null || LongClick != null))
            {
                return false;
            }
            bool inside = e.GetX() >= 0 && e.GetX() < width && e.GetY() >= 0 && e.GetY() < height;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    pressed = true;
                    longDone = false;
                    Held = this;
                    break;
                case MotionEventActions.Move:
                    // Leaving the bounds by even one pixel cancels the press here, where Android
                    // keeps the press while the finger stays within a touch-slop margin around the
                    // view.
                    pressed &= inside;
                    break;
                case MotionEventActions.Up:
                    if (pressed && inside && !longDone)
                    {
                        CallOnClick();
                    }
                    pressed = false;
                    break;
            }
            return true;
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
        }

        protected virtual void OnCreateContextMenu(IContextMenu menu)
        {
        }

        // ---- Layout: sizes from the layout params, wrap sizes from text and children. ----

        internal ViewGroup.MarginLayoutParams Margins => LayoutParameters as ViewGroup.MarginLayoutParams;

        internal int MarginL => Margins?.LeftMargin ?? 0;

        internal int MarginT => Margins?.TopMargin ?? 0;

        internal int MarginH => Margins == null ? 0 : Margins.LeftMargin + Margins.RightMargin;

        internal int MarginV => Margins == null ? 0 : Margins.TopMargin + Margins.BottomMargin;

        internal bool Gone => Visibility == ViewStates.Gone;

        // Lays out the tree of root on a width x height screen; true when a size changed or a
        // LayoutChange handler ran, so the host runs another pass.
        internal static bool LayoutPass(View root, int width, int height)
        {
            root.MeasureAs(width, height, width, height);
            return root.Layout(0, 0);
        }

        // Measures for a room of w x h px (Free: unlimited, as inside a scroll view). MatchParent
        // fills the room when it is the parent's own size (fill), else it only limits, as Android's AT_MOST.
        internal void Measure(int w, int h, bool fillW, bool fillH)
        {
            var p = LayoutParameters;
            MeasureAs(Size(p?.Width ?? ViewGroup.LayoutParams.MatchParent, w, fillW), Size(p?.Height ?? ViewGroup.LayoutParams.MatchParent, h, fillH), w, h);
        }

        internal static int Size(int spec, int room, bool fill) => spec >= 0 ? spec : spec == ViewGroup.LayoutParams.MatchParent && fill && room >= 0 ? room : Free;

        // w, h: the exact size, or Free to wrap the content within the room.
        internal void MeasureAs(int w, int h, int roomW, int roomH)
        {
            FillW = w >= 0;
            FillH = h >= 0;
            MeasureContent(w >= 0 ? w : roomW, h >= 0 ? h : roomH, out int cw, out int ch);
            MeasuredW = w >= 0 ? w : Fit(Math.Max(cw, MinW), roomW);
            MeasuredH = h >= 0 ? h : Fit(Math.Max(ch, MinH), roomH);
        }

        static int Fit(int size, int room) => room >= 0 ? Math.Min(size, room) : size;

        internal virtual void MeasureContent(int w, int h, out int cw, out int ch)
        {
            cw = PadL + PadR;
            ch = PadT + PadB;
        }

        internal bool Layout(int l, int t)
        {
            int ow = width, oh = height;
            bool moved = l != Left || t != Top || ow != MeasuredW || oh != MeasuredH, changed = false;
            Left = l;
            Top = t;
            width = MeasuredW;
            height = MeasuredH;
            if (ow != width || oh != height)
            {
                OnSizeChanged(width, height, ow, oh);
                changed = true;
            }
            changed |= Arrange();
            if (moved && LayoutChange != null)
            {
                LayoutChange(this, new LayoutChangeEventArgs());
                changed = true;
            }
            return changed;
        }

        internal virtual bool Arrange() => false;

        // ---- What the device does: a finger on the screen, through the activity's DispatchTouchEvent. ----

        internal static void Tap(View v) => Gesture(v, 0, 0, false);

        internal static void LongPress(View v) => Gesture(v, 0, 0, true);

        // From the centre of v by (dx, dy) px, e.g. up-left is (-1.5 w, -1.5 h).
        internal static void Swipe(View v, float dx, float dy) => Gesture(v, dx, dy, false);

        static void Gesture(View v, float dx, float dy, bool longPress)
        {
            View root = v;
            while (root.Parent is View p)
            {
                root = p;
            }
            if (root.width == 0)
            {
                LayoutPass(root, StandIn.Host.ScreenWidth, StandIn.Host.ScreenHeight);
            }
            var activity = root.Context as Android.App.Activity;
            Func<MotionEvent, bool> send = activity != null && activity.Window.DecorView == root ? activity.DispatchTouchEvent : root.DispatchTouchEvent;
            var at = new int[2];
            v.GetLocationOnScreen(at);
            float x = at[0] + v.width / 2f, y = at[1] + v.height / 2f;
            Held = null;
            send(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
            var held = Held;
            if (longPress && held != null && (held.LongClickable || held.LongClick != null || held.ContextMenuRegistered))
            {
                held.PerformLongClick();
            }
            if (dx != 0 || dy != 0)
            {
                send(MotionEvent.Obtain(0, 0, MotionEventActions.Move, x + dx / 2, y + dy / 2, 0));
                send(MotionEvent.Obtain(0, 0, MotionEventActions.Move, x + dx, y + dy, 0));
            }
            send(MotionEvent.Obtain(0, 0, MotionEventActions.Up, x + dx, y + dy, 0));
        }

        // On screen: visible up the tree, of some size, inside every clipping parent and the screen.
        // A tree that was never laid out (a dialog's view) only needs to be visible.
        internal bool Shown()
        {
            var a = new int[2];
            GetLocationOnScreen(a);
            int l = a[0], t = a[1], r = l + width, b = t + height;
            View root = this;
            for (View v = this; v != null; v = v.Parent as View)
            {
                if (v.Visibility != ViewStates.Visible)
                {
                    return false;
                }
                if (v != this && v.ClipChildren)
                {
                    v.GetLocationOnScreen(a);
                    l = Math.Max(l, a[0]);
                    t = Math.Max(t, a[1]);
                    r = Math.Min(r, a[0] + v.width);
                    b = Math.Min(b, a[1] + v.height);
                }
                root = v;
            }
            return root.width == 0 || Math.Min(r, StandIn.Host.ScreenWidth) > Math.Max(l, 0) && Math.Min(b, StandIn.Host.ScreenHeight) > Math.Max(t, 0);
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();
        View target;

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context)
        {
        }

        public int ChildCount => Children.Count;

        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index) => Attach(child, index, child.LayoutParameters ?? DefaultParams());

        public virtual void AddView(View child, LayoutParams @params) => Attach(child, -1, @params);

        void Attach(View child, int index, LayoutParams p)
        {
            if (child.Parent != null)
            {
                // Android throws Java.Lang.IllegalStateException with this message; this stub
                // throws InvalidOperationException, so a catch written for the Java type would not
                // match.
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.LayoutParameters = p;
            child.Parent = this;
            Children.Insert(index < 0 ? Children.Count : index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (Children.Remove(view))
            {
                Detach(view);
            }
        }

        public virtual void RemoveViewAt(int index)
        {
            var v = Children[index];
            Children.RemoveAt(index);
            Detach(v);
        }

        public virtual void RemoveAllViews()
        {
            foreach (var v in Children.ToArray())
            {
                RemoveView(v);
            }
        }

        void Detach(View v)
        {
            v.Parent = null;
            if (target == v)
            {
                target = null;
            }
        }

        public virtual void SetClipChildren(bool clipChildren) => ClipChildren = clipChildren;

        /// <summary>
        /// Ignored here: Shown clips a child to the parent's full bounds, where Android by default
        /// clips children to the area inside the padding.
        /// </summary>
        public virtual void SetClipToPadding(bool clipToPadding)
        {
        }

        // The params a child gets when added without any (and from its layout XML).
        internal virtual LayoutParams DefaultParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override View Find(int id)
        {
            if (base.Find(id) != null)
            {
                return this;
            }
            foreach (var c in Children)
            {
                var v = c.Find(id);
                if (v != null)
                {
                    return v;
                }
            }
            return null;
        }

        // A Down goes to the topmost visible child under the finger; the rest of the gesture
        // follows it, so a swipe ends on the view it started on.
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // This dispatch has no onInterceptTouchEvent step, so a group never takes over a
            // gesture from the child that took the Down, as Android lets a parent do.
            float x = e.GetX() + ScrollX, y = e.GetY() + ScrollY;
            if (e.Action == MotionEventActions.Down)
            {
                target = null;
                for (int i = Children.Count - 1; i >= 0; i--)
                {
                    var c = Children[i];
                    if (c.Visibility == ViewStates.Visible && x >= c.Left && x < c.Left + c.Width && y >= c.Top && y < c.Top + c.Height
                        && c.DispatchTouchEvent(e.At(x - c.Left, y - c.Top)))
                    {
                        target = c;
                        return true;
                    }
                }
                return base.DispatchTouchEvent(e);
            }
            var t = target;
            if (e.Action == MotionEventActions.Up)
            {
                target = null;
            }
            return t != null ? t.DispatchTouchEvent(e.At(x - t.Left, y - t.Top)) : base.DispatchTouchEvent(e);
        }

        internal static int Inner(int size, int pad) => size < 0 ? Free : Math.Max(0, size - pad);

        internal void MeasureChild(View c, int w, int h) => c.Measure(Inner(w, c.MarginH), Inner(h, c.MarginV), FillW, FillH);

        // By default children are stacked at the top-left corner, as in a FrameLayout.
        internal override void MeasureContent(int w, int h, out int cw, out int ch)
        {
            int iw = Inner(w, PadL + PadR), ih = Inner(h, PadT + PadB);
            cw = ch = 0;
            foreach (var c in Children)
            {
                if (!c.Gone)
                {
                    MeasureChild(c, iw, ih);
                    cw = Math.Max(cw, c.MeasuredW + c.MarginH);
                    ch = Math.Max(ch, c.MeasuredH + c.MarginV);
                }
            }
            cw += PadL + PadR;
            ch += PadT + PadB;
        }

        internal override bool Arrange()
        {
            bool changed = false;
            foreach (var c in Children.ToArray())
            {
                if (!c.Gone)
                {
                    changed |= c.Layout(PadL + c.MarginL, PadT + c.MarginT);
                }
            }
            return changed;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public int Width;
            public int Height;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public int LeftMargin;
            public int TopMargin;
            public int RightMargin;
            public int BottomMargin;

            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new FrameLayout(context);
        }

        public View DecorView { get; }

        /// <summary>
        /// Flags are ignored in this stub; Android applies them to the window, for instance hiding
        /// the status bar for Fullscreen.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags)
        {
        }

        public void SetStatusBarColor(Color color)
        {
        }

        public virtual void SetSoftInputMode(SoftInput mode)
        {
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    // The fixed phone screen.
    public class Display : Java.Lang.Object
    {
        public int Width => StandIn.Host.ScreenWidth;
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>
        /// attachToRoot is not passed on, so the call acts the same whatever its value; in Android,
        /// false keeps the inflated view out of root, and true returns root itself rather than the
        /// inflated view.
        /// </summary>
        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot) => StandIn.Inflater.Layout(context, resource, root);
    }
}

namespace Android.Views.Animations
{
    public class Placeholder
    {
    }
}

namespace Android.Views.InputMethods
{
    public class Placeholder
    {
    }
}

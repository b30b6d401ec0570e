// Stand-in for the Android Support v4 ViewPager/PagerAdapter and the v7 Toolbar: working views over the stand-in Android.Views.
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.View
{
    // Holds the page at CurrentItem, made and dropped by the adapter.
    public class ViewPager : ViewGroup
    {
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
        PagerAdapter adapter;
        /// <summary>
        /// Only the page at CurrentItem is instantiated here; Android's ViewPager also keeps
        /// neighbouring pages alive, one on each side by default.
        /// </summary>
        Java.Lang.Object page;
        int current;

        public ViewPager(Context context) : base(context)
        {
        }

        public virtual PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                Drop();
                adapter = value;
                current = 0;
                Show();
            }
        }

        public virtual int CurrentItem
        {
            get => current;
            set
            {
                int item = adapter == null ? 0 : System.Math.Max(0, System.Math.Min(value, adapter.Count - 1));
                if (adapter == null || item == current)
                {
                    return;
                }
                Drop();
                current = item;
                Show();
                foreach (var l in listeners.ToArray())
                {
                    l.OnPageSelected(item);
                }
            }
        }

        public virtual void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);

        void Drop()
        {
            if (page != null)
            {
                adapter.DestroyItem(this, current, page);
                page = null;
            }
        }

        void Show()
        {
            if (adapter != null && adapter.Count > 0)
            {
                page = adapter.InstantiateItem(this, current);
            }
        }

        internal override ViewGroup.LayoutParams DefaultParams() => new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        public interface IOnPageChangeListener
        {
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageScrollStateChanged(int state);

            void OnPageSelected(int position);
        }
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new System.NotSupportedException("Required method instantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new System.NotSupportedException("Required method destroyItem was not overridden");
    }
}

namespace Android.Support.V7.Widget
{
    // An app bar: its menu's items are what the device lists and chooses from.
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
            MinH = (int)(56 * StandIn.Host.Density);
        }

        public IMenu Menu { get; } = new MenuBuilder();

        public void InflateMenu(int resId) => StandIn.Inflater.Menu(resId, (MenuBuilder)Menu);

        /// <summary>
        /// The colour is ignored in this stub, where Android's Toolbar applies it to the title
        /// text.
        /// </summary>
        public void SetTitleTextColor(int color)
        {
        }
    }
}

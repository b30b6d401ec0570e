/*
 * Scroll containers that report their scroll offset and any non-zero size change through events,
 * plus a text view that carries a grid cell's row and column. Each override raises its event
 * before passing the call on to the base class, so subscribers see the new values as they arrive.
 */
using Android.Webkit;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Graphics;
using Android.Content.Res;
using Android.Support.V4.View;
using Android.Views;
using Android.Database.Sqlite;

namespace ElriRix
{
	/// <summary>
	/// Carries the new horizontal and vertical scroll offsets, which are read-only once built.
	/// </summary>
	public class ScrollEventArgs
	{
		private int _x;
		private int _y;

		public int x { get { return _x; } }
		public int y { get { return _y; } }

		public ScrollEventArgs(int __x, int __y)
		{
			_x = __x;
			_y = __y;
		}
	}
	public class MatScrollView : ScrollView
	{
		public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);
		public event ScrollEventHandler Scrolling;

		public delegate void SizeChangedEventHandler(object sender, int w, int h);
		public event SizeChangedEventHandler SizeChangedEvent;

		public MatScrollView(Context context) : base(context) { }

        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            // Only the new left and top offsets are passed on; the old ones are dropped.
            Scrolling?.Invoke(this, new ScrollEventArgs(l, t));
            base.OnScrollChanged(l, t, oldl, oldt);
        }

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			// A zero height is not reported, so handlers never receive a collapsed size.
			if (h != 0)
				SizeChangedEvent?.Invoke(this, w, h);

			base.OnSizeChanged(w, h, oldw, oldh);
		}
	}

	class MatHorizontalScrollView : HorizontalScrollView
	{
		public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);
		public event ScrollEventHandler Scrolling;

		public delegate void SizeChangedEventHandler(object sender, int w, int h);
		public event SizeChangedEventHandler SizeChangedEvent;

		public MatHorizontalScrollView(Context context) : base(context) { }

		protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
			Scrolling?.Invoke(this, new ScrollEventArgs(l,t));
            base.OnScrollChanged(l, t, oldl, oldt);
        }

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			if (h != 0)
				SizeChangedEvent?.Invoke(this, w, h);

			base.OnSizeChanged(w, h, oldw, oldh);
		}
	}

	public class GridTextView:TextView
	{
		/// <summary>
		/// Public fields that the creator sets to tag the text view with its cell position.
		/// </summary>
		public int row, column;
		public GridTextView(Context context):base(context) { }
	}
}

/*
 * A text view that reports where each touch starts to an optional tap handler, then lets the base
 * view handle the event.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System;

namespace WelbeRel
{
    public class MyATextView : TextView {
        public TapHandler Tap;
        public MyATextView(Context context) : base(context) { }

        public override bool OnTouchEvent(MotionEvent e) {
            if (e.Action == MotionEventActions.Down) {
                // Only the Down action fires Tap, and the call is skipped when no handler is set.
                Tap?.Invoke(this, e.GetX(), e.GetY());
            }
            return base.OnTouchEvent(e);
        }

    }
}

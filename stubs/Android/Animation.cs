// Stand-in for Mono.Android's Android.Animation: an animation jumps to its end value on the UI thread; there is no timing.
using System;

namespace Android.Animation
{
    public class ValueAnimator : Java.Lang.Object
    {
        int[] values;

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { values = values, AnimatedValue = new Java.Lang.Object { Value = values[0] } };

        public virtual Java.Lang.Object AnimatedValue { get; private set; }

        public virtual ValueAnimator SetDuration(long duration) => this;

        // One frame, queued as Android's next frame would be: the end value.
        public virtual void Start() => StandIn.Host.Post(() =>
        {
            AnimatedValue = new Java.Lang.Object { Value = values[values.Length - 1] };
            Update?.Invoke(this, new AnimatorUpdateEventArgs());
        });

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public class AnimatorUpdateEventArgs : EventArgs
        {
        }
    }
}

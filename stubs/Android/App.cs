// Stand-in for Mono.Android's Android.App: activities with a real lifecycle run by StandIn.Host, the Application with its
// lifecycle callbacks, and AlertDialog, which keeps what it would show and is put on screen through StandIn.Host.Dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label;
        public string Icon;
        public string Theme;
        public bool MainLauncher;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable;
    }

    public class Application : Context
    {
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        /// <summary>
        /// Both arguments are ignored in this stub; in Mono.Android this constructor hands them to
        /// the base class to bind the object to its Java peer.
        /// </summary>
        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public virtual void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);

        public virtual void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Remove(callback);

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var c in callbacks.ToArray())
            {
                call(c);
            }
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Context
    {
        Window window;

        // 0 destroyed (or not yet created), 1 created/stopped, 2 started/paused, 3 resumed.
        internal int State;

        public virtual Window Window => window ??= new Window(this);

        public virtual IWindowManager WindowManager { get; } = new PhoneWindowManager();

        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public virtual Intent Intent { get; set; }

        public string Title { get; set; }

        public virtual ScreenOrientation RequestedOrientation { get; set; }

        public bool IsFinishing { get; private set; }

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(this).Inflate(layoutResID, null));

        /// <summary>
        /// The view goes straight into the emptied decor view here, whereas Android places it in
        /// the window's content frame inside the decor, beside any action bar.
        /// </summary>
        public virtual void SetContentView(View view)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            decor.AddView(view);
        }

        public virtual View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                Host.Post(() => Host.Close(this));
            }
        }

        public virtual void RegisterForContextMenu(View view) => view.ContextMenuRegistered = true;

        public void RunOnUiThread(Action action)
        {
            if (Host.IsUiThread)
            {
                action();
            }
            else
            {
                Host.Post(action);
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState) => Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnResume() => Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Dispatch(c => c.OnActivityDestroyed(this));

        public virtual void OnBackPressed() => Finish();

        public virtual bool DispatchTouchEvent(MotionEvent ev) => Window.DecorView.DispatchTouchEvent(ev);

        void Dispatch(Action<Application.IActivityLifecycleCallbacks> call) => Host.App?.Dispatch(call);

        // Runs the lifecycle callbacks that lead from the current state to the target state.
        internal void MoveTo(int target)
        {
            while (State < target)
            {
                switch (++State)
                {
                    // OnCreate always gets a null bundle in this stub, whereas Android passes the
                    // saved state when it recreates an activity.
                    case 1: OnCreate(null); break;
                    case 2: OnStart(); break;
                    case 3: OnResume(); break;
                }
            }
            while (State > target)
            {
                switch (State--)
                {
                    case 3: OnPause(); break;
                    case 2: OnStop(); break;
                    case 1: OnDestroy(); break;
                }
            }
        }
    }

    sealed class PhoneWindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class AlertDialog : Java.Lang.Object, IDialogInterface
    {
        readonly Context context;
        Window window;
        internal string Title, Message;
        internal View View;
        // Buttons by Android's "which": -3 neutral, -2 negative, -1 positive (their order on screen).
        internal readonly SortedDictionary<int, (string Text, Action<AlertDialog, int> Click)> Buttons = new SortedDictionary<int, (string, Action<AlertDialog, int>)>();

        AlertDialog(Context context)
        {
            this.context = context;
        }

        public virtual Window Window => window ??= new Window(context);

        public virtual void Show() => Host.Dialog = this;

        public virtual void Dismiss()
        {
            if (Host.Dialog == this)
            {
                Host.Dialog = null;
            }
        }

        // A tap on a button: its listener runs, then the dialog closes.
        internal void Press(string buttonText)
        {
            var button = Buttons.FirstOrDefault(b => b.Value.Text == buttonText);
            if (button.Value.Text == null)
            {
                throw new ArgumentException("the dialog has no button " + buttonText);
            }
            button.Value.Click?.Invoke(this, button.Key);
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public virtual Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public virtual Builder SetTitle(int titleId) => SetTitle(dialog.context.GetString(titleId));

            public virtual Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            /// <summary>
            /// The icon is dropped in this stub; Android shows it beside the dialog title.
            /// </summary>
            public virtual Builder SetIcon(int iconId) => this;

            public virtual Builder SetView(View view)
            {
                dialog.View = view;
                return this;
            }

            /// <summary>
            /// The handler gets empty event args here, while Mono.Android's DialogClickEventArgs
            /// carry which button was pressed.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) =>
                Button(-1, text, (d, which) => handler?.Invoke(d, new DialogClickEventArgs()));

            public virtual Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Button(-1, text, (d, which) => listener?.OnClick(d, which));

            public virtual Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => Button(-3, text, (d, which) => listener?.OnClick(d, which));

            public virtual Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => Button(-2, text, (d, which) => listener?.OnClick(d, which));

            Builder Button(int which, string text, Action<AlertDialog, int> click)
            {
                dialog.Buttons[which] = (text, click);
                return this;
            }

            /// <summary>
            /// Create and Show hand back the same dialog each time in this stub; Android's builder
            /// makes a new AlertDialog on every Create or Show.
            /// </summary>
            public virtual AlertDialog Create() => dialog;

            public virtual AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}

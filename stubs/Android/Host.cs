// Stand-in for the Android system around the app: the process, its UI thread and activity stack, the resource table
// and what the phone shows (dialogs, toasts, popups, intents sent out of the app). The device and the tests drive it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;

[assembly: InternalsVisibleTo("Device")]
[assembly: InternalsVisibleTo("ElriRix.Tests")]

namespace StandIn
{
    public static class Host
    {
        /// <summary>
        /// These are fixed values: every run behaves as a 1080 by 1920 screen at density 3 (480
        /// dpi), whatever a real device would report.
        /// </summary>
        public const int ScreenWidth = 1080, ScreenHeight = 1920;
        public const float Density = 3f;
        public static TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);

        public static string DataDir { get; private set; }
        public static Application App { get; private set; }
        public static readonly List<Activity> Activities = new List<Activity>();
        public static Activity Top => Activities.Count == 0 ? null : Activities[Activities.Count - 1];

        // What the device shows.
        public static AlertDialog Dialog;
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<Intent> OutsideIntents = new List<Intent>();
        public static IMenu Popup;
        public static Func<IMenuItem, bool> PopupClick;

        static Assembly appAssembly;
        static UiThread ui;

        // Starts the app's process: phone storage, UI thread, the Application and its OnCreate. Ends a running one first.
        public static Application Start(Assembly app, string dataDir)
        {
            Stop();
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(Path.Combine(DataDir, "sdcard"));
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", DataDir);
            Directory.SetCurrentDirectory(DataDir);
            appAssembly = app;
            ResourceTable.Load(app);
            SharedPreferences.CloseAll();
            Activities.Clear();
            Toasts.Clear();
            OutsideIntents.Clear();
            Dialog = null;
            Popup = null;
            PopupClick = null;
            ui = new UiThread();
            Type type = app.GetTypes().First(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            Run(() =>
            {
                App = (Application)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                App.OnCreate();
            });
            return App;
        }

        // Starts the activity marked [Activity(MainLauncher = true)], as the launcher icon does.
        public static void Launch()
        {
            Type main = appAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no activity has MainLauncher = true");
            Run(() => App.StartActivity(main));
        }

        // The app leaves the screen and its process ends: every activity is paused and stopped first.
        public static void Stop()
        {
            if (ui == null)
            {
                return;
            }
            try
            {
                Run(() =>
                {
                    for (int i = Activities.Count - 1; i >= 0; i--)
                    {
                        Activities[i].MoveTo(1);
                    }
                });
            }
            finally
            {
                ui.Post(null, null);
                ui = null;
            }
        }

        // The Back key: closes a dialog or popup, else goes to the top activity.
        public static void Back() => Run(() =>
        {
            if (Dialog != null)
            {
                Dialog.Dismiss();
            }
            else if (Popup != null)
            {
                Popup = null;
            }
            else
            {
                Top?.OnBackPressed();
            }
        });

        // Choosing an item closes the popup, then its listener runs.
        public static void ShowMenu(IMenu menu, Func<IMenuItem, bool> click)
        {
            Popup = menu;
            PopupClick = item =>
            {
                Popup = null;
                PopupClick = null;
                return click(item);
            };
        }

        public static bool IsUiThread => ui != null && Thread.CurrentThread == ui.Thread;

        public static void Post(Action a) => ui?.Post(_ => a(), null);

        public static void Run(Action a)
        {
            if (IsUiThread)
            {
                a();
                return;
            }
            Post(a);
            WaitIdle();
        }

        // Waits until the UI queue is empty and no async work is pending, then lays out the top activity until sizes settle.
        public static void WaitIdle()
        {
            if (ui == null || IsUiThread)
            {
                return;
            }
            for (int pass = 0; pass < 50; pass++)
            {
                ui.Drain();
                bool changed = false;
                Post(() => changed = Top != null && View.LayoutPass(Top.Window.DecorView, ScreenWidth, ScreenHeight));
                ui.Drain();
                if (!changed)
                {
                    return;
                }
            }
        }

        internal static void StartActivity(Intent intent) => Post(() => Open(intent));

        static void Open(Intent intent)
        {
            if (intent.Component == null || !typeof(Activity).IsAssignableFrom(intent.Component))
            {
                // An intent that names no activity of the app is only recorded here. Android would
                // try to resolve it among installed apps and throw ActivityNotFoundException when
                // nothing matches.
                OutsideIntents.Add(intent);
                return;
            }
            var a = (Activity)Activator.CreateInstance(intent.Component);
            a.Intent = intent;
            // Without a Label the class name becomes the title. Android instead falls back to the
            // application's label.
            a.Title = intent.Component.GetCustomAttribute<ActivityAttribute>()?.Label ?? intent.Component.Name;
            Activity below = Top;
            below?.MoveTo(2);
            Activities.Add(a);
            a.MoveTo(1);
            if (!a.IsFinishing)
            {
                a.MoveTo(3);
            }
            if (below != null && below != Top && Activities.Contains(below))
            {
                below.MoveTo(1);
            }
        }

        // Runs what Finish() posted: pause, resume the one below, stop and destroy.
        internal static void Close(Activity a)
        {
            bool wasTop = a == Top;
            a.MoveTo(Math.Min(a.State, 2));
            if (!Activities.Remove(a))
            {
                return;
            }
            if (wasTop)
            {
                Top?.MoveTo(3);
            }
            a.MoveTo(0);
        }

        // An app activity, or an intent the phone shows for the app (chooser, market link, mail).
        internal static bool Handles(Intent intent) => intent.Action != null || typeof(Activity).IsAssignableFrom(intent.Component);

        // The UI thread: a queue run by one thread, and the SynchronizationContext that await continuations come back to.
        sealed class UiThread : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback Call, object State)> queue = new Queue<(SendOrPostCallback, object)>();
            internal readonly Thread Thread;
            int pending;
            bool busy;
            Exception crash;

            internal UiThread()
            {
                Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                Thread.Start();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                {
                    queue.Enqueue((d, state));
                    Monitor.PulseAll(queue);
                }
            }

            public override void OperationStarted()
            {
                lock (queue)
                {
                    pending++;
                }
            }

            public override void OperationCompleted()
            {
                lock (queue)
                {
                    pending--;
                    Monitor.PulseAll(queue);
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            void Loop()
            {
                SetSynchronizationContext(this);
                while (true)
                {
                    (SendOrPostCallback Call, object State) item;
                    lock (queue)
                    {
                        busy = false;
                        Monitor.PulseAll(queue);
                        while (queue.Count == 0)
                        {
                            Monitor.Wait(queue);
                        }
                        item = queue.Dequeue();
                        busy = true;
                    }
                    if (item.Call == null)
                    {
                        return;
                    }
                    try
                    {
                        item.Call(item.State);
                    }
                    catch (Exception e)
                    {
                        lock (queue)
                        {
                            crash ??= e;
                        }
                    }
                }
            }

            // Blocks until idle; an exception thrown on the UI thread meanwhile is rethrown here, as the app's crash.
            internal void Drain()
            {
                DateTime end = DateTime.UtcNow + IdleTimeout;
                Exception e;
                lock (queue)
                {
                    while (queue.Count > 0 || busy || pending > 0)
                    {
                        TimeSpan left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero || !Monitor.Wait(queue, left))
                        {
                            throw new TimeoutException("the app did not become idle");
                        }
                    }
                    e = crash;
                    crash = null;
                }
                if (e != null)
                {
                    ExceptionDispatchInfo.Capture(e).Throw();
                }
            }
        }
    }

    // The app's resources: ids from its Resource designer class, values/*.xml, files under Resources/, the manifest.
    public static class ResourceTable
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, (string Type, string Name)> names = new Dictionary<int, (string, string)>();
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        static readonly Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();
        static XElement manifest;
        static int nextId = 0x7e000000;

        public static string AppDir { get; private set; }

        internal static void Load(Assembly app)
        {
            AppDir = Path.GetDirectoryName(app.Location);
            ids.Clear();
            names.Clear();
            values.Clear();
            arrays.Clear();
            manifest = null;
            var designer = app.GetCustomAttribute<ResourceDesignerAttribute>();
            foreach (Type nested in designer == null ? System.Type.EmptyTypes : app.GetType(designer.FullName, true).GetNestedTypes())
            {
                string type = nested.Name.ToLowerInvariant();
                foreach (FieldInfo f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int id = (int)f.GetValue(null);
                    ids[type + "/" + f.Name] = id;
                    names[id] = (type, f.Name);
                }
            }
            string dir = Path.Combine(AppDir, "Resources", "values");
            foreach (string file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : new string[0])
            {
                foreach (XElement e in XElement.Load(file).Elements())
                {
                    string name = (string)e.Attribute("name"), kind = e.Name.LocalName;
                    if (kind.EndsWith("array"))
                    {
                        arrays[name] = e.Elements("item").Select(i => i.Value).ToArray();
                    }
                    else
                    {
                        values[kind + "/" + name] = e.Value;
                    }
                }
            }
        }

        // An id of the app's Resource class; an id name it lacks (named in a layout) gets a fresh id; else 0.
        public static int Id(string type, string name)
        {
            lock (ids)
            {
                // Android fixes every id at build time. Here a name of type "id" that the Resource
                // class lacks gets a new id at run time, counting up from 0x7e000000. A missing
                // name of any other type gives 0.
                if (ids.TryGetValue(type + "/" + name, out int id) || type != "id")
                {
                    return id;
                }
                ids[type + "/" + name] = id = nextId++;
                names[id] = (type, name);
                return id;
            }
        }

        internal static int Find(string type, string name)
        {
            lock (ids)
            {
                return ids.TryGetValue(type + "/" + name, out int id) ? id : 0;
            }
        }

        public static string Name(int id)
        {
            lock (ids)
            {
                return names.TryGetValue(id, out var n) ? n.Name : null;
            }
        }

        public static string Type(int id)
        {
            lock (ids)
            {
                return names.TryGetValue(id, out var n) ? n.Type : null;
            }
        }

        public static string PathOf(int id)
        {
            string type = Type(id), name = Name(id);
            foreach (string ext in new[] { ".axml", ".xml" })
            {
                string path = Path.Combine(AppDir, "Resources", type ?? "", name + ext);
                if (type != null && File.Exists(path))
                {
                    return path;
                }
            }
            throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public static string String(string name) => Resolve("@string/" + name);

        // The value of a reference such as "@string/name" or "@color/name"; other text is returned as it is.
        internal static string Resolve(string value)
        {
            if (value == null || !value.StartsWith("@"))
            {
                return value;
            }
            return values.TryGetValue(value.Substring(1), out string v) ? Resolve(v) : throw new Resources.NotFoundException(value);
        }

        // Items of an array resource, by name or by "@array/name".
        internal static string[] Array(string name) =>
            arrays.TryGetValue(name.Substring(name.IndexOf('/') + 1), out string[] a) ? a.Select(Resolve).ToArray() : throw new Resources.NotFoundException(name);

        // A colour, dimension (as TypedValue complex data), bool or integer value.
        internal static int ToInt(string value)
        {
            value = Resolve(value).Trim();
            if (value.StartsWith("#"))
            {
                string hex = value.Substring(1);
                hex = hex.Length <= 4 ? string.Concat(hex.Select(c => new string(c, 2))) : hex;
                return (int)uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber);
            }
            // Only px, dp, dip and sp units are matched. Android also accepts pt, in and mm; here
            // those fall through to int.Parse and throw a FormatException.
            Match m = Regex.Match(value, @"^(-?[\d.]+)(px|dp|dip|sp)$");
            if (m.Success)
            {
                float f = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                int unit = m.Groups[2].Value == "px" ? 0 : m.Groups[2].Value == "sp" ? 2 : 1;
                return f == (int)f ? (int)f << 8 | unit : (int)Math.Round(f * 128) << 8 | 1 << 4 | unit;
            }
            return value == "true" ? 1 : value == "false" ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        // An attribute of a theme (the app defines no styles): the platform theme's value, light or dark by the theme's name.
        internal static string ThemeItem(string theme, string attr)
        {
            string style = theme ?? "Theme.Material";
            bool light = style.Contains(".Light"), darkBar = !light || style.Contains("DarkActionBar");
            // Only these four attributes are known, and any other gives null. Android resolves
            // every attribute that the platform theme defines.
            return attr switch
            {
                "colorPrimary" => darkBar ? "#FF212121" : "#FFF5F5F5",
                "colorAccent" => light ? "#FF009688" : "#FF80CBC4",
                "textColorPrimaryInverse" => light ? "#FFFFFFFF" : "#DE000000",
                "actionBarSize" => "56dp",
                _ => null
            };
        }

        internal static string Package => ManifestValue("package");

        // An attribute of the manifest's root: "package", or "versionCode" of the android namespace.
        internal static string ManifestValue(string attr) =>
            (string)(manifest ??= XElement.Load(Path.Combine(AppDir, "AndroidManifest.xml"))).Attribute(attr == "package" ? attr : A + attr);
    }
}

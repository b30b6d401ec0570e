// Stand-in for Mono.Android's Android.Content, Android.Content.Res and Android.Content.PM: contexts, intents and
// shared preferences kept in files, resources read from the app's Resources/ folder, the package from its manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using StandIn;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public abstract class Context : Java.Lang.Object
    {
        Resources.Theme theme;

        public virtual Resources Resources => Resources.Instance;

        public virtual AssetManager Assets => AssetManager.Instance;

        /// <summary>
        /// The style comes only from the class's Activity attribute, so other contexts get a null
        /// style; Android also applies the manifest's application theme and SetTheme.
        /// </summary>
        public virtual Resources.Theme Theme => theme ??= new Resources.Theme(GetType().GetCustomAttribute<Android.App.ActivityAttribute>()?.Theme);

        public virtual Context ApplicationContext => Host.App;

        public virtual string PackageName => ResourceTable.Package;

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void StartActivity(Intent intent) => Host.StartActivity(intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        /// <summary>
        /// Only the layout inflater is served; every other name gives null here, while Android
        /// returns services such as the clipboard or connectivity manager.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name == "layout_inflater" ? Android.Views.LayoutInflater.From(this) : null;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        internal readonly Type Component;
        Bundle extras;

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public virtual string Action { get; }

        public virtual Android.Net.Uri Data { get; }

        public virtual string Type { get; private set; }

        public virtual Bundle Extras => extras;

        public virtual Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public virtual Intent PutExtra(string name, string value) => Put(name, value);

        public virtual Intent PutExtra(string name, string[] value) => Put(name, value);

        public virtual Intent PutExtras(Bundle extras)
        {
            foreach (var kv in extras.Map)
            {
                Put(kv.Key, kv.Value);
            }
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);

        Intent Put(string name, object value)
        {
            (extras ??= new Bundle()).Map[name] = value;
            return this;
        }

        public override string ToString() => "Intent { " + string.Join(" ", new[]
        {
            Action == null ? null : "act=" + Action,
            Data == null ? null : "dat=" + Data,
            Type == null ? null : "typ=" + Type,
            Component == null ? null : "cmp=" + Component.FullName,
            extras == null ? null : "extras=" + extras
        }.Where(s => s != null)) + " }";
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        long GetLong(string key, long defValue);
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutLong(string key, long value);
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    // One preferences file, <DataDir>/shared_prefs/<name>.xml in Android's format; one instance per name per process.
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        SharedPreferences(string name)
        {
            path = Path.Combine(Host.DataDir, "shared_prefs", name + ".xml");
            // Only boolean and long entries are parsed; Android's int, float and set entries
            // become their inner text, which is empty for int and float since Android keeps those
            // in a value attribute.
            foreach (XElement e in File.Exists(path) ? XElement.Load(path).Elements() : Enumerable.Empty<XElement>())
            {
                string v = (string)e.Attribute("value");
                values[(string)e.Attribute("name")] = e.Name.LocalName switch
                {
                    "boolean" => bool.Parse(v),
                    "long" => long.Parse(v),
                    _ => e.Value
                };
            }
        }

        internal static SharedPreferences Open(string name)
        {
            lock (open)
            {
                if (!open.TryGetValue(name, out var p))
                {
                    open[name] = p = new SharedPreferences(name);
                }
                return p;
            }
        }

        internal static void CloseAll()
        {
            lock (open)
            {
                open.Clear();
            }
        }

        internal object Get(string key)
        {
            lock (values)
            {
                return values.TryGetValue(key, out object v) ? v : null;
            }
        }

        public bool Contains(string key) => Get(key) != null;

        public string GetString(string key, string defValue) => (string)Get(key) ?? defValue;

        public bool GetBoolean(string key, bool defValue) => (bool?)Get(key) ?? defValue;

        public long GetLong(string key, long defValue) => (long?)Get(key) ?? defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        /// <summary>
        /// Listeners are held strongly in this stub; Android keeps them weakly, so a listener with
        /// no other reference can be collected and stop hearing changes.
        /// </summary>
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (listeners)
            {
                if (!listeners.Contains(listener))
                {
                    listeners.Add(listener);
                }
            }
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }

        // Stores the edits, writes the file, then tells the listeners about each changed key on the UI thread.
        void Save(Dictionary<string, object> edits)
        {
            List<string> changed;
            lock (values)
            {
                changed = edits.Where(kv => !Equals(Get(kv.Key), kv.Value)).Select(kv => kv.Key).ToList();
                foreach (var kv in edits)
                {
                    values[kv.Key] = kv.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n" + new XElement("map", values.Select(kv => kv.Value is string s
                    ? new XElement("string", new XAttribute("name", kv.Key), s)
                    : new XElement(kv.Value is bool ? "boolean" : "long", new XAttribute("name", kv.Key), new XAttribute("value", kv.Value)))));
            }
            ISharedPreferencesOnSharedPreferenceChangeListener[] all;
            lock (listeners)
            {
                all = listeners.ToArray();
            }
            foreach (string key in changed)
            {
                foreach (var l in all)
                {
                    if (Host.IsUiThread)
                    {
                        l.OnSharedPreferenceChanged(this, key);
                    }
                    else
                    {
                        Host.Post(() => l.OnSharedPreferenceChanged(this, key));
                    }
                }
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> edits = new Dictionary<string, object>();

            internal Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                lock (edits)
                {
                    edits[key] = value;
                }
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            /// <summary>
            /// Always returns true; a failed file write throws out of Save instead, whereas
            /// Android's Commit returns false.
            /// </summary>
            public bool Commit()
            {
                Dictionary<string, object> batch;
                lock (edits)
                {
                    batch = new Dictionary<string, object>(edits);
                    edits.Clear();
                }
                prefs.Save(batch);
                return true;
            }

            /// <summary>
            /// Apply runs Commit at once here, so the file is written and listeners on the UI
            /// thread are called before it returns; Android's Apply writes the file in the
            /// background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public virtual string GetString(int id) => ResourceTable.String(NameOf(id, "string"));

        public virtual TypedArray ObtainTypedArray(int id) => new TypedArray(ResourceTable.Array(NameOf(id, "array")));

        public virtual int[] GetIntArray(int id) => System.Array.ConvertAll(ResourceTable.Array(NameOf(id, "array")), ResourceTable.ToInt);

        /// <summary>
        /// defPackage is ignored here; Android uses it as the package when the name gives none.
        /// </summary>
        public virtual int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.Find(defType, name);

        static string NameOf(int id, string type) =>
            ResourceTable.Type(id) == type ? ResourceTable.Name(id) : throw new NotFoundException("Resource ID #0x" + id.ToString("x"));

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        public class Theme : Java.Lang.Object
        {
            readonly string style;

            internal Theme(string style)
            {
                this.style = style;
            }

            // Reads an attribute named by an Android.Resource.Attribute constant (ColorPrimary -> colorPrimary) from the theme.
            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs)
            {
                // resolveRefs is ignored and only Data is filled in this stub; Android also sets
                // the value's type and resource id.
                string name = typeof(Android.Resource.Attribute).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == resid)?.Name;
                string value = name == null ? null : ResourceTable.ThemeItem(style, char.ToLowerInvariant(name[0]) + name.Substring(1));
                if (value == null)
                {
                    return false;
                }
                outValue.Data = ResourceTable.ToInt(value);
                return true;
            }
        }
    }

    // The app's Assets/ folder.
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public Stream Open(string fileName) => Java.IO.IOException.Wrap<Stream>(() => File.OpenRead(Path.Combine(ResourceTable.AppDir, "Assets", fileName)));
    }

    public class ColorStateList : Java.Lang.Object
    {
        internal readonly int[] Colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            // The states are dropped here and only the colors kept; Android picks a color by
            // matching the view's current state against them.
            Colors = colors;
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly string[] items;

        internal TypedArray(string[] items)
        {
            this.items = items;
        }

        public int Length() => items.Length;

        public int GetColor(int index, int defValue) => index < items.Length ? ResourceTable.ToInt(items[index]) : defValue;

        /// <summary>
        /// Recycle does nothing here, so the array stays usable; on Android it returns to a shared
        /// pool and must not be touched again.
        /// </summary>
        public void Recycle()
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode;
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => packageName == ResourceTable.Package
            ? new PackageInfo { VersionCode = int.Parse(ResourceTable.ManifestValue("versionCode")) }
            : throw new NameNotFoundException(packageName);

        // The app's own activities, and the phone's handlers for intents it shows (choosers, links, mail).
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            Host.Handles(intent) ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();

        public class NameNotFoundException : Java.Lang.Throwable
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

// Stand-in for Mono.Android's Android.OS, Android.Runtime, Android.Net, Android.Preferences, Android.Util and Android.Resource,
// plus the namespaces the app imports but takes nothing from: plain working replacements written from the app's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using StandIn;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int TextColorPrimaryInverse = 0x01010039;
            public const int StateEnabled = 0x0101009e;
            public const int StatePressed = 0x010100a7;
            public const int ActionBarSize = 0x010102eb;
            public const int ColorPrimary = 0x01010433;
            public const int ColorAccent = 0x01010435;
        }
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();

        public void PutInt(string key, int value) => Map[key] = value;

        public int GetInt(string key) => Map.TryGetValue(key, out object v) && v is int i ? i : 0;

        public override string ToString() =>
            "Bundle[{" + string.Join(", ", Map.Select(kv => kv.Key + "=" + (kv.Value is string[] a ? "[" + string.Join(", ", a) + "]" : kv.Value))) + "}]";
    }

    public enum BuildVersionCodes
    {
        Gingerbread = 9,
        Lollipop = 21
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Lollipop in this stub; on a device SdkInt reports that device's API level,
            /// so code branching on it always takes the Lollipop path here.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Lollipop;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }

    // A preference of a preference screen, as the device lists it.
    internal sealed class PreferenceItem
    {
        internal string Key, Title, Kind;
        internal string[] Entries, EntryValues;
    }

    public class PreferenceActivity : Activity
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        internal readonly List<PreferenceItem> Preferences = new List<PreferenceItem>();

        // Reads the screen's XML; a preference with no stored value gets its default, as Android stores it.
        public void AddPreferencesFromResource(int preferencesResId)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            ISharedPreferencesEditor edit = prefs.Edit();
            foreach (XElement e in XElement.Load(ResourceTable.PathOf(preferencesResId)).Descendants().Where(e => e.Attribute(A + "key") != null))
            {
                string entries = (string)e.Attribute(A + "entries"), values = (string)e.Attribute(A + "entryValues"), def = (string)e.Attribute(A + "defaultValue");
                var p = new PreferenceItem
                {
                    Key = (string)e.Attribute(A + "key"),
                    Title = ResourceTable.Resolve((string)e.Attribute(A + "title")),
                    Kind = e.Name.LocalName,
                    Entries = entries == null ? null : ResourceTable.Array(entries),
                    EntryValues = values == null ? null : ResourceTable.Array(values)
                };
                Preferences.Add(p);
                if (def != null && !prefs.Contains(p.Key))
                {
                    Put(edit, p, ResourceTable.Resolve(def));
                }
            }
            edit.Commit();
        }

        // What the preference shows: the chosen entry of a list, else the stored value.
        internal string ValueOf(PreferenceItem p)
        {
            object o = ((SharedPreferences)PreferenceManager.GetDefaultSharedPreferences(this)).Get(p.Key);
            string v = o is bool b ? (b ? "true" : "false") : o?.ToString();
            int i = p.EntryValues == null ? -1 : Array.IndexOf(p.EntryValues, v);
            return i >= 0 && i < p.Entries.Length ? p.Entries[i] : v;
        }

        // The person sets a preference (by title or key) to a value, or for a list to an entry; the listeners hear of it.
        internal void SetPreference(string titleOrKey, string value)
        {
            PreferenceItem p = Preferences.FirstOrDefault(x => x.Title == titleOrKey || x.Key == titleOrKey)
                ?? throw new ArgumentException("no preference " + titleOrKey);
            int i = p.Entries == null ? -1 : Array.IndexOf(p.Entries, value);
            if (p.EntryValues != null && i < 0 && Array.IndexOf(p.EntryValues, value) < 0)
            {
                throw new ArgumentException(titleOrKey + " has no entry " + value);
            }
            ISharedPreferencesEditor edit = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            Put(edit, p, i >= 0 ? p.EntryValues[i] : value);
            edit.Commit();
        }

        static void Put(ISharedPreferencesEditor edit, PreferenceItem p, string value)
        {
            if (p.Kind == "CheckBoxPreference")
            {
                edit.PutBoolean(p.Key, bool.Parse(value));
            }
            else
            {
                edit.PutString(p.Key, value);
            }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public enum ComplexUnitType
    {
        Px = 0
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// A new DisplayMetrics here starts with the host's density, where Android's starts at zero
        /// until GetMetrics or SetToDefaults fills it.
        /// </summary>
        public float Density = Host.Density;
    }

    public class TypedValue : Java.Lang.Object
    {
        public int Data;

        // Complex dimension data: mantissa << 8 | radix << 4 | unit (0 px, 1 dp, 2 sp).
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics)
        {
            float v = (data >> 8) * new[] { 1f, 1f / 128, 1f / 32768, 1f / 8388608 }[(data >> 4) & 3];
            // Only dp and sp are scaled, both by Density; Android scales sp by ScaledDensity and
            // converts pt, in and mm (units 3 to 5), which pass through here unscaled as pixels.
            v *= (data & 15) == 1 || (data & 15) == 2 ? metrics.Density : 1;
            int px = (int)(v >= 0 ? v + 0.5f : v - 0.5f);
            return px != 0 || v == 0 ? px : Math.Sign(v);
        }
    }

    public static class StateSet
    {
        public static IList<int> WildCard { get; } = new int[0];
    }

    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Media
{
    public class Placeholder
    {
    }
}

namespace Android.Webkit
{
    public class Placeholder
    {
    }
}

namespace Android.Hardware
{
    public class Placeholder
    {
    }
}

namespace Android.Database.Sqlite
{
    public class Placeholder
    {
    }
}

namespace Android.Support.V4.Widget
{
    public class Placeholder
    {
    }
}

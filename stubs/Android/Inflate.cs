// Stand-in for Android's layout and menu inflation: builds real view trees and menus from the app's Resources/layout and Resources/menu XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    internal static class Inflater
    {
        // Framework widgets by tag; the app's own views go by their full class name.
        static readonly Dictionary<string, Func<Context, View>> widgets = new Dictionary<string, Func<Context, View>>(StringComparer.OrdinalIgnoreCase)
        {
            ["TextView"] = c => new TextView(c),
            ["Button"] = c => new Button(c),
            ["EditText"] = c => new EditText(c),
            ["ImageView"] = c => new ImageView(c),
            ["LinearLayout"] = c => new LinearLayout(c),
            ["ScrollView"] = c => new ScrollView(c),
            ["android.support.v7.widget.Toolbar"] = c => new Android.Support.V7.Widget.Toolbar(c),
            ["android.support.v4.view.ViewPager"] = c => new Android.Support.V4.View.ViewPager(c),
        };

        static readonly Dictionary<string, Type> appTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        // The attribute set handed to an app view's (Context, IAttributeSet) constructor.
        sealed class Attrs : IAttributeSet
        {
        }

        // As LayoutInflater.inflate without attaching: with a root the top view gets layout params from it.
        internal static View Layout(Context context, int id, ViewGroup root) => Build(context, XDocument.Load(ResourceTable.PathOf(id)).Root, root);

        static View Build(Context context, XElement e, ViewGroup parent)
        {
            View view = Create(context, e);
            Apply(view, e);
            if (parent != null)
            {
                view.LayoutParameters = Params(parent, e);
            }
            foreach (XElement c in e.Elements())
            {
                var group = view as ViewGroup ?? throw new InvalidOperationException(e.Name.LocalName + " cannot hold child views");
                group.AddView(Build(context, c, group));
            }
            return view;
        }

        static View Create(Context context, XElement e)
        {
            string name = e.Name.LocalName;
            if (widgets.TryGetValue(name, out var make))
            {
                return make(context);
            }
            Type type;
            lock (appTypes)
            {
                if (!appTypes.TryGetValue(name, out type))
                {
                    appTypes[name] = type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                        .Select(a => a.GetType(name, false, true)).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t));
                }
            }
            if (type == null)
            {
                // Framework tags missing from the widget table, such as FrameLayout or
                // RelativeLayout, also end here, though Android inflates them.
                throw new InvalidOperationException("Binary XML file: Error inflating class " + e.Name.LocalName);
            }
            try
            {
                // The view's constructor gets an empty attribute set, so it cannot read its own
                // XML attributes the way it would on Android.
                return (View)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { context, new Attrs() }, null);
            }
            catch (TargetInvocationException x)
            {
                ExceptionDispatchInfo.Throw(x.InnerException);
                throw;
            }
        }

        static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        static int IdOf(string value) => ResourceTable.Id("id", value.Substring(value.IndexOf('/') + 1));

        // A dimension in px ("12dp", "3px").
        static int Dim(string value)
        {
            Match m = Regex.Match(value.Trim(), @"^(-?[\d.]+)([a-z]*)$");
            float n = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            // Every unit other than px, or no unit, is scaled as dp here, including pt, in and mm,
            // which Android converts by their own factors.
            return (int)(m.Groups[2].Value == "px" || m.Groups[2].Value == "" ? n : n * Host.Density);
        }

        static int Size(string value) => value == "match_parent" ? ViewGroup.LayoutParams.MatchParent
            : value == "wrap_content" ? ViewGroup.LayoutParams.WrapContent : Dim(value);

        static void Apply(View view, XElement e)
        {
            foreach (XAttribute a in e.Attributes())
            {
                string v = a.Value;
                // Only id, text, orientation and visibility are applied. Android would apply other
                // attributes such as padding, textSize or background, which are silently skipped
                // here.
                switch (a.Name.LocalName)
                {
                    case "id":
                        view.Id = IdOf(v);
                        break;
                    case "text" when view is TextView t:
                        t.Text = ResourceTable.Resolve(v);
                        break;
                    case "orientation" when view is LinearLayout l:
                        l.Orientation = v == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                        break;
                    case "visibility":
                        view.Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                }
            }
        }

        // The layout_* attributes, in the params of the parent's kind.
        static ViewGroup.LayoutParams Params(ViewGroup parent, XElement e)
        {
            var p = parent.DefaultParams();
            p.Width = Size(Attr(e, "layout_width"));
            p.Height = Size(Attr(e, "layout_height"));
            if (p is LinearLayout.LayoutParams lp && Attr(e, "layout_weight") is string w)
            {
                lp.Weight = float.Parse(w, CultureInfo.InvariantCulture);
            }
            return p;
        }

        // Items in file order, with ids, titles, icons.
        internal static void Menu(int id, MenuBuilder menu)
        {
            foreach (XElement e in XDocument.Load(ResourceTable.PathOf(id)).Root.Descendants().Where(x => x.Name.LocalName == "item"))
            {
                var item = menu.Insert(ResourceTable.Resolve(Attr(e, "title") ?? ""));
                item.ItemId = Attr(e, "id") is string i ? IdOf(i) : 0;
                item.Icon = Attr(e, "icon") == null ? null : new Drawable();
            }
        }
    }
}

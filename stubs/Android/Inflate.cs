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
using Android.Graphics;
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
            ["View"] = c => new View(c),
            ["Space"] = c => new View(c),
            ["TextView"] = c => new TextView(c),
            ["Button"] = c => new Button(c),
            ["EditText"] = c => new EditText(c),
            ["ImageView"] = c => new ImageView(c),
            ["LinearLayout"] = c => new LinearLayout(c),
            ["RelativeLayout"] = c => new RelativeLayout(c),
            ["FrameLayout"] = c => new FrameLayout(c),
            ["GridLayout"] = c => new GridLayout(c),
            ["ScrollView"] = c => new ScrollView(c),
            ["HorizontalScrollView"] = c => new HorizontalScrollView(c),
            ["android.support.v7.widget.Toolbar"] = c => new Android.Support.V7.Widget.Toolbar(c),
            ["android.support.v4.view.ViewPager"] = c => new Android.Support.V4.View.ViewPager(c),
        };

        static readonly Dictionary<string, Type> appTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        static readonly Dictionary<string, LayoutRules> rules = new Dictionary<string, LayoutRules>
        {
            ["layout_alignParentLeft"] = LayoutRules.AlignParentLeft,
            ["layout_alignParentStart"] = LayoutRules.AlignParentLeft,
            ["layout_alignParentTop"] = LayoutRules.AlignParentTop,
            ["layout_alignParentRight"] = LayoutRules.AlignParentRight,
            ["layout_alignParentEnd"] = LayoutRules.AlignParentRight,
            ["layout_alignParentBottom"] = LayoutRules.AlignParentBottom,
            ["layout_centerInParent"] = LayoutRules.CenterInParent,
            ["layout_centerHorizontal"] = LayoutRules.CenterHorizontal,
            ["layout_centerVertical"] = LayoutRules.CenterVertical,
            ["layout_toLeftOf"] = LayoutRules.LeftOf,
            ["layout_toRightOf"] = LayoutRules.RightOf,
            ["layout_above"] = LayoutRules.Above,
            ["layout_below"] = LayoutRules.Below,
        };

        // The attribute set handed to an app view's (Context, IAttributeSet) constructor.
        sealed class Attrs : IAttributeSet
        {
            internal readonly XElement Element;

            internal Attrs(XElement element)
            {
                Element = element;
            }
        }

        // As LayoutInflater.inflate: with a root the top view gets layout params from it, and is added to it when attach.
        internal static View Layout(Context context, int id, ViewGroup root, bool attach)
        {
            View view = Build(context, XDocument.Load(ResourceTable.PathOf(id)).Root, root);
            if (root != null && attach)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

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
            string name = Regex.Replace(e.Name.LocalName, @"^android\.(widget|view)\.", "");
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
                throw new InvalidOperationException("Binary XML file: Error inflating class " + e.Name.LocalName);
            }
            try
            {
                return (View)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { context, new Attrs(e) }, null);
            }
            catch (TargetInvocationException x)
            {
                ExceptionDispatchInfo.Throw(x.InnerException);
                throw;
            }
        }

        static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        static string Text(string value) => value.StartsWith("@") ? ResourceTable.Resolve(value) : value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");

        static int IdOf(string value) => ResourceTable.Id("id", value.Substring(value.IndexOf('/') + 1));

        // A dimension in px ("12dp", "14sp", "3px", "@dimen/x"); or, when there is none, the default.
        static int Dim(string value, int none = 0)
        {
            Match m = Regex.Match(ResourceTable.Resolve(value ?? "").Trim(), @"^(-?[\d.]+)([a-z]*)$");
            if (!m.Success)
            {
                return none;
            }
            float n = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            return (int)(m.Groups[2].Value == "px" || m.Groups[2].Value == "" ? n : n * Host.Density);
        }

        static int Size(string value) => value == "match_parent" || value == "fill_parent" ? ViewGroup.LayoutParams.MatchParent
            : value == null || value == "wrap_content" ? ViewGroup.LayoutParams.WrapContent : Dim(value);

        static void Apply(View view, XElement e)
        {
            foreach (XAttribute a in e.Attributes())
            {
                string v = a.Value;
                switch (a.Name.LocalName)
                {
                    case "id":
                        view.Id = IdOf(v);
                        break;
                    case "text" when view is TextView t:
                        t.Text = Text(v);
                        break;
                    case "textSize" when view is TextView t:
                        t.SetTextSize(ComplexUnitType.Px, Dim(v));
                        break;
                    case "textColor" when view is TextView t && ResourceTable.Resolve(v).StartsWith("#"):
                        t.SetTextColor(Color.ParseColor(ResourceTable.Resolve(v)));
                        break;
                    case "background" when ResourceTable.Resolve(v).StartsWith("#"):
                        view.SetBackgroundColor(Color.ParseColor(ResourceTable.Resolve(v)));
                        break;
                    case "orientation" when view is LinearLayout l:
                        l.Orientation = v == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                        break;
                    case "visibility":
                        view.Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "minWidth":
                        view.SetMinimumWidth(Dim(v));
                        break;
                    case "minHeight":
                        view.SetMinimumHeight(Dim(v));
                        break;
                    case "columnCount" when view is GridLayout g:
                        g.ColumnCount = int.Parse(v);
                        break;
                    case "rowCount" when view is GridLayout g:
                        g.RowCount = int.Parse(v);
                        break;
                }
            }
            int pad = Dim(Attr(e, "padding"));
            if (e.Attributes().Any(a => a.Name.LocalName.StartsWith("padding")))
            {
                view.SetPadding(Dim(Attr(e, "paddingLeft") ?? Attr(e, "paddingStart"), pad), Dim(Attr(e, "paddingTop"), pad),
                    Dim(Attr(e, "paddingRight") ?? Attr(e, "paddingEnd"), pad), Dim(Attr(e, "paddingBottom"), pad));
            }
        }

        // The layout_* attributes, in the params of the parent's kind.
        static ViewGroup.LayoutParams Params(ViewGroup parent, XElement e)
        {
            var p = parent.DefaultParams();
            p.Width = Size(Attr(e, "layout_width"));
            p.Height = Size(Attr(e, "layout_height"));
            if (p is ViewGroup.MarginLayoutParams m)
            {
                int all = Dim(Attr(e, "layout_margin"));
                m.SetMargins(Dim(Attr(e, "layout_marginLeft") ?? Attr(e, "layout_marginStart"), all), Dim(Attr(e, "layout_marginTop"), all),
                    Dim(Attr(e, "layout_marginRight") ?? Attr(e, "layout_marginEnd"), all), Dim(Attr(e, "layout_marginBottom"), all));
            }
            if (p is LinearLayout.LayoutParams lp && Attr(e, "layout_weight") is string w)
            {
                lp.Weight = float.Parse(w, CultureInfo.InvariantCulture);
            }
            if (p is RelativeLayout.LayoutParams rp)
            {
                foreach (XAttribute a in e.Attributes())
                {
                    if (rules.TryGetValue(a.Name.LocalName, out var rule) && a.Value != "false")
                    {
                        rp.Rules[rule] = a.Value.StartsWith("@") ? IdOf(a.Value) : -1;
                    }
                }
            }
            if (p is GridLayout.LayoutParams gp)
            {
                gp.RowSpec = GridSpec(Attr(e, "layout_row"), Attr(e, "layout_rowSpan"));
                gp.ColumnSpec = GridSpec(Attr(e, "layout_column"), Attr(e, "layout_columnSpan"));
            }
            return p;
        }

        static GridLayout.Spec GridSpec(string start, string span) => start == null ? new GridLayout.Spec() : GridLayout.InvokeSpec(int.Parse(start), span == null ? 1 : int.Parse(span));

        // Items in file order (sorted by orderInCategory as Android does), with ids, titles, icons.
        internal static void Menu(int id, MenuBuilder menu)
        {
            foreach (XElement e in XDocument.Load(ResourceTable.PathOf(id)).Root.Descendants().Where(x => x.Name.LocalName == "item"))
            {
                var item = menu.Insert(Text(Attr(e, "title") ?? ""), int.TryParse(Attr(e, "orderInCategory"), out int order) ? order : 0);
                item.ItemId = Attr(e, "id") is string i ? IdOf(i) : 0;
                item.Icon = Attr(e, "icon") == null ? null : new Drawable();
                item.Enabled = Attr(e, "enabled") != "false";
            }
        }
    }
}

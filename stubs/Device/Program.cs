// The stand-in phone: starts ElriRix on the stand-in Android host (stubs/Android), takes a person's actions one per
// line from standard input and prints the screen after each. It plays the host's part and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Preferences;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Device
{
    static class Program
    {
        // A person's action that cannot be done (no such view, button, item): printed as "! reason".
        sealed class Fail : Exception
        {
            public Fail(string message) : base(message)
            {
            }
        }

        const string Usage = "actions, one a line:\n"
            + "  tap <text|#id>, long <text|#id>   (tap prefers a key with that label, long a view that is not a key)\n"
            + "  swipe <text|#id> <up|down|left|right|up-left|up-right|down-left|down-right>\n"
            + "  menu <title>, button <text>, type <#id> <text>, set <preference> <value>, back, screen, help, quit\n"
            + "  a bare line taps the view showing that text, else presses that dialog button, else chooses that menu item";

        static readonly string[] Directions = { "up-left", "up-right", "down-left", "down-right", "up", "down", "left", "right" };

        static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "phone");
            Console.WriteLine("phone storage: " + folder + " (one action a line; help lists them)");
            if (!Do(() => Host.Start(typeof(ElriRix.App).Assembly, folder)) || !Do(Host.Launch))
            {
                return 1;
            }
            Print();
            string line;
            while ((line = Prompt()) != null && line.Trim() != "quit")
            {
                // Keys drawn with the app's icon fonts show private-use characters, written \uE802 on screen and in actions.
                line = Regex.Replace(line.TrimEnd('\r'), @"\\u([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + line);
                }
                // The app's own timers (the cursor blink) post redraws: a moment later the screen has caught up.
                Do(() =>
                {
                    Act(line);
                    Host.WaitIdle();
                    System.Threading.Thread.Sleep(120);
                });
                Print();
            }
            Do(Host.Stop);
            return 0;
        }

        static string Prompt()
        {
            if (!Console.IsInputRedirected)
            {
                Console.Write("> ");
            }
            return Console.ReadLine();
        }

        // Runs an action; a Fail is the person's mistake, anything else thrown is the app's crash.
        static bool Do(Action a)
        {
            try
            {
                a();
                Host.WaitIdle();
                return true;
            }
            catch (Fail e)
            {
                Console.WriteLine("! " + e.Message);
            }
            catch (TimeoutException e) when (e.Message == "the app did not become idle")
            {
                Console.WriteLine("! " + e.Message);
            }
            catch (Exception e)
            {
                string at = e.StackTrace?.Split('\n').Select(s => s.Trim()).FirstOrDefault(s => s.StartsWith("at ElriRix") || s.StartsWith("at WelbeRel"));
                Console.WriteLine("!! app crash: " + e.GetType().FullName + ": " + e.Message + (at == null ? "" : " (" + at + ")"));
            }
            return false;
        }

        static void Act(string line)
        {
            int sp = line.IndexOf(' ');
            string verb = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1);
            switch (verb)
            {
                case "tap" when rest != "":
                    Host.Run(() => View.Tap(Find(rest)));
                    break;
                case "long" when rest != "":
                    Host.Run(() => View.LongPress(Find(rest, false)));
                    break;
                case "swipe" when rest.Contains(' '):
                    string dir = rest.Substring(rest.LastIndexOf(' ') + 1), what = rest.Substring(0, rest.LastIndexOf(' '));
                    if (!Directions.Contains(dir))
                    {
                        throw new Fail("no direction " + dir + " (" + string.Join(", ", Directions) + ")");
                    }
                    Host.Run(() =>
                    {
                        View v = Find(what);
                        float dx = dir.EndsWith("left") ? -1.5f : dir.EndsWith("right") ? 1.5f : 0, dy = dir.StartsWith("up") ? -1.5f : dir.StartsWith("down") ? 1.5f : 0;
                        View.Swipe(v, dx * v.Width, dy * v.Height);
                    });
                    break;
                case "menu" when rest != "":
                    Host.Run(() => Menu(rest));
                    break;
                case "button" when rest != "":
                    Host.Run(() => Button(rest));
                    break;
                case "type" when rest.StartsWith("#"):
                    string id = rest.Split(' ')[0], text = rest.Substring(Math.Min(rest.Length, id.Length + 1));
                    Host.Run(() => (Find(id) as EditText ?? throw new Fail(id + " is not a text box")).Text = text);
                    break;
                case "set" when rest != "":
                    Host.Run(() => Set(rest));
                    break;
                case "back" when rest == "":
                    Host.Back();
                    break;
                case "screen" when rest == "":
                    break;
                case "help" when rest == "":
                    Console.WriteLine(Usage);
                    break;
                default:
                    // A view's text, else a dialog button, else a menu item.
                    Host.Run(() =>
                    {
                        View v = null;
                        try
                        {
                            v = Find(line);
                        }
                        catch (Fail) when (HasButton(line) || MenuItems().Any(i => i.Title == line))
                        {
                        }
                        if (v != null)
                        {
                            View.Tap(v);
                        }
                        else if (HasButton(line))
                        {
                            Button(line);
                        }
                        else
                        {
                            Menu(line);
                        }
                    });
                    break;
            }
        }

        // ---- Finding views: in the dialog's view first, then the top activity; first visible match in tree order. ----

        static IEnumerable<View> Tree(View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return v;
            if (v is ViewGroup g)
            {
                foreach (View c in g.Children.ToArray().SelectMany(Tree))
                {
                    yield return c;
                }
            }
        }

        static IEnumerable<View> Roots() => new[] { Host.Dialog?.View, Host.Top?.Window.DecorView }.Where(r => r != null);

        static string IdName(View v) => v.Id != 0 && ResourceTable.Type(v.Id) == "id" ? ResourceTable.Name(v.Id) : null;

        static View Find(string what, bool key = true)
        {
            string name = what.StartsWith("#") && what.Length > 1 ? what.Substring(1) : null;
            var tests = name != null ? new Func<View, bool>[] { v => IdName(v) == name }
                : new Func<View, bool>[] { v => v is TextView t && t.Text == what, v => v is TextView t && t.Text.Trim() == what.Trim() };
            // In the dialog first, then the activity; per test, first a match a finger can reach (on screen, not under a later
            // sibling such as a dimming layer) on a key (or for a long press, not on a key: a result box), then one that takes
            // touches, then one it can reach, then any (scrolled to).
            Func<View, bool> reach = v => v.Shown() && !Covered(v), onKey = v => Target(v) is View t && IsKey(t);
            View found = Roots().Select(r => Tree(r).ToList()).SelectMany(all => tests.SelectMany(test => new Func<View, bool>[]
            {
                v => test(v) && reach(v) && Target(v) != null && onKey(v) == key, v => test(v) && reach(v) && Target(v) != null, v => test(v) && reach(v), test
            }).Select(test => all.FirstOrDefault(test))).FirstOrDefault(v => v != null);
            if (found == null)
            {
                throw new Fail("nothing on screen shows " + what);
            }
            ScrollIntoView(found);
            if (!found.Shown())
            {
                throw new Fail(what + " is off screen");
            }
            return Target(found) ?? found;
        }

        // The view that takes a touch on v: v or the nearest parent that is clickable (a key for its label, a button).
        static View Target(View v)
        {
            for (; v != null; v = v.Parent as View)
            {
                if (v.Clickable || v.LongClickable || v.ContextMenuRegistered)
                {
                    return v;
                }
            }
            return null;
        }

        static bool Covered(View v)
        {
            int[] c = Pos(v);
            int x = c[0] + v.Width / 2, y = c[1] + v.Height / 2;
            for (View child = v; child.Parent is ViewGroup g; child = g)
            {
                foreach (View s in g.Children.Skip(g.Children.IndexOf(child) + 1).Where(s => s.Visibility == ViewStates.Visible))
                {
                    int[] a = Pos(s);
                    if (x >= a[0] && x < a[0] + s.Width && y >= a[1] && y < a[1] + s.Height)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // A view off screen inside a scroll view is scrolled to first, as a person would.
        static void ScrollIntoView(View v)
        {
            if (v.Shown())
            {
                return;
            }
            int x = 0, y = 0;
            for (View c = v; c.Parent is View p; c = p)
            {
                x += c.Left;
                y += c.Top;
                if (p is ScrollView || p is HorizontalScrollView)
                {
                    p.ScrollTo(x - (p.Width - v.Width) / 2, y - (p.Height - v.Height) / 2);
                    x -= p.ScrollX;
                    y -= p.ScrollY;
                }
            }
        }

        // The items of the popup or context menu on screen, else of the toolbar.
        static List<MenuItemImpl> MenuItems() => Host.Popup is MenuBuilder popup ? popup.Items
            : Roots().SelectMany(Tree).OfType<Toolbar>().SelectMany(t => ((MenuBuilder)t.Menu).Items).ToList();

        static void Menu(string title)
        {
            var items = MenuItems();
            MenuItemImpl m = items.FirstOrDefault(i => i.Title == title) ?? items.FirstOrDefault(i => i.Title?.Trim() == title.Trim())
                ?? throw new Fail("no menu item " + title);
            if (!m.Enabled)
            {
                throw new Fail(title + " is disabled");
            }
            if (Host.Popup != null)
            {
                Host.PopupClick(m);
            }
            else
            {
                m.Invoke();
            }
        }

        static bool HasButton(string text) => Host.Dialog?.Buttons.Values.Any(b => b.Text == text) == true;

        static void Button(string text)
        {
            if (!HasButton(text))
            {
                throw new Fail("no dialog button " + text);
            }
            Host.Dialog.Press(text);
        }

        static void Set(string rest)
        {
            var screen = Host.Top as PreferenceActivity ?? throw new Fail("not a settings screen");
            PreferenceItem p = screen.Preferences.Where(x => rest.StartsWith(x.Title + " ") || rest.StartsWith(x.Key + " "))
                .OrderByDescending(x => rest.StartsWith(x.Title + " ") ? x.Title.Length : x.Key.Length).FirstOrDefault()
                ?? throw new Fail("no preference in: " + rest);
            string value = rest.Substring((rest.StartsWith(p.Title + " ") ? p.Title.Length : p.Key.Length) + 1);
            try
            {
                screen.SetPreference(p.Title ?? p.Key, value);
            }
            catch (ArgumentException e) when (e.TargetSite?.DeclaringType == typeof(PreferenceActivity))
            {
                throw new Fail(e.Message);
            }
        }

        // ---- The screen ----

        static void Print()
        {
            var sb = new StringBuilder();
            Do(() => Host.Run(() =>
            {
                try
                {
                    Screen(sb);
                }
                catch (Exception e)
                {
                    sb.AppendLine("! the device could not read the screen: " + e);
                }
            }));
            Console.Write(Regex.Replace(sb.ToString(), "[\uE000-\uF8FF]", m => "\\u" + ((int)m.Value[0]).ToString("X4")));
            Console.Out.Flush();
        }

        static void Screen(StringBuilder sb)
        {
            Activity top = Host.Top;
            sb.AppendLine("== " + (top == null ? "(no activity: home screen)" : top.GetType().Name + ": " + top.Title));
            if (top != null)
            {
                Views(new[] { top.Window.DecorView }, 0, sb);
                foreach (var t in Tree(top.Window.DecorView).OfType<Toolbar>())
                {
                    sb.AppendLine("[menu] " + Titles(((MenuBuilder)t.Menu).Items));
                }
                if (top is PreferenceActivity pa)
                {
                    foreach (PreferenceItem p in pa.Preferences)
                    {
                        sb.AppendLine("[pref] " + p.Title + " = " + pa.ValueOf(p) + (p.Entries == null ? "" : "   (" + string.Join(" | ", p.Entries) + ")"));
                    }
                }
            }
            AlertDialog d = Host.Dialog;
            if (d != null)
            {
                sb.AppendLine("-- dialog" + (d.Title == null ? "" : ": " + d.Title));
                if (!string.IsNullOrEmpty(d.Message))
                {
                    sb.AppendLine(d.Message);
                }
                if (d.View != null)
                {
                    if (d.View.Width == 0)
                    {
                        View.LayoutPass(d.View, Host.ScreenWidth, Host.ScreenHeight);
                    }
                    Views(new[] { d.View }, 1, sb);
                }
                if (d.Buttons.Count > 0)
                {
                    sb.AppendLine("[buttons] " + string.Join(" | ", d.Buttons.Values.Select(b => b.Text)));
                }
            }
            if (Host.Popup is MenuBuilder popup)
            {
                sb.AppendLine("-- menu: " + Titles(popup.Items));
            }
            foreach (string t in Host.Toasts)
            {
                sb.AppendLine("[toast] " + t);
            }
            foreach (var i in Host.OutsideIntents)
            {
                sb.AppendLine("[sent out] " + i);
            }
            Host.Toasts.Clear();
            Host.OutsideIntents.Clear();
        }

        static string Titles(List<MenuItemImpl> items) => string.Join(" | ", items.Select(i => i.Title + (i.Enabled ? "" : " (disabled)")));

        // A key of an on-screen keyboard: a clickable group of labels (CalcButton, SimpleCalcButton).
        static bool IsKey(View v) => v is ViewGroup g && v.Clickable && g.Children.All(c => !(c is ViewGroup)) && g.Children.OfType<TextView>().Any(t => t.Text != "");

        static float Mid(View v) => Pos(v)[1] + v.Height / 2f;

        // What a view shows on one line: a key, a text (a text box in quotes), a group whose texts sit on one line; else null.
        static string Line(View v)
        {
            if (IsKey(v) || v is TextView)
            {
                return IsKey(v) ? Key(v) : v is EditText e ? "\"" + e.Text + "\"" : ((TextView)v).Text.Trim().Replace("\n", " ⏎ ");
            }
            var texts = Tree(v).OfType<TextView>().Where(t => t.Shown() && (t is EditText || t.Text.Trim() != "")).ToList();
            bool one = texts.Count > 0 && !(v is ScrollView) && !Tree(v).Any(IsKey) && texts.All(t => Math.Abs(Mid(t) - Mid(texts[0])) < texts[0].Height / 2f);
            return one ? string.Join("  ", texts.Select(Line)) : null;
        }

        static string Ids(IEnumerable<View> views) => string.Join(" ", views.SelectMany(Tree).Select(IdName).Where(n => n != null).Select(n => "#" + n));

        // The screen in tree order (siblings top to bottom): a view with one line of text (a key, a label, a list row) with
        // the ids in it, side by side with its siblings on the same screen row (a keyboard row, a matrix row); a larger
        // group as its id, then its children, with a note where a scroll view holds more than it shows.
        static void Views(IList<View> views, int depth, StringBuilder sb)
        {
            var done = new HashSet<View>();
            foreach (View c in views.Where(c => c.Visibility == ViewStates.Visible).OrderBy(c => Pos(c)[1]).ToList())
            {
                string line = Line(c), id = IdName(c);
                var row = line == null || done.Contains(c) ? new List<View>()
                    : views.Where(x => x.Shown() && !done.Contains(x) && Pos(x)[1] == Pos(c)[1] && Line(x) is string l && l != "").OrderBy(x => Pos(x)[0]).ToList();
                done.UnionWith(row);
                if (row.Count > 0)
                {
                    string text = string.Join(row.All(IsKey) ? " " : "  ", row.Select(Line)), ids = Ids(row);
                    sb.Append(' ', depth * 2).AppendLine(ids == "" ? text : text + "  " + ids);
                }
                else if (!done.Contains(c) && id != null && c.Shown())
                {
                    sb.Append(' ', depth * 2).AppendLine("#" + id);
                }
                if (line == null && c is ViewGroup g)
                {
                    int inner = id != null && c.Shown() ? depth + 1 : depth, below = g.Children.Select(x => x.Top + x.Height).DefaultIfEmpty(0).Max() - c.Height - c.ScrollY;
                    sb.Append(c is ScrollView && c.ScrollY > 0 ? new string(' ', inner * 2) + "(more above)\n" : "");
                    Views(g.Children, inner, sb);
                    sb.Append(c is ScrollView && below > 0 ? new string(' ', inner * 2) + "(more below)\n" : "");
                }
            }
        }

        static int[] Pos(View v)
        {
            var at = new int[2];
            v.GetLocationOnScreen(at);
            return at;
        }

        // A key: its middle label, then the corner labels by where they sit (the swipe directions that type them).
        static string Key(View key)
        {
            int[] k = Pos(key);
            var labels = ((ViewGroup)key).Children.OfType<TextView>().Where(t => t.Visibility == ViewStates.Visible && t.Text.Trim() != "").Select(t =>
            {
                int[] a = Pos(t);
                float dx = a[0] + t.Width / 2f - k[0] - key.Width / 2f, dy = a[1] + t.Height / 2f - k[1] - key.Height / 2f;
                string corner = Math.Abs(dx) < key.Width / 6f || Math.Abs(dy) < key.Height / 8f ? "" : (dy < 0 ? "↖↗" : "↙↘")[dx < 0 ? 0 : 1].ToString();
                return (corner, t.Text.Trim());
            }).OrderBy(l => "↖↗↙↘".IndexOf(l.corner)).ToList();
            string corners = string.Join(" ", labels.Where(l => l.corner != "").Select(l => l.corner + l.Item2));
            return "[" + string.Join(" ", labels.Where(l => l.corner == "").Select(l => l.Item2)) + (corners == "" ? "" : " " + corners) + "]";
        }
    }
}

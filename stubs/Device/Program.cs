// The stand-in phone: starts ElriRix on the stand-in Android host (stubs/Android), takes a person's actions one per
// line from standard input and prints the screen after each. It plays the host's part and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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

        const string Usage = "actions: tap|long <text|#id>, swipe <text|#id> <up|down|left|right|up-left|up-right|down-left|down-right>, "
            + "menu <title>, button <text>, type <#id> <text>, set <preference> <value>, back, screen, quit; a bare line taps that text";

        static readonly string[] Directions = { "up-left", "up-right", "down-left", "down-right", "up", "down", "left", "right" };

        static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "phone");
            Console.WriteLine("phone storage: " + folder);
            if (!Do(() => Host.Start(typeof(ElriRix.App).Assembly, folder)) || !Do(Host.Launch))
            {
                return 1;
            }
            Print();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                line = line.TrimEnd('\r');
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                Do(() => Act(line));
                Print();
            }
            Do(Host.Stop);
            return 0;
        }

        // Runs an action; a Fail is the person's mistake, anything else thrown is the app's crash.
        static bool Do(Action a)
        {
            try
            {
                a();
                // The app's own timers (the cursor blink) post redraws: a moment later the screen has caught up.
                Host.WaitIdle();
                System.Threading.Thread.Sleep(120);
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
                    Host.Run(() => View.LongPress(Find(rest)));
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
                    Host.Run(() =>
                    {
                        if (Host.Dialog == null || !Host.Dialog.Buttons.Values.Any(b => b.Text == rest))
                        {
                            throw new Fail("no dialog button " + rest);
                        }
                        Host.Dialog.Press(rest);
                    });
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
                    Host.Run(() => View.Tap(Find(line)));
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

        static View Find(string what)
        {
            string name = what.StartsWith("#") && what.Length > 1 ? what.Substring(1) : null;
            var tests = name != null ? new Func<View, bool>[] { v => IdName(v) == name }
                : new Func<View, bool>[] { v => v is TextView t && t.Text == what, v => v is TextView t && t.Text.Trim() == what.Trim() };
            View found = tests.SelectMany(test => Roots().Select(r => Tree(r).FirstOrDefault(test))).FirstOrDefault(v => v != null);
            if (found == null)
            {
                throw new Fail("nothing on screen shows " + what);
            }
            ScrollIntoView(found);
            if (!found.Shown())
            {
                throw new Fail(what + " is off screen");
            }
            // The finger lands on the label; gestures are sized by the clickable view that takes them (a key, a button).
            for (View v = found; v != null; v = v.Parent as View)
            {
                if (v.Clickable || v.LongClickable || v.ContextMenuRegistered)
                {
                    return v;
                }
            }
            return found;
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
                    Host.WaitIdle();
                }
            }
        }

        static void Menu(string title)
        {
            if (Host.Popup is MenuBuilder popup)
            {
                MenuItemImpl item = popup.Items.FirstOrDefault(i => i.Title == title) ?? popup.Items.FirstOrDefault(i => i.Title?.Trim() == title.Trim())
                    ?? throw new Fail("the menu has no item " + title);
                var click = Host.PopupClick;
                Host.Popup = null;
                Host.PopupClick = null;
                click?.Invoke(item);
                return;
            }
            var items = Roots().SelectMany(Tree).OfType<Toolbar>().SelectMany(t => ((MenuBuilder)t.Menu).Items).ToList();
            MenuItemImpl m = items.FirstOrDefault(i => i.Title == title) ?? items.FirstOrDefault(i => i.Title?.Trim() == title.Trim())
                ?? throw new Fail("no menu item " + title);
            if (!m.Enabled)
            {
                throw new Fail(title + " is disabled");
            }
            m.Invoke();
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
                screen.SetPreference(p.Key, value);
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
            Do(() => Host.Run(() => Screen(sb)));
            Console.Write(sb.ToString());
            Console.Out.Flush();
        }

        static void Screen(StringBuilder sb)
        {
            Activity top = Host.Top;
            sb.AppendLine("== " + (top == null ? "(no activity: home screen)" : top.GetType().Name + ": " + top.Title));
            if (top != null)
            {
                Views(top.Window.DecorView, 0, sb);
                foreach (var t in Tree(top.Window.DecorView).OfType<Toolbar>())
                {
                    sb.AppendLine("[menu] " + string.Join(" | ", ((MenuBuilder)t.Menu).Items.Select(i => i.Title + (i.Enabled ? "" : " (disabled)"))));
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
                    Views(d.View, 1, sb);
                }
                sb.AppendLine("[buttons] " + string.Join(" | ", d.Buttons.Values.Select(b => b.Text)));
            }
            if (Host.Popup is MenuBuilder popup)
            {
                sb.AppendLine("-- menu: " + string.Join(" | ", popup.Items.Select(i => i.Title + (i.Enabled ? "" : " (disabled)"))));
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

        // A key of an on-screen keyboard: a clickable group of labels (CalcButton, SimpleCalcButton).
        static bool IsKey(View v) => v is ViewGroup g && v.Clickable && g.Children.All(c => !(c is ViewGroup)) && g.Children.OfType<TextView>().Any(t => t.Text != "");

        // The text of each view on screen in tree order, with its id; the keys of one keyboard as rows, one line each.
        static void Views(View v, int depth, StringBuilder sb)
        {
            if (v.Visibility != ViewStates.Visible || !v.Shown() && !(v is ViewGroup))
            {
                return;
            }
            string id = IdName(v), text = (v as TextView)?.Text;
            if (IsKey(v))
            {
                var g = (ViewGroup)v.Parent;
                if (g.Children.FirstOrDefault(k => k.Visibility == ViewStates.Visible && k.Shown() && IsKey(k)) == v)
                {
                    foreach (var row in g.Children.Where(k => k.Visibility == ViewStates.Visible && k.Shown() && IsKey(k)).GroupBy(k => Pos(k)[1]).OrderBy(r => r.Key))
                    {
                        sb.Append(' ', depth * 2).AppendLine(string.Join(" ", row.OrderBy(k => Pos(k)[0]).Select(Key)));
                    }
                }
                return;
            }
            if (!string.IsNullOrEmpty(text) || id != null && v.Shown())
            {
                depth++;
                sb.Append(' ', depth * 2 - 2).Append(text?.Replace("\n", " ⏎ ")).AppendLine(id == null ? "" : (string.IsNullOrEmpty(text) ? "#" : "  #") + id);
            }
            if (v is ViewGroup vg)
            {
                foreach (View c in vg.Children.ToArray())
                {
                    Views(c, depth, sb);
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

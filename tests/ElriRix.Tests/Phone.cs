using Android.Views;
using Android.Widget;
using StandIn;
using WelbeRel;

namespace ElriRix.Tests
{
    // A person's hands on the stand-in host, through the same host calls the device makes.
    static class Phone
    {
        public static IEnumerable<View> Tree(View v) =>
            v == null || v.Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
            : new[] { v }.Concat(v is ViewGroup g ? g.Children.ToArray().SelectMany(Tree) : Enumerable.Empty<View>());

        public static IEnumerable<View> Screen => new[] { Host.Dialog?.View, Host.Top?.Window.DecorView }.SelectMany(Tree);

        public static T Id<T>(string name) where T : View => Screen.OfType<T>().First(v => v.Id == ResourceTable.Id("id", name));

        // A key of the screen's keyboard by its label, else the first view showing that text.
        public static View Find(string text) =>
            Tree(Screen.FirstOrDefault(v => v.GetType().Name == "MyKeyboard")).OfType<TextView>().FirstOrDefault(t => t.Text == text && t.Shown())
            ?? Screen.OfType<TextView>().First(t => t.Text == text);

        public static void Tap(params string[] texts)
        {
            foreach (string text in texts)
                Host.Run(() => View.Tap(Find(text)));
        }

        public static void Long(View v) => Host.Run(() => View.LongPress(v));

        public static void Swipe(string key, int x, int y) => Host.Run(() =>
        {
            View v = Find(key);
            while (!v.Clickable)
                v = (View)v.Parent; // the key, not its label
            View.Swipe(v, 1.5f * x * v.Width, 1.5f * y * v.Height);
        });

        public static void Menu(string title) => Host.Run(() =>
        {
            var items = Host.Popup is MenuBuilder popup ? popup.Items : Screen.OfType<Android.Support.V7.Widget.Toolbar>().SelectMany(t => ((MenuBuilder)t.Menu).Items);
            var item = items.First(i => i.Title == title);
            if (Host.Popup != null)
                Host.PopupClick(item);
            else
                item.Invoke();
        });

        // The boxes of a calculator sheet: formulas and results as the app keeps them.
        public static string[] Boxes(string sheet = "TextBlockX") =>
            ((ViewGroup)Id<View>(sheet)).Children.OfType<AdvancedTextBox>().Select(b => b.Content.Trim()).ToArray();

        public static string Texts => string.Join("\n", Screen.OfType<TextView>().Select(t => t.Text));
    }
}

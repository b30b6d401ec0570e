using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace ElriRix.Controls
{
    /// <summary>
    /// Lists App.Store.History directly; items are not exposed through GetItem or stable ids, and
    /// the list must be notified when the history changes.
    /// </summary>
    public class HistoryAdapter : BaseAdapter
    {
        Context ctx;

        public HistoryAdapter (Context cont)
        {
            ctx = cont;
        }
        public override int Count
        {
            get
            {
                return App.Store.History.Count;
            }
        }
        public override Java.Lang.Object GetItem (int position)
        {
            return null;
        }
        public override long GetItemId (int position)
        {
            return 0;
        }
        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            var item = convertView;

            // Inflating without a parent means layout params in the root of the item layout are
            // ignored.
            if (item == null)
                item = LayoutInflater.From (ctx).Inflate (Resource.Layout.ListItemHistory, null);

            var math = item.FindViewById<WelbeRel.AdvancedTextBox> (Resource.Id.HistoryMath);
            var res = item.FindViewById<WelbeRel.AdvancedTextBox> (Resource.Id.HistoryResult);
            var date = item.FindViewById<TextView> (Resource.Id.HistoryDate);

            // Applied on every bind because a recycled view may carry an older font size.
            math.FontSize = (float)App.Store.Settings.GetSettingsFontSize ();
            res.FontSize = (float)App.Store.Settings.GetSettingsFontSize ();
            res.IsResult = true;

            math.Content = App.Store.History[position].equ;
            // Results are printed in the short form with the configured number length, so long
            // results may not show all digits; one kept without its value (a matrix or list read
            // back from the file, an error) shows its result text.
            res.Content = App.Store.History[position].RES?.ToString (App.Store.Settings.NumLenght, ElriRix.PrintType.Short) ?? App.Store.History[position].result;
            date.Text = App.Store.History[position].time;
            date.SetTextColor (Android.Graphics.Color.Black);
            return item;
        }
    }
}

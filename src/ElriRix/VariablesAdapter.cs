/*
 * Supplies a list of 26 variable rows. Each row shows a name from App.VARS_NAMES and the matching
 * stored value, formatted with the current number length and font size.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelbeRel;

using Android.Graphics;

using ElriRix;
using Android.Preferences;
using Android.OS;



namespace ElriRix
{
	public class VariablesAdapter : BaseAdapter
	{
		Context ctx;

		public VariablesAdapter(Context cont)
		{
			ctx = cont;
		}

		public override int Count
		{
			get
			{
				// Fixed count, so App.VARS_NAMES and App.Store.Data.variables must each have at
				// least 26 entries, since position indexes both.
				return 26;
			}
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return 0;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View ProgView = convertView;
			// A recycled row view is reused; a new one is inflated only when none is given.
			if (ProgView == null)
			{
				ProgView = LayoutInflater.From(ctx).Inflate(Resource.Layout.variables_list, null);
			}

			AdvancedTextBox Name = (AdvancedTextBox)ProgView.FindViewById(Resource.Id.VarName);
			AdvancedTextBox Value = (AdvancedTextBox)ProgView.FindViewById(Resource.Id.VarValue);

			Name.FontSize = (float)App.Store.Settings.GetSettingsFontSize();
			Value.FontSize = (float)App.Store.Settings.GetSettingsFontSize();

			Value.IsResult = true;

			Name.Content = App.VARS_NAMES[position].ToString();
			Value.Content = App.Store.Data.variables[position].ToString(App.Store.Settings.NumLenght, PrintType.Short);

			return ProgView;
		}
	}
}

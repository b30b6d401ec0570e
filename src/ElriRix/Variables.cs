/*
 * Shows a bare ListView, built in code with no layout file, whose rows come from a
 * VariablesAdapter for this activity.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;

namespace ElriRix
{
	[Activity(Theme = "@style/MyTheme.All", Label = "Variables")]
	public class Variables : AppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(new ListView(this) { Adapter = new VariablesAdapter(this) });
		}
	}
}

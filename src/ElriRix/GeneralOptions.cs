using Android.Content;
using Android.OS;
using Android.Preferences;
using WelbeRel;

namespace ElriRix
{
	/// <summary>
	/// The settings screen: each changed preference is written into App.Store.Settings (the number
	/// length when the screen pauses), which App saves when this screen pauses.
	/// </summary>
	public partial class GeneralOptions
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			AddPreferencesFromResource(Resource.Xml.preferences);
			sp = PreferenceManager.GetDefaultSharedPreferences(this);
		}

		protected override void OnResume()
		{
			base.OnResume();
			sp.RegisterOnSharedPreferenceChangeListener(this);
		}

		public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
		{
			var settings = App.Store.Settings;
			switch (key)
			{
				case "TextSize": settings.TextSize = int.TryParse(sharedPreferences.GetString(key, ""), out int size) ? size : settings.TextSize; break;
				case "ModeType": settings.ModeType = (HistType)int.Parse(sharedPreferences.GetString(key, "1")); break;
				case "angle": settings.angle = (AngleType)int.Parse(sharedPreferences.GetString(key, "0")); break;
				case "Theme": settings.Theme = (ThemeMode)int.Parse(sharedPreferences.GetString(key, "0")); break;
				case "color": settings.color = sharedPreferences.GetBoolean(key, true); break;
			}
		}
	}
}

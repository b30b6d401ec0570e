/*
 * Keeps a first-launch flag in a private SharedPreferences file. isFirstTimeLaunch returns true
 * until setFirstTimeLaunch stores a value, and Commit writes that value synchronously.
 */
using Android.Content;

namespace ElriRix
{
	public class Prefs
	{
		Context _context;

		//shared pref mode
		int PRIVATE_MODE = 0;

		// Shared preferences file name
		static string PREF_NAME = "spaceo-demo";

		static string IS_FIRST_TIME = "IsFirstTime";

		ISharedPreferences pref;
		ISharedPreferencesEditor editor;



		// constructor
		public Prefs(Context context)
		{
			this._context = context;
			pref = _context.GetSharedPreferences(PREF_NAME, FileCreationMode.Private);
			editor = pref.Edit();
		}

		public void setFirstTimeLaunch(bool isFirstTime)
		{
			editor.PutBoolean(IS_FIRST_TIME, isFirstTime);
			editor.Commit();
		}

		public bool isFirstTimeLaunch()
		{
			return pref.GetBoolean(IS_FIRST_TIME, true);
		}

	}
}

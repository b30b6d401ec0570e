/*
 * Decides on each call to show whether to put up a rate-this-app dialog. It counts launches and
 * remembers the first launch time in a private shared-preferences group. The constructors fill
 * every setting with defaults, which the set methods may replace before show is called. show
 * builds a view intent from the target URI and package name. It returns null when no activity can
 * handle that intent or the never flag is stored, and otherwise opens the dialog once both the
 * launch and day thresholds are met. The three dialog buttons route through one listener class
 * back to methods that store the never flag or move the first launch time.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;

namespace ElriRix.Controls
{
    public class AppRater
    {
        /// <summary>
        /// Used for string resources, preferences, the package manager, the dialog builder and
        /// starting the rating activity.
        /// </summary>
        private Context mContext;

        private string mPackageName;
        private int mDaysBeforePrompt;
        private int mLaunchesBeforePrompt;
        private string mTargetUri;

        private string mText_title;
        private string mText_explanation;
        private string mText_buttonNow;
        private string mText_buttonLater;
        private string mText_buttonNever;

        private string mPrefGroup;
        private string mPreference_dontShow;
        private string mPreference_launchCount;
        private string mPreference_firstLaunch;

        /// <summary>
        /// Built by createTargetIntent in show and demo; buttonNowClick starts it, so it is only
        /// set once one of those two has run.
        /// </summary>
        private Intent mTargetIntent;
        static private string DEFAULT_PREF_GROUP = "app_rater";
        static private string DEFAULT_PREFERENCE_DONT_SHOW = "flag_dont_show";
        static private string DEFAULT_PREFERENCE_LAUNCH_COUNT = "launch_count";
        static private string DEFAULT_PREFERENCE_FIRST_LAUNCH = "first_launch_time";
        /// <summary>
        /// createTargetIntent fills {0} with the package name through string.Format, so a URI given
        /// to setTargetUri goes through the same formatting and any braces in it must be valid
        /// placeholders.
        /// </summary>
        static private string DEFAULT_TARGET_URI = "market://details?id={0}";
        static private string DEFAULT_TEXT_TITLE = "Rate this app";
        static private string DEFAULT_TEXT_EXPLANATION = "Has this app convinced you? We would be very happy if you could rate our application on Google Play. Thanks for your support!";
        static private string DEFAULT_TEXT_NOW = "Rate now";
        static private string DEFAULT_TEXT_LATER = "Later";
        static private string DEFAULT_TEXT_NEVER = "No, thanks";

        /// <summary>
        /// With these defaults the dialog needs at least the fifth counted launch and two days
        /// since the first one.
        /// </summary>
        private static int DEFAULT_DAYS_BEFORE_PROMPT = 2;
        private static int DEFAULT_LAUNCHES_BEFORE_PROMPT = 5;

        public AppRater (Context context)
            : this(context, context.PackageName)
        {

        }

        public AppRater (Context context, string packageName)
        {
            if (context == null)
            {
                throw new Java.Lang.RuntimeException ("context may not be null");
            }

            mContext = context;
            mPackageName = packageName;
            mDaysBeforePrompt = DEFAULT_DAYS_BEFORE_PROMPT;
            mLaunchesBeforePrompt = DEFAULT_LAUNCHES_BEFORE_PROMPT;
            mTargetUri = DEFAULT_TARGET_URI;

            mText_title = DEFAULT_TEXT_TITLE;
            mText_explanation = DEFAULT_TEXT_EXPLANATION;
            mText_buttonNow = DEFAULT_TEXT_NOW;
            mText_buttonLater = DEFAULT_TEXT_LATER;
            mText_buttonNever = DEFAULT_TEXT_NEVER;

            mPrefGroup = DEFAULT_PREF_GROUP;
            mPreference_dontShow = DEFAULT_PREFERENCE_DONT_SHOW;
            mPreference_launchCount = DEFAULT_PREFERENCE_LAUNCH_COUNT;
            mPreference_firstLaunch = DEFAULT_PREFERENCE_FIRST_LAUNCH;
        }

        /// <summary>
        /// No range check: zero or a negative value makes the day test pass at once.
        /// </summary>
        public void setDaysBeforePrompt (int days)
        {
            mDaysBeforePrompt = days;
        }

        /// <summary>
        /// A value of 1 or less lets the launch test pass on the first counted launch, since the
        /// count is raised before it is compared.
        /// </summary>
        public void setLaunchesBeforePrompt (int launches)
        {
            mLaunchesBeforePrompt = launches;
        }

        public void setTargetUri (string uri)
        {
            mTargetUri = uri;
        }

        public void setPhrases (string title, string explanation, string buttonNow, string buttonLater, string buttonNever)
        {
            mText_title = title;
            mText_explanation = explanation;
            mText_buttonNow = buttonNow;
            mText_buttonLater = buttonLater;
            mText_buttonNever = buttonNever;
        }

        /// <summary>
        /// Each id is looked up on its own, so one failed lookup falls back to just that default
        /// while the others keep their resource strings.
        /// </summary>
        public void setPhrases (int title, int explanation, int buttonNow, int buttonLater, int buttonNever)
        {

            try {
                mText_title = mContext.GetString (title);
            } catch (Exception e) {
                mText_title = DEFAULT_TEXT_TITLE;
            }

            try {
                mText_explanation = mContext.GetString (explanation);
            } catch (Exception e) {
                mText_explanation = DEFAULT_TEXT_EXPLANATION;
            }

            try {
                mText_buttonNow = mContext.GetString (buttonNow);
            } catch (Exception e) {
                mText_buttonNow = DEFAULT_TEXT_NOW;
            }

            try {
                mText_buttonLater = mContext.GetString (buttonLater);
            } catch (Exception e) {
                mText_buttonLater = DEFAULT_TEXT_LATER;
            }

            try {
                mText_buttonNever = mContext.GetString (buttonNever);
            } catch (Exception e) {
                mText_buttonNever = DEFAULT_TEXT_NEVER;
            }
        }

        /// <summary>
        /// After a change the counters and flag are read and written under the new keys, so values
        /// stored under the old keys are no longer seen.
        /// </summary>
        public void setPreferenceKeys (string group, string dontShow, string launchCount, string firstLaunchTime)
        {
            mPrefGroup = group;
            mPreference_dontShow = dontShow;
            mPreference_launchCount = launchCount;
            mPreference_firstLaunch = firstLaunchTime;
        }

        private void createTargetIntent ()
        {
            mTargetIntent = new Intent (Intent.ActionView, Android.Net.Uri.Parse (string.Format (mTargetUri, mPackageName)));
        }

        public AlertDialog show ()
        {
            createTargetIntent ();
            // Returning here happens before preferences are read, so launches are not counted
            // while nothing can handle the target.
            if (mContext.PackageManager.QueryIntentActivities (mTargetIntent, 0).Count <= 0)
            {
                return null;
            }

            ISharedPreferences prefs = mContext.GetSharedPreferences (mPrefGroup, FileCreationMode.Private);
            // This editor is shared: it records the count here, then goes to the dialog and its
            // buttons, which write through it again later.
            ISharedPreferencesEditor editor = prefs.Edit ();
            // Once the never flag is set, the count and first launch time stop changing.
            if (prefs.GetBoolean (mPreference_dontShow, false))
            {
                return null;
            }

            // The count rises on every call that gets past the checks above, whether or not a
            // dialog follows.
            long launch_count = prefs.GetLong (mPreference_launchCount, 0);
            launch_count ++;
            editor.PutLong (mPreference_launchCount, launch_count);

            long first_launch = prefs.GetLong (mPreference_firstLaunch, 0);
            // Zero means no time is stored yet, so the first counted call stamps the current time.
            if (first_launch == 0)
            {
                first_launch = CurrentTimeMillis ();
                editor.PutLong (mPreference_firstLaunch, first_launch);
            }

            // Count and time are saved before the dialog is tried, so they persist even if it
            // fails.
            savePreferences (editor);
            AlertDialog dialog = null;
            if (launch_count >= mLaunchesBeforePrompt) {
                // 86400000 is the number of milliseconds in a day, and the long cast keeps the
                // product in 64 bits. With the default of 2 days, the dialog appears once now
                // reaches first_launch + 172800000.
                if (CurrentTimeMillis () >= first_launch + (mDaysBeforePrompt * (long)86400000)) {
                    // Any exception from building or showing the dialog yields null instead of
                    // leaving show.
                    try {
                        dialog = showDialog (mContext, editor, first_launch);
                    } catch (Exception e) {
                        dialog = null;
                    }
                }
            }
            return dialog;
        }

        static readonly DateTime Jan1st1970 = new DateTime
     (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Milliseconds since the Unix epoch in UTC, the same scale as the stored first launch
        /// time.
        /// </summary>
        public static long CurrentTimeMillis ()
        {
            return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
        }

        /// <summary>
        /// Skips the intent check, the never flag and the counters, and shows the dialog at once.
        /// Its buttons still write to the same preferences, so choosing one here changes what show
        /// does later.
        /// </summary>
        public AlertDialog demo ()
        {
            createTargetIntent ();

            ISharedPreferences prefs = mContext.GetSharedPreferences (mPrefGroup, FileCreationMode.Private);
            ISharedPreferencesEditor editor = prefs.Edit ();
            return showDialog (mContext, editor, AppRater.CurrentTimeMillis ());
        }

        /// <summary>
        /// Commit writes synchronously; Apply, available from Gingerbread on, writes in the
        /// background. The platform version decides which one is used.
        /// </summary>
        private static void savePreferences (ISharedPreferencesEditor editor)
        {
            if (editor != null)
            {
                if (Build.VERSION.SdkInt < BuildVersionCodes.Gingerbread)
                {
                    editor.Commit ();
                }
                else
                {
                    editor.Apply ();
                }
            }
        }

        private static void closeDialog (IDialogInterface dialog)
        {
            if (dialog != null)
            {
                dialog.Dismiss ();
            }
        }

        private void setDontShow (ISharedPreferencesEditor editor)
        {
            if (editor != null)
            {
                editor.PutBoolean (mPreference_dontShow, true);
                savePreferences (editor);
            }
        }

        private void setFirstLaunchTime (ISharedPreferencesEditor editor, long time)
        {
            if (editor != null)
            {
                editor.PutLong (mPreference_firstLaunch, time);
                savePreferences (editor);
            }
        }

        /// <summary>
        /// One listener class serves all three buttons; type picks the action and the which
        /// argument is ignored.
        /// </summary>
        class ButtonClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener
        {
            int type = -1;
            ISharedPreferencesEditor editor;
            Context context;
            long firstLaunchTime;
            AppRater apprater;
            public ButtonClickListener (int _type, ISharedPreferencesEditor _editor, Context _context, long _firstLaunchTime, AppRater _apprater) : base ()
            {
                type = _type;
                editor = _editor;
                context = _context;
                firstLaunchTime = _firstLaunchTime;
                apprater = _apprater;
            }
            public void OnClick (IDialogInterface dialog, int which)
            {
                // The numbers must match those passed in showDialog: 0 later, 1 now, 2 never. Any
                // other value does nothing.
                switch (type)
                {
                    case 0:
                        apprater.buttonLaterClick (editor, dialog, firstLaunchTime);
                        break;
                    case 1:
                        apprater.buttonNowClick (editor, dialog, context);
                        break;
                    case 2:
                        apprater.buttonNeverClick (editor, dialog);
                        break;
                }
            }
        }
        
        /// <summary>
        /// The never flag is stored before the store is opened, so the prompt does not return after
        /// the user chose to rate.
        /// </summary>
        private void buttonNowClick (ISharedPreferencesEditor editor, IDialogInterface dialog, Context context)
        {
            setDontShow (editor);

            closeDialog (dialog);

            context.StartActivity (mTargetIntent);
        }
        /// <summary>
        /// Moves the stored start so that the day window ends one day from now, so the prompt
        /// returns a day later, provided the launch count is still reached.
        /// </summary>
        private void buttonLaterClick (ISharedPreferencesEditor editor, IDialogInterface dialog, long firstLaunchTime)
        {
            // Example with the default 2 days: the stored time becomes now + 86400000 − 172800000
            // = now − 86400000, so the day test passes after one more day. The launch count is
            // left as it is, so only the day test holds the prompt back.
            setFirstLaunchTime (editor, CurrentTimeMillis () + (long)86400000 - (mDaysBeforePrompt * (long)86400000));

            closeDialog (dialog);
        }
        /// <summary>
        /// Stores the same flag as Rate now but opens nothing.
        /// </summary>
        private void buttonNeverClick (ISharedPreferencesEditor editor, IDialogInterface dialog)
        {
            setDontShow (editor);

            closeDialog (dialog);
        }
        

        /// <summary>
        /// Later is the neutral button, Rate now the positive one and Never the negative one.
        /// builder.Show displays the dialog and returns it.
        /// </summary>
        private AlertDialog showDialog (Context context, ISharedPreferencesEditor editor, long firstLaunchTime)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder (context);

            builder.SetTitle (mText_title);
            builder.SetMessage (mText_explanation);
            builder.SetNeutralButton (mText_buttonLater, new ButtonClickListener (0, editor, context, firstLaunchTime, this));
            builder.SetPositiveButton (mText_buttonNow, new ButtonClickListener (1, editor, context, firstLaunchTime, this));
            builder.SetNegativeButton (mText_buttonNever, new ButtonClickListener (2, editor, context, firstLaunchTime, this));
            return builder.Show ();
        }
        
    }
}

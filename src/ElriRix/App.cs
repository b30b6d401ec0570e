/*
 * Sets up process-wide state when the Android application starts, and exposes that state through
 * static members. OnCreate first stores the application context and instance. It then registers
 * crash and usage reporting and registers itself for activity lifecycle callbacks. Next it builds
 * the shared _Store, loads settings, data and history in that order, and finally creates the
 * keyboard settings. Other code reaches the store, keyboard settings, resources and log through
 * these statics, so they depend on OnCreate having run. When GeneralOptions or Matrix_set_up
 * pauses, the matching part of the store is written back.
 */
using Android.App;
using Android.Content;
using Android.Views;
using WelbeRel;

using Android.Widget;

using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Graphics;

using System;
using Android.Preferences;
using Android.Media;
using static Android.Resource;

using Color = Android.Graphics.Color;
using System.Linq;
using Microsoft.Azure.Mobile;
using Microsoft.Azure.Mobile.Analytics;
using Microsoft.Azure.Mobile.Crashes;

namespace ElriRix
{
    /// <summary>
    /// Debuggable = false marks the application as not debuggable in the generated manifest.
    /// </summary>
    [global::Android.App.ApplicationAttribute(Debuggable = false)]
    public class App : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// The application context is kept statically so that static helpers such as loader,
        /// GetResourceId and _Store's preference access can reach resources and preferences without
        /// an instance. It is null until OnCreate assigns it.
        /// </summary>
        private static Context context;
        private Prefs prefs;

        private static Application app;

        /// <summary>
        /// The running version string. _Store compares the version saved in settings with it to
        /// detect an update, and writes it into freshly created settings.
        /// </summary>
        public static string Version = "3.8.0";

        public static WelbeRel._Store Store;

        public static WelbeRel.keyboardsettings KeyboardSettings;

        public string CopyPasteBuffer;

        /// <summary>
        /// Its 26 letters set the size of the per-letter collections: _Data.Init and
        /// _Store.LoadData create Length + 1 entries, that is 27.
        /// </summary>
        public static string VARS_NAMES = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public static string SYMBOL_MULTIPLY = "×";

        /// <summary>
        /// Constructor taking a JNI handle, which Xamarin.Android needs in order to create the
        /// managed wrapper for the Java application object.
        /// </summary>
        public App(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
        {
            
        }

        public override async void OnCreate()
        {
            base.OnCreate();
           
            // context must be assigned before the store is loaded, because _LoadSettings reads
            // shared preferences through AppContext.
            context = ApplicationContext;
            app = this;
            prefs = new Prefs(this);
            HockeyApp.Android.CrashManager.Register(this, "<HOCKEYAPP_APP_ID>");
            HockeyApp.Android.Metrics.MetricsManager.Register(this, this, "<HOCKEYAPP_APP_ID>");

            MobileCenter.Start("<MOBILE_CENTER_APP_SECRET>", typeof(Analytics), typeof(Crashes));
            // Registering here makes OnActivityPaused run for every activity of the app, which is
            // how settings and data get saved.
            RegisterActivityLifecycleCallbacks(this);
            try
            {
                // Settings are loaded first, then data, then history. Any exception skips the
                // remaining steps and is only logged by its message, leaving Store with whatever
                // was loaded so far.
                Store = new _Store();
                Store._LoadSettings();
                await Store.LoadData();
                Store.History.Load();
                AppendLog("3");
            }
            catch (Exception ex)
            {
                AppendLog(ex.Message);
            }
            // Keyboard settings are created after loading, so SimpleCalcButton, which reads them
            // in Initialize, depends on this line having run.
            KeyboardSettings = new keyboardsettings { CornerRadius = 2 };
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        /// <summary>
        /// Resources of the stored application context; this throws a null reference exception if
        /// used before OnCreate sets context.
        /// </summary>
        public static Resources loader => context.Resources;

        /// <summary>
        /// Looks up a string resource id by name. Android's GetIdentifier gives 0 when no such
        /// resource exists, while -1 is returned only when the lookup itself throws, for example
        /// before context is set.
        /// </summary>
        public static int GetResourceId(string pVariableName)
        {
            try
            {
                return loader.GetIdentifier(pVariableName, "string", context.PackageName);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        #region Lifecycle

        public void OnActivityCreated(Activity activity, global::Android.OS.Bundle savedInstanceState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        /// <summary>
        /// Which save runs depends on the type of the activity being paused: settings when leaving
        /// GeneralOptions, data when leaving Matrix_set_up. A pause of any other activity saves
        /// nothing.
        /// </summary>
        public async void OnActivityPaused(Activity activity) // нужно сохранить текущее состояние настроек, переменных и матриц
        {
            if (activity is GeneralOptions)
            {
                await Store.SaveSettings();
            }
            if (activity is Matrix_set_up)
            {
                await Store.SaveData();
            }
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, global::Android.OS.Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
        #endregion
        #region helpers
        // для получения текущего контекста
        public static Context AppContext => context;
        /// <summary>
        /// Appends one line of the form "&lt;current date and time&gt;: text" to the log file,
        /// creating the file first if it is missing. I/O errors are printed and are never thrown to
        /// the caller.
        /// </summary>
        public static void AppendLog(string text)
        {
            Java.IO.File logFile = new Java.IO.File("sdcard/log.file");
            if (!logFile.Exists())
            {
                try
                {
                    logFile.CreateNewFile();
                }
                catch (Java.IO.IOException e)
                {
                    e.PrintStackTrace();
                }
            }
            try
            {
                //BufferedWriter for performance, true to set append to file flag
                Java.IO.BufferedWriter buf = new Java.IO.BufferedWriter(new Java.IO.FileWriter(logFile, true));
                buf.Append(System.DateTime.Now.ToString() + ": " + text);
                buf.NewLine();
                buf.Close();
            }
            catch (Java.IO.IOException e)
            {
                e.PrintStackTrace();
            }

        }
        #endregion
        #region Preferences
        // Gets
        public static global::Android.App.Application getApp()
        {
            return app;
        }

        /// <summary>
        /// Returns the Prefs instance created in OnCreate, or the one last passed to setPrefs.
        /// </summary>
        public Prefs getPrefs()
        {
            return prefs;
        }

        // Sets
        public void setPrefs(Prefs prefs)
        {
            this.prefs = prefs;
        }
        #endregion
    }
}

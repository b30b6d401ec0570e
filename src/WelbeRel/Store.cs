/*
 * Keeps the calculator's persisted state and loads and saves it. _Settings is serialized as one
 * JSON string under the key "Settings" in private shared preferences. _Store holds those settings
 * together with _Data, kept as JSON in Calculator.data in the personal folder, and _History, kept
 * in History.data. Loading settings also counts starts and detects a changed app version. Loading
 * data fills in missing collections and rewrites old function names in history.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using System;
using Android.Content;
using Newtonsoft.Json.Linq;
using Android.Preferences;

using ElriRix;
using Android.Views;
using Microsoft.Azure.Mobile.Analytics;
using HockeyApp;
using System.Runtime.CompilerServices;
using System.Dynamic;
using System.ComponentModel;

namespace WelbeRel
{
    /// <summary>
    /// Public fields and properties are what Json.NET writes and reads. Renaming any of them makes
    /// values saved under the old name fall back to the defaults given here.
    /// </summary>
    public sealed class _Settings : INotifyPropertyChanged
    {
        public bool sounds = true;
        public bool vibrate = true;
        public bool first = true;
        public bool update = false;
        public bool rate = false;

        public bool BackgoundImage = false;

        /// <summary>
        /// Colours are stored as #AARRGGBB strings, with alpha first.
        /// </summary>
        public string ColorNumbers = "#FF00008B";
        public string ColorNavigation = "#FF2F4F4F";
        public string ColorEXE = "#FF006400";
        public string ColorMathOperation = "#FF8B008B";
        public string ColorMainSwitch = "#FF8A2BE2";
        public string ColorFunctionsSwitch = "#FF4B0082";
        public string ColorComplex = "#FF9932CC";
        public string ColorFunctions = "#FF4169E1";
        public string ColorDelete = "#FF008B8B";
        public string ColorLT = "#FFFFFFFF";
        public string ColorLB = "#FFFF0000";
        public string ColorRT = "#FFFFFF00";
        public string ColorRB = "#FFFFFF00";

        public bool _RoundedCorners = true;
        public bool _GestureHints = true;




        public FilterMode VarFilter = FilterMode.FilterOff;
        public FilterMode MatFilter = FilterMode.FilterOff;
        public ThemeMode Theme = ThemeMode.Light;

        public bool color = true;
        public bool MiniAppBar = false;

        public CASKeyBoardType CASKeyBoard = CASKeyBoardType.num;
        public HistType HistFilter = HistType.WF;
        public HistType ModeType = HistType.NORM;
        public AngleType angle = AngleType.Rad;

        public int NumLenght = 10;
        public int TextSize = 35;

        /// <summary>
        /// Incremented by one on every _LoadSettings, including when the settings are freshly
        /// created.
        /// </summary>
        public int count_of_starts = 0;

        public double X_min = -10;
        public double X_max = 10;
        public double Y_min = -2;
        public double Y_max = 2;

        public bool ShowExitMessage = true;

        public bool zoom_fix = false;

        public int width = 3;

        public bool axes = true;
        public bool labels = true;
        public GridMode grid = GridMode.Lines;

        /// <summary>
        /// Initialized to the running app's version; _LoadSettings compares the stored value with
        /// App.Version to detect an update.
        /// </summary>
        public string Version = ElriRix.App.Version;

        public bool help_vars = false;
        public bool help_list = false;
        public bool help_matrices = false;
        public bool help_functions = false;
        public bool help_CAS = false;
        public bool help_equations = false;
        public bool help_plots = false;

        /// <summary>
        /// Returns 0.8 × TextSize; with the default 35 this gives 28.0.
        /// </summary>
        public double GetSettingsFontSize()
        {
            return 0.8 * TextSize;
        }

        public KeyboardType keyboardType = KeyboardType.Modern;

        /// <summary>
        /// Setting GestureHints or RoundedCorners raises PropertyChanged with the property name;
        /// writing the underscore fields directly raises nothing.
        /// </summary>
        public bool GestureHints
        {
            get
            {
                return _GestureHints;
            }
            set
            {
                _GestureHints = value;
                NotifyPropertyChanged("GestureHints");
            }
        }

        public bool RoundedCorners {
            get
            {
                return _RoundedCorners;
            }
            set
            {
                _RoundedCorners = value;
                NotifyPropertyChanged("RoundedCorners");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public sealed class _Store
    {
        public _Settings Settings;
        public _Data Data;
        public _History History;

        /// <summary>
        /// Used both as the shared preferences file name and as the key inside that file.
        /// </summary>
        private const string KeyName = "Settings";

        public const string SettingFileName = "Calculator.data";
        public const string HistoryFileName = "History.data";



        /// <summary>
        /// Only History is created here; Settings and Data stay null until _LoadSettings and
        /// LoadData run.
        /// </summary>
        public _Store()
        {
            History = new _History(HistoryFileName);
        }

        /// <summary>
        /// Runs _LoadSettings on a thread-pool thread, whereas App.OnCreate calls the synchronous
        /// _LoadSettings.
        /// </summary>
        public Task LoadSettings()
        {
            return Task.Run(() => { _LoadSettings(); });
        }

        /// <summary>
        /// Chooses one of three starting points. No stored JSON gives new settings with first =
        /// true. JSON that fails to parse, or parses to null, gives new settings with first =
        /// false. Otherwise the stored settings are used.
        /// </summary>
        public void _LoadSettings()
        {
            string json = ElriRix.App.AppContext.GetSharedPreferences(KeyName, FileCreationMode.Private).GetString(KeyName, null);
            if (json == null)
            {
                App.AppendLog("LoadSettings: settings key doesn't exist...\n");
            }
            else
            {
                App.AppendLog("LoadSettings: settings key exist...\n" + json);
            }
            if (json == null)
            {
                Settings = new _Settings();
                Settings.first = true;
                Settings.Version = ElriRix.App.Version;
            }
            else
            {
                try
                {
                    Settings = JsonConvert.DeserializeObject<_Settings>(json);
                }
                catch (Exception)
                {
                    Settings = new _Settings();
                    Settings.first = false;
                    Settings.Version = ElriRix.App.Version;
                }
                if (Settings == null)
                {
                    Settings = new _Settings();
                    Settings.first = false;
                    Settings.Version = ElriRix.App.Version;
                }
                // An empty stored version is set to the current one without counting as an update.
                // A different version sets update and reports an event named
                // AND_Update_<stored>_<current>, with From and To parameters.
                if (Settings.Version == "")
                {
                    Settings.Version = ElriRix.App.Version;
                } else if (Settings.Version != ElriRix.App.Version){
                    Settings.update = true;
                    var params2 = new Dictionary<string, string>
                    {
                        { "From", Settings.Version },
                        { "To", ElriRix.App.Version }
                    };

                    Analytics.TrackEvent("AND_Update_" + Settings.Version + "_" + ElriRix.App.Version, params2);
                    string eventname = "AND_Update_" + Settings.Version + "_" + ElriRix.App.Version;
                    HockeyApp.MetricsManager.TrackEvent(eventname);
                }
            }
            // Counting happens after every branch, so a first start with no stored settings
            // records count_of_starts = 1.
            Settings.count_of_starts += 1;
            App.AppendLog("Settings loaded");
        }

        public Task SaveSettings()
        {
            return Task.Run(() => { _SaveSettings(); });
        }

        /// <summary>
        /// Serializes the whole Settings object and commits it under KeyName. Commit returns
        /// whether the write reached storage, and that result picks the log message.
        /// </summary>
        public void _SaveSettings()
        {
            string jsonData = JsonConvert.SerializeObject(Settings);
            ElriRix.App.AppContext.GetSharedPreferences(KeyName, FileCreationMode.Private).Edit().PutString(KeyName, jsonData).Commit();
            bool save = ElriRix.App.AppContext.GetSharedPreferences(KeyName, FileCreationMode.Private).Edit().PutString(KeyName, jsonData).Commit();
            if (save)
            {
                App.AppendLog("SaveSettings: settings were saved succsessed!");
            } else
            {
                App.AppendLog("SaveSettings: settings weren't saved succsessed!");
            }
        }

        /// <summary>
        /// Overwrites Calculator.data in the personal folder with the JSON of Data. With no await
        /// inside, the work runs on the caller's thread, and any exception from serializing or
        /// writing is placed in the returned Task.
        /// </summary>
        public async Task SaveData()
        {
            App.AppendLog("Saving data...");
           
             var jsonData = JsonConvert.SerializeObject(Data);
             File.WriteAllText(System.IO.Path.Combine(
             System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), SettingFileName), jsonData);
             App.AppendLog("Data was saved");
        }

        /// <summary>
        /// A missing file gives freshly initialized data. A file that cannot be read or parsed, or
        /// that parses to null, is replaced in memory by initialized data.
        /// </summary>
        public async Task LoadData()
        {
            if (!DoesFileExistAsync(SettingFileName))
            {
                App.AppendLog("Data file is empty, data setting up");
                Data = new _Data();
                Data.Init();
                App.AppendLog("Data set up");
            }
            else
            {
                App.AppendLog("Loading data from file...");
                try
                {
                    App.AppendLog("try1");
                    string jsonData = File.ReadAllText(System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), SettingFileName));
                    Data = JsonConvert.DeserializeObject<_Data>(jsonData);
                    App.AppendLog("try2");
                }
                catch (Exception)
                {
                    App.AppendLog("catch");
                    Data = new _Data();
                    Data.Init();
                }
                if (Data == null)
                {
                    Data = new _Data();
                    Data.Init();
                }
            }
            // Data read from a file may lack Plots or lists, so they are created here; an empty
            // lists is filled with 27 entries, one per letter plus one.
            if (Data.Plots == null)
            {
                Data.Plots = new List<Plot>();
            }
            if (Data.lists == null)
            {
                Data.lists = new List<Lst>();
            }
            if (Data.lists.Count == 0)
            {
                for (int i = 0; i < App.VARS_NAMES.Length + 1; i++)
                {
                    Data.lists.Add(new Lst());
                }
            }
            // Rewrites old function names in loaded history. This reads History, so History.Load
            // must have run first to have any effect; "tg" is replaced last, so "atg", "actg" and
            // "ctg" become "atan", "acot" and "cot" first.
            for (int i = 0; i < History.Count; i++)
            {
                if (History[i].equ.Contains("atg"))
                    History[i].equ = History[i].equ.Replace("atg", "atan");
                if (History[i].equ.Contains("actg"))
                    History[i].equ = History[i].equ.Replace("actg", "acot");
                if (History[i].equ.Contains("ctg"))
                    History[i].equ = History[i].equ.Replace("ctg", "cot");
                if (History[i].equ.Contains("tg"))
                {
                    History[i].equ = History[i].equ.Replace("tg", "tan");
                }
            }
            // A variables list of exactly 26 entries is grown to 27 to match Init; any other count
            // is left as it is.
            if (Data.variables != null)
            {
                if (Data.variables.Count == 26)
                {
                    Data.variables.Add(new Cmplx());
                }
            }
            App.AppendLog("Data was loaded");
        }

        /// <summary>
        /// Synchronous despite the name: it checks the file in the personal folder, logs the result
        /// and returns whether the file exists.
        /// </summary>
        public static bool DoesFileExistAsync(string fileName)
        {
            string filePath = System.IO.Path.Combine(
                System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.Personal), fileName);
            if (System.IO.File.Exists(filePath))
            {
                App.AppendLog(string.Format("file {0} exists!", filePath));
            }
            else
            {
                App.AppendLog(string.Format("file {0} doesn't exists!", filePath));
            }
            return System.IO.File.Exists(filePath);
        }



        /// <summary>
        /// Maps the digit characters '0' to '5' to history types; any other character gives
        /// HistType.ERROR.
        /// </summary>
        static HistType CharToHistType(char t)
        {
            switch (t)
            {
                case '0':
                    return HistType.NORM;
                case '1':
                    return HistType.BIN;
                case '2':
                    return HistType.DEC;
                case '3':
                    return HistType.HEX;
                case '4':
                    return HistType.OCT;
                case '5':
                    return HistType.WF;
                default:
                    return HistType.ERROR;
            }
        }

        /// <summary>
        /// Inverse of CharToHistType for the six regular types. Any other type, ERROR included,
        /// becomes "0", so it reads back as NORM.
        /// </summary>
        static string HistTypeToStr(HistType t)
        {
            switch (t)
            {
                case HistType.NORM:
                    return "0";
                case HistType.BIN:
                    return "1";
                case HistType.DEC:
                    return "2";
                case HistType.HEX:
                    return "3";
                case HistType.OCT:
                    return "4";
                case HistType.WF:
                    return "5";
                default:
                    return "0";
            }
        }

        static string BoolToStr(bool f)
        {
            if (f) return "1";
            return "0";
        }
    }

    /// <summary>
    /// Has no members, so serializing it yields an empty JSON object.
    /// </summary>
    public class Plot
    {

        public Plot()
        {

        }
    }
}

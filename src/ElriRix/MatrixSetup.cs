/*
 * Matrix_set_up edits one stored matrix, or shows the last stored list as a matrix, picked by the
 * integer "key" extra. A MatrixControl grid sits above an AdvancedTextBox showing the current
 * cell, followed by a toolbar and a custom keyboard. In Navigate mode the arrow keys move through
 * the grid and mirror the cell into the text box. In Edit mode typed text builds an expression;
 * Exe evaluates it off the UI thread, stores a complex result in the cell, then moves on. The file
 * also holds Newtonsoft.Json converters for Cmplx, Lst, Mtrx and Err, and the abstract Mth base,
 * whose MthFromStr chooses a type from a string's shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Android.Animation;
using Android.Runtime;
using Android.Graphics.Drawables.Shapes;
using Orientation = Android.Widget.Orientation;
using Java.Util;
using Java.Lang;
using System.Threading.Tasks;
using ElriRix.MyMath;
using WelbeRel;

namespace ElriRix
{
  [Activity(Label = "Matrix_set_up", Theme = "@style/MyTheme.BaseMtrLst")]
  public class Matrix_set_up : MyActivity
  {
    /// <summary>
    /// Taken from the "key" extra, 0 if absent. 0 to VARS_NAMES.Length-1 selects an editable named
    /// matrix. VARS_NAMES.Length selects Ans, which is shown but not editable. -100 shows the last
    /// stored list.
    /// </summary>
    int curr_mat_index = 0;
    int curr_index = 0;
    public MatrixControl MainMatr;
    AdvancedTextBox MainTextBlock;
    MyKeyboard KeyBoard;

    /// <summary>
    /// Navigate routes arrow keys to the grid; Edit routes Left and Right to the text cursor and
    /// enables Delete and Exe.
    /// </summary>
    public Mode editing;

    #region Toolbar

    /// <summary>
    /// One instance is attached to each toolbar item, and the type given at construction picks the
    /// branch in OnMenuItemClick.
    /// </summary>
    class MainMenuItemOnMenuItemClickListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
    {
      Activity activity;
      MenuItemOnMenuItemClickListenerType type;

      public MainMenuItemOnMenuItemClickListener(Activity activity, MenuItemOnMenuItemClickListenerType type)
      { this.activity = activity; this.type = type; }

      public bool OnMenuItemClick(IMenuItem item)
      {
        switch (type)
        {
          case MenuItemOnMenuItemClickListenerType.Paste:
            string str = ((App.getApp() as App).CopyPasteBuffer);
            // Drops one trailing space before pasting. The Paste item is disabled while the buffer
            // is null or empty (see OnResume and OnContextMenuClicked), which keeps str[str.Length
            // - 1] in range.
            if (str[str.Length - 1] == ' ') (activity as Matrix_set_up).PasteSymbol(str.Substring(0, str.Length - 1));
            else (activity as Matrix_set_up).PasteSymbol(str);
            break;
          case MenuItemOnMenuItemClickListenerType.Settings:
            activity.StartActivity(typeof(GeneralOptions));
            return true;
          case MenuItemOnMenuItemClickListenerType.About:
            var builder = new AlertDialog.Builder(activity);
            var view = (activity.LayoutInflater.Inflate(Resource.Layout.about, null, false));
            var TV1 = (view.FindViewById(Resource.Id.differ) as TextView);
            TV1.Text = (App.loader.GetString(App.GetResourceId("textBlockCopyright"))).Substring(0,
              (App.loader.GetString(App.GetResourceId("textBlockCopyright"))).IndexOf("YYY)") + 4).
              Replace("X.X", App.Version).Replace("YYY",
              activity.PackageManager.GetPackageInfo(activity.PackageName, 0).VersionCode.ToString());

            var TV2 = (view.FindViewById(Resource.Id.Copyright) as TextView);
            TV2.Text = ("Copyright PELSARA © 2008-2017");

            var b = (view.FindViewById(Resource.Id.btnFeedback) as Button);
            b.Text = (App.loader.GetString(App.GetResourceId("titleGetInTouch")));
            b.Click += delegate
            {
              var ft = new Intent(Intent.ActionSend);
              ft.SetType("text/plain");
              ft.PutExtra(Intent.ExtraEmail, new string[] { "feedback@calculator.example" });
              ft.PutExtra(Intent.ExtraSubject, "Calculator+ feedback");
              ft.PutExtra(Intent.ExtraText, "Add Message here");

              // The second SetType replaces "text/plain", so the chooser lists apps that handle
              // mail messages.
              ft.SetType("message/rfc822");
              try
              {
                activity.StartActivity(Intent.CreateChooser(ft, "Send email using..."));
              }
              catch (Android.Content.ActivityNotFoundException e)
              {
                Toast.MakeText(activity, "No email clients installed.", ToastLength.Short).Show();
              }
            };

            builder.SetIcon(Resource.Drawable.Ic_Info);
            builder.SetTitle(Resource.String.titleInfo);
            builder.SetView(view);
            builder.Create();
            builder.Show();
            return true;
          case MenuItemOnMenuItemClickListenerType.Clean:
            // Clean zeroes every cell, redraws the grid and returns to Navigate. It then resets
            // the text box to show the current cell as a result, the same steps MainMatr_ItemTap
            // takes.
            if (activity is Matrix_set_up)
            {
              (activity as Matrix_set_up).editing = Mode.Navigate;
              (activity as Matrix_set_up).MainMatr.MainMatrix.SetZero();
              (activity as Matrix_set_up).MainMatr.DrawMatrix();
              (activity as Matrix_set_up).MainTextBlock.IsResult = true;
              (activity as Matrix_set_up).MainTextBlock.IsTimerWork = false;
              (activity as Matrix_set_up).MainTextBlock.CursorPos = 0;
              (activity as Matrix_set_up).MainTextBlock.result = (activity as Matrix_set_up).MainMatr.GetCurrValue();
              (activity as Matrix_set_up).main_str = (activity as Matrix_set_up).MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
              (activity as Matrix_set_up).MainTextBlock.Content = (activity as Matrix_set_up).MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
            }
            break;
        }
        return true;
      }
    }

    enum MenuItemOnMenuItemClickListenerType
    {
      Settings,
      About,
      Clean,
      Paste
    }

    #region ContextMenu

    /// <summary>
    /// Relays the text box's SMS context-menu event to MyActivity.SendSMS.
    /// </summary>
    void ClicSendSMS(object sender, string t)
    {
      SendSMS(t);
    }

    /// <summary>
    /// Copy puts the text into the app-wide buffer, then enables or dims the Paste item, menu index
    /// 1 from matrix_menu, to match. Alpha 130 dims the icon and 255 restores it.
    /// </summary>
    void OnContextMenuClicked(object sender, string t)
    {
      (App.getApp() as App).CopyPasteBuffer = t;
      var pb = _Toolbar.Menu.GetItem(1);
      if ((App.getApp() as App).CopyPasteBuffer == null || (App.getApp() as App).CopyPasteBuffer == "")
      {
        pb.Icon.Alpha = 130;
        pb.SetEnabled(false);
      }
      else
      {
        pb.Icon.Alpha = 255;
        pb.SetEnabled(true);
      }
    }

    #endregion

    Android.Support.V7.Widget.Toolbar _Toolbar;
    #endregion

    protected override void OnCreate(Bundle savedInstanceState)
    {
      Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
      Window.AddFlags(WindowManagerFlags.Fullscreen);

      // The extras are read before base.OnCreate because the title and the grid source below
      // depend on curr_mat_index.
      Bundle b = this.Intent.Extras;
      if (b != null)
      {
        curr_mat_index = (b.GetInt("key"));
      }

      base.OnCreate(savedInstanceState);
      SetContentView(Resource.Layout.Matrix_Edit);

      RequestedOrientation = ScreenOrientation.Portrait;

      // Titles: index VARS_NAMES.Length gives the matrix label plus "Ans", any other non-negative
      // index gives the label plus that variable's name, and negative values use the Ans label.
      if (curr_mat_index == App.VARS_NAMES.Length)
        Title = (App.loader.GetString(App.GetResourceId("textBlockMtrx")).ToLower() + " Ans");
      else if (curr_mat_index >= 0)
        Title = (App.loader.GetString(App.GetResourceId("textBlockMtrx")).ToLower() + " " + App.VARS_NAMES[curr_mat_index]);
      else
        Title = (App.loader.GetString(App.GetResourceId("labelAns")) + " Ans");

      var MainLayout = (FindViewById(Resource.Id.MainMatrList) as LinearLayout);

      // Ans uses matrixs[VARS_NAMES.Length], so the store keeps one matrix past the named ones.
      // For -100 the last stored list is wrapped in an Mtrx and marked ListAns.
      if (curr_mat_index >= 0)
      {
        MainMatr = new MatrixControl(ApplicationContext, App.Store.Data.matrixs[curr_mat_index]);
        MainMatr.Type = MatrixType.Matrix;
      }
      else if (curr_mat_index == -100)
      {
        MainMatr = new MatrixControl(ApplicationContext, new Mtrx(App.Store.Data.lists[App.Store.Data.lists.Count - 1]));
        MainMatr.Type = MatrixType.ListAns;
      }
      // Height 0 with weight 1 lets the grid take whatever height is left after the text box,
      // toolbar and keyboard.
      LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0);
      lp.Weight = 1f;
      lp.SetMargins(5, 5, 5, 5);
      MainMatr.LayoutParameters = lp;
      MainLayout.AddView(MainMatr);
      this.MainMatr.ItemTap += new EventHandler(MainMatr_ItemTap);

      // main_str mirrors the text box content, and Calculate reads it when evaluating.
      main_str = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);

      MainTextBlock = new AdvancedTextBox(this)
      {
        Mode = HistType.NORM,
        result = MainMatr.GetCurrValue(),
        IsResult = true,
        Content = main_str
      };

      LinearLayout.LayoutParams lp2 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
      lp2.SetMargins(10, 5, 10, 5);
      MainTextBlock.LayoutParameters = lp2;
      // Registers the text box for a context menu. Its Copy and SMS events feed the paste buffer
      // and SendSMS.
      RegisterForContextMenu(MainTextBlock);
      MainTextBlock.ContextMenuCopy += new ContextMenuClick(OnContextMenuClicked);
      MainTextBlock.ContextMenuSMS += new ContextMenuClick(ClicSendSMS);
      MainLayout.AddView(MainTextBlock);
      

      _Toolbar = new Android.Support.V7.Widget.Toolbar(this);
      _Toolbar.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
      Android.Graphics.Color color;
      // On Lollipop and later the toolbar takes the theme's colorPrimary. Earlier versions use a
      // fixed dark grey.
      if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
      {
        var outValue = new TypedValue();
        Theme.ResolveAttribute(Android.Resource.Attribute.ColorPrimary, outValue, true);
        color = new Android.Graphics.Color(outValue.Data);
      }
      else color = Android.Graphics.Color.ParseColor("#212121");
      _Toolbar.SetBackgroundColor(color);
      _Toolbar.InflateMenu(Resource.Menu.matrix_menu);
      // matrix_menu already supplies items 0 (Clean) and 1 (Paste). Settings and About are
      // appended after them, so GetItem(0) and GetItem(1) still return the inflated items.
      var ListItemSetting = _Toolbar.Menu.Add(App.loader.GetString(App.GetResourceId("labelSettings")));
      var ListItemAbout = _Toolbar.Menu.Add(App.loader.GetString(App.GetResourceId("titleInfo")));
      var ListItemClean = _Toolbar.Menu.GetItem(0);
      var ListItemPaste = _Toolbar.Menu.GetItem(1);

      ListItemSetting.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this, MenuItemOnMenuItemClickListenerType.Settings));
      ListItemAbout.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this, MenuItemOnMenuItemClickListenerType.About));
      ListItemClean.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this, MenuItemOnMenuItemClickListenerType.Clean));
      ListItemPaste.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this, MenuItemOnMenuItemClickListenerType.Paste));

      KeyBoard = new MyKeyboard(this, WelbeRel.MyKeyboardType.Matrix);
      // The keyboard is resized on every layout change to twice the display width and 0.65 of it
      // in height. For example, a 1080-pixel-wide display gives 2160 by 702.
      MainLayout.LayoutChange += delegate
      {
        Display display = (WindowManager.DefaultDisplay);
        KeyBoard.LayoutParameters.Width = display.Width * 2;
        KeyBoard.LayoutParameters.Height = (int)(display.Width * 0.65f);
      };
      KeyBoard.Right += new EventHandler(KeyBoard_Right);
      KeyBoard.Left += new EventHandler(KeyBoard_Left);
      KeyBoard.Up += new EventHandler(KeyBoard_Up);
      KeyBoard.Down += new EventHandler(KeyBoard_Down);
      KeyBoard.Input += new MyEventHandler(KeyBoard_Input);
      KeyBoard.Exe += new EventHandler(KeyBoard_Exe);
      KeyBoard.Delete += new EventHandler(KeyBoard_Delete);
      // The views are added in this order: grid, text box, toolbar, keyboard.
      MainLayout.AddView(_Toolbar);
      MainLayout.AddView(KeyBoard);


      editing = Mode.Navigate;
    }

    void KeyBoard_Delete(object sender, EventArgs e)
    {
      if (editing == Mode.Edit)
        MainTextBlock.Delete(HistType.NORM);
    }

    /// <summary>
    /// Pasting works only for the editable named matrices. The first paste outside Edit switches
    /// mode and clears the content to a single space, the empty marker that KeyBoard_Exe checks
    /// for.
    /// </summary>
    public void PasteSymbol(string str)
    {
      if (curr_mat_index != App.VARS_NAMES.Length && curr_mat_index >= 0)
      {
        if (editing != Mode.Edit)
        {
          editing = Mode.Edit;
          main_str = " ";
          MainTextBlock.Content = " ";
        }
        curr_index = 0;
        MainTextBlock.IsResult = false;
        MainTextBlock.InsertText(str, App.Store.Settings.ModeType);
        MainTextBlock.IsTimerWork = true;
      }
    }

    string main_str = "";

    /// <summary>
    /// Refreshes the Paste item each time the screen returns, because the buffer is app-wide and
    /// may have been set on another screen.
    /// </summary>
    protected override void OnResume()
    {
      var pb = _Toolbar.Menu.GetItem(1);
      if ((App.getApp() as App).CopyPasteBuffer == null || (App.getApp() as App).CopyPasteBuffer == "")
      {
        pb.Icon.Alpha = 130;
        pb.SetEnabled(false);
      }
      else
      {
        pb.Icon.Alpha = 255;
        pb.SetEnabled(true);
      }

      base.OnResume();
    }

    /// <summary>
    /// Tapping a cell cancels any edit and shows that cell as a result. Here main_str also gets
    /// commas turned to dots and 'E' turned to 'ᴇ', but Content takes the plain string.
    /// </summary>
    void MainMatr_ItemTap(object sender, EventArgs e)
    {
      editing = Mode.Navigate;
      MainTextBlock.CursorPos = 0;
      MainTextBlock.IsResult = true;
      MainTextBlock.IsTimerWork = false;
      MainTextBlock.result = MainMatr.GetCurrValue();
      main_str = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght).Replace(',', '.').Replace('E', 'ᴇ');
      MainTextBlock.Content = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
    }

    async void KeyBoard_Exe(object sender, EventArgs e)
    {
      // IsEditable is false while a calculation is running, so a second Exe cannot start another
      // evaluation over the first.
      if (!MainTextBlock.IsEditable) return;
      // Runs only in Edit mode with something typed, since " " is what entering Edit leaves in the
      // box.
      if ((MainTextBlock.Content != " ") && (editing == Mode.Edit))
      {
        MainTextBlock.IsEditable = false;

        main_str = MainTextBlock.Content;
        var value = await Calculate();
        MainTextBlock.IsEditable = true;
        // An error result shows its message and stays in Edit mode, so the user can correct the
        // expression.
        if (value is Err)
        {
          Toast.MakeText(this, (value as Err).error, ToastLength.Short).Show();
          return;
        }
        else if (value is Mtrx)
        {
          var tost = Toast.MakeText(this, "Don't use matrix as matrix element!", ToastLength.Short);
          tost.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal, 0, 0);
          tost.Show();
          return;
        }

        MainTextBlock.Content = main_str;
        MainMatr.SetCurrValue(value as Cmplx);
        main_str = (value as Cmplx).ToString(App.Store.Settings.NumLenght);
        MainTextBlock.Content = (value as Cmplx).ToString(App.Store.Settings.NumLenght);

        editing = Mode.Navigate;
        MainTextBlock.IsResult = true;
        MainTextBlock.IsTimerWork = false;
        MainTextBlock.CursorPos = 0;

        // After storing, the cursor steps right. From the last column it goes down and back to the
        // first column, and at the last cell of the last row it stays put. In a 2x2 grid, storing
        // at (0,1) moves to (1,0).
        if (MainMatr.IsLastColumn())
          {
            if (!MainMatr.IsLastRow())
            {
              MainMatr.Down();
              MainMatr.ToFirst();
              MainTextBlock.result = MainMatr.GetCurrValue();
              main_str = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
              MainTextBlock.Content = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
            }
          }
        else
        {
          MainMatr.Right();
          MainTextBlock.result = MainMatr.GetCurrValue();
          main_str = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
          MainTextBlock.Content = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
        }
      }
    }

    /// <summary>
    /// Evaluates main_str on the thread pool, taking only the first item of the tuple from Calc.
    /// KeyBoard_Exe assigns main_str before awaiting this.
    /// </summary>
    Task<Mth> Calculate()
    {
      return Task.Run(() =>
      {
        return MyMath.Calculate.Calc(main_str, false).Item1;
      });
    }

    void KeyBoard_Input(object source, MyEventArgs e)
    {
      var result = e.GetText();
      InsertSymbol(result);

      // The "↲" key is inserted like any other text first and then also runs Exe.
      if (result == "↲")
        KeyBoard_Exe(this, null);
    }

    /// <summary>
    /// Unlike PasteSymbol, entering Edit here also clears result to null and starts the timer.
    /// Later keys only insert.
    /// </summary>
    void InsertSymbol(string str)
    {
      if (curr_mat_index != App.VARS_NAMES.Length && curr_mat_index >= 0)
      {
        if (editing == Mode.Navigate)
        {
          editing = Mode.Edit;
          MainTextBlock.IsTimerWork = true;
          main_str = " ";
          MainTextBlock.IsResult = false;
          MainTextBlock.result = null;
          MainTextBlock.Content = " ";
        }
        curr_index = 0;
        MainTextBlock.InsertText(str, App.Store.Settings.ModeType);
      }
    }
    
    /// <summary>
    /// Up and Down act only in Navigate mode; while editing they are ignored.
    /// </summary>
    void KeyBoard_Down(object sender, EventArgs e)
    {
      if (editing == Mode.Navigate)
      {
        MainMatr.Down();
        MainTextBlock.result = MainMatr.GetCurrValue();
        main_str = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
        MainTextBlock.Content = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
      }
        
    }
    void KeyBoard_Up(object sender, EventArgs e)
    {
      if (editing == Mode.Navigate)
      {
        MainMatr.Top();
        MainTextBlock.result = MainMatr.GetCurrValue();
        main_str = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
        MainTextBlock.Content = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
      }
    }
    /// <summary>
    /// In Navigate mode Left moves to another cell; in Edit mode it moves the text cursor. Right
    /// below follows the same split.
    /// </summary>
    void KeyBoard_Left(object sender, EventArgs e)
    {
      if (editing == Mode.Navigate)
      {
        MainMatr.Left();
        MainTextBlock.result = MainMatr.GetCurrValue();
        main_str = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
        MainTextBlock.Content = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
        MainTextBlock.IsResult = true;
      }
      else
      {
        MainTextBlock.Left();
      }
    }
    void KeyBoard_Right(object sender, EventArgs e)
    {
      if (editing == Mode.Navigate)
      {
        MainMatr.Right();
        MainTextBlock.result = MainMatr.GetCurrValue();
        main_str = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
        MainTextBlock.Content = MainMatr.GetCurrValue().ToString(App.Store.Settings.NumLenght);
      }
      else
      {
        MainTextBlock.Right();
      }
    }
  }

  /// <summary>
  /// A Cmplx is written as {"r", "i", "t"} from re, im and type. On reading, r and i come back as
  /// strings. All three properties must be present, since FirstOrDefault yields null for a missing
  /// one and .Value then throws.
  /// </summary>
  public class CmplxConverter : Newtonsoft.Json.JsonConverter
  {
    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
      var v = (value as Cmplx);
      writer.WriteStartObject();
      writer.WritePropertyName("r");
      serializer.Serialize(writer, v.re);
      writer.WritePropertyName("i");
      serializer.Serialize(writer, v.im);
      writer.WritePropertyName("t");
      serializer.Serialize(writer, v.type);
      writer.WriteEndObject();
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, System.Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
      var props = Newtonsoft.Json.Linq.JObject.Load(reader).Properties().ToList();
      var r = props.FirstOrDefault(t => t.Name == "r").Value.ToObject<string>();
      var i = props.FirstOrDefault(t => t.Name == "i").Value.ToObject<string>();
      var type = props.FirstOrDefault(t => t.Name == "t").Value.ToObject<NUM_TYPE>();
      return new Cmplx { re = r, im = i, type = type };
    }

    /// <summary>
    /// Returns true for every type, so the converter handles whatever type it is attached to or
    /// registered for.
    /// </summary>
    public override bool CanConvert(System.Type objectType) { return true; }
  }

  /// <summary>
  /// The list is serialized to a JSON string first and stored as the string value of "list", so it
  /// is encoded twice. ReadJson undoes both layers, and a null or empty list gives an empty Lst.
  /// </summary>
  public class LstConverter : Newtonsoft.Json.JsonConverter
  {
    public override bool CanConvert(System.Type objectType) { return true; }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader,
                    System.Type objectType, object existingValue,
                    Newtonsoft.Json.JsonSerializer serializer)
    {
      var props = Newtonsoft.Json.Linq.JObject.Load(reader).Properties().ToList();
      var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cmplx>>(
        props.FirstOrDefault(t => t.Name == "list").Value.ToObject<string>());
      if (list != null && list.Count > 0)
        return new Lst(list);
      return new Lst();
    }

    public override void WriteJson(Newtonsoft.Json.JsonWriter writer,
                                    object value, Newtonsoft.Json.JsonSerializer serializer)
    {
      var m = (value as Lst);
      writer.WriteStartObject();
      writer.WritePropertyName("list");
      serializer.Serialize(writer, Newtonsoft.Json.JsonConvert.SerializeObject(m.list));
      writer.WriteEndObject();
    }
  }

  /// <summary>
  /// Same double encoding as LstConverter, using CmplxMass under "data". A null or empty row list
  /// gives an empty Mtrx.
  /// </summary>
  public class MtrxConverter : Newtonsoft.Json.JsonConverter
  {
    public override bool CanConvert(System.Type objectType) { return true; }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader,
                    System.Type objectType, object existingValue,
                    Newtonsoft.Json.JsonSerializer serializer)
    {
      var props = Newtonsoft.Json.Linq.JObject.Load(reader).Properties().ToList();
      var matrix = Newtonsoft.Json.JsonConvert.DeserializeObject<List<List<Cmplx>>>(
        props.FirstOrDefault(t => t.Name == "data").Value.ToObject<string>());
      if (matrix != null && matrix.Count > 0)
        return new Mtrx(matrix);
      return new Mtrx();
    }

    public override void WriteJson(Newtonsoft.Json.JsonWriter writer,
                                    object value, Newtonsoft.Json.JsonSerializer serializer)
    {
      var m = (value as Mtrx);
      writer.WriteStartObject();
      writer.WritePropertyName("data");
      serializer.Serialize(writer, Newtonsoft.Json.JsonConvert.SerializeObject(m.CmplxMass));
      writer.WriteEndObject();
    }
  }

  public class ErrConverter : Newtonsoft.Json.JsonConverter
  {
    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
      var v = (value as Err);
      writer.WriteStartObject();
      writer.WritePropertyName("error");
      serializer.Serialize(writer, v.error);
      writer.WritePropertyName("title");
      serializer.Serialize(writer, v.title);
      writer.WriteEndObject();
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, System.Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
      var props = Newtonsoft.Json.Linq.JObject.Load(reader).Properties().ToList();
      var error = props.FirstOrDefault(t => t.Name == "error").Value.ToObject<string>();
      var title = props.FirstOrDefault(t => t.Name == "title").Value.ToObject<string>();
      // The Err constructor takes the title first, then the error text.
      return new Err(title, error);
    }

    public override bool CanConvert(System.Type objectType) { return true; }
  }

  public abstract class Mth
  {
    /// <summary>
    /// Checks run in order: any string containing "error" becomes an Err, then "],[" or a leading
    /// 'm' means a matrix, a leading 'l' means a list, and anything else is a Cmplx. For the matrix
    /// and list cases the first character is dropped, and quotes around embedded objects and every
    /// backslash are removed. For example, l["{\"r\":\"1\"}"] becomes [{"r":"1"}]. An empty string
    /// throws at t[0].
    /// </summary>
    public static Mth MthFromStr(string t)
    {
      if (t.Contains("error"))
        return Newtonsoft.Json.JsonConvert.DeserializeObject<Err>(t);
      if (t.Contains("],[") || t.StartsWith("m"))
        return new Mtrx(Newtonsoft.Json.JsonConvert.DeserializeObject<List<List<Cmplx>>>(t.Substring(1).Replace("\"{", "{").Replace("}\"", "}").Replace("\\", "")));
      else if (t[0] == 'l')
        return new Lst(Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cmplx>>(t.Substring(1).Replace("\"{", "{").Replace("}\"", "}").Replace("\\", "")));
      else
        return Newtonsoft.Json.JsonConvert.DeserializeObject<Cmplx>(t);
    }

    /// <summary>
    /// Splits at the first '/' and divides the two sides, each parsed with the invariant culture,
    /// so "3/4" gives 0.75. The string must contain '/', or Substring gets a length of -1 and
    /// throws.
    /// </summary>
    static protected double rational_to_double(string str)
    {
      return double.Parse(str.Substring(0, str.IndexOf("/")), System.Globalization.CultureInfo.InvariantCulture) / double.Parse(str.Substring(str.IndexOf("/") + 1), System.Globalization.CultureInfo.InvariantCulture);
    }

    public abstract string ToString(int t, PrintType printType);
    public abstract bool IsFinite();
  }
}

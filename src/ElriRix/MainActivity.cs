/*
 * Runs the calculator's main screen. A vertical stack of AdvancedTextBox blocks sits inside a
 * scroll view, and every keyboard event edits the last block in that stack. The Exe key evaluates
 * that block's text on a background task. A success is recorded in App.Store.History, then a
 * result block and a fresh empty input block are appended, so the newest block is again the one
 * being edited. Up and Down step through history entries of the current mode using curr_index, and
 * any insertion resets curr_index. Toolbar items are handled by one listener class whose action is
 * picked by an enum value.
 */
namespace ElriRix
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Android.App;
	using Android.Content;
	using Android.Graphics;
	using Android.OS;
	using Android.Runtime;
	using Android.Util;
	using Android.Views;
	using Android.Widget;
	using Android.Views.Animations;
	using WelbeRel;
	using ElriRix.MyMath;
	using System.Text;
	using System.Security.Cryptography;
	using Java.Lang;
	using ElriRix.Controls;

	[Activity(Label = "ElriRix", MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/MyTheme.Base")]
	public class MainActivity : MyActivity
	{
		/// <summary>
		/// Holds the expression text passed to Calculate. A single space stands for empty input,
		/// and Exe returns early on it. AC and a finished evaluation set it back to " ".
		/// </summary>
		private string main_str = " ";
		/// <summary>
		/// Index into App.Store.History while browsing with Up and Down. A value of -1 means the
		/// user is not browsing, so the next Up starts the walk from index 0.
		/// </summary>
		int curr_index;

		/// <summary>
		/// Gets the mode of each successful evaluation appended in Exe, and is emptied by AC.
		/// </summary>
		public List<HistType> ModesOfCalc;
		/// <summary>
		/// Set to 0 after each successful evaluation.
		/// </summary>
		public int timer;
		private MyKeyboard KeyBoard;
		private LinearLayout MainTextBlock;
		private ScrollView ScrollViewerofTextBlock;
		public MainActivity()
		{}
		/// <summary>
		/// One instance is attached to each toolbar item, and the stored enum value decides which
		/// branch of OnMenuItemClick runs.
		/// </summary>
		class MainMenuItemOnMenuItemClickListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
		{
			MainActivity activity;
			MenuItemOnMenuItemClickListenerType type;

			public MainMenuItemOnMenuItemClickListener(MainActivity mainActivity, MenuItemOnMenuItemClickListenerType itemType)
			{
				activity = mainActivity;
				type = itemType;
			}

			public bool OnMenuItemClick(IMenuItem item)
			{
				switch (type)
				{
					case MenuItemOnMenuItemClickListenerType.Paste:
						{
							// Spaces are stripped from the pasted text. Text without ➜ is wrapped
							// in parentheses so it enters the expression as one operand, e.g. "1 +
							// 2" is inserted as "(1+2)".
							string text = ((App)App.getApp()).CopyPasteBuffer;
							if (text.Contains("➜"))
								activity.InsertSymbol(text.Replace(" ", ""));
							else
								activity.InsertSymbol("(" + text.Replace(" ", "") + ")");
							// Scrolls to the bottom so the block that just received the text stays
							// visible.
							activity.ScrollViewerofTextBlock.FullScroll(FocusSearchDirection.Down);
							return true;
						}
					case MenuItemOnMenuItemClickListenerType.Settings:
						{
							activity.StartActivity(typeof(GeneralOptions));
							return true;
						}
					case MenuItemOnMenuItemClickListenerType.Variables:
						{
							activity.StartActivity(typeof(Variables));
							return true;
						}
					case MenuItemOnMenuItemClickListenerType.Matrix:
						{
							activity.StartActivity(typeof(MatrixList));
							return true;
						}
                    case MenuItemOnMenuItemClickListenerType.List:
                        {
                            activity.StartActivity(typeof(ListsPage));
                            return true;
                        }
					case MenuItemOnMenuItemClickListenerType.About:
						{
							AlertDialog.Builder dialog = new AlertDialog.Builder(activity);
                            var view = activity.LayoutInflater.Inflate(Resource.Layout.About, null,false);
							TextView aboutText = view.FindViewById<TextView>(Resource.Id.textView1);
							// The resource text is cut just after the first "YYY)", since IndexOf
							// plus 4 keeps those four characters. "X.X" is then replaced by
							// App.Version and "YYY" by the package version code.
							aboutText.Text = App.loader.GetString(Resource.String.SGSabout).Substring(0,App.loader.GetString(Resource.String.SGSabout).IndexOf("YYY)")+4).Replace("X.X",App.Version).Replace("YYY", activity.PackageManager.GetPackageInfo(activity.PackageName, 0).VersionCode.ToString());
							Android.Content.Res.ColorStateList colors= aboutText.TextColors;
							view.FindViewById<TextView>(Resource.Id.textView2).Text = "Copyright PELSARA © 2008-2017";
							var btn = view.FindViewById<Button>(Resource.Id.button1);
							btn.Text = App.loader.GetString(Resource.String.feedback);
							// Builds a send intent for the feedback button. The second SetType
							// replaces "text/plain", so the chooser is asked for message/rfc822
							// handlers.
							btn.Click += delegate {
								Intent email = new Intent(Intent.ActionSend);
								email.SetType("text/plain");
								email.PutExtra(Intent.ExtraEmail, new string[] {"feedback@calculator.example"});
								email.PutExtra(Intent.ExtraSubject, "Calculator+ feedback");
								email.PutExtra(Intent.ExtraText, "Add Message here");
								email.SetType("message/rfc822");
								// With no app able to take the intent, StartActivity throws and a
								// short toast is shown instead.
								try
								{
									activity.StartActivity(Intent.CreateChooser(email, "Send email using..."));
								} 
								catch (Android.Content.ActivityNotFoundException)
								{
									Toast.MakeText(activity, "No email clients installed.", ToastLength.Short).Show();
								}
							};
							dialog.SetIcon(Resource.Drawable.Logo);
							dialog.SetTitle(Resource.String.app_name);
							dialog.SetView(view);
							dialog.Create();
							dialog.Show();
							return true;
						}
					case MenuItemOnMenuItemClickListenerType.History:
						{
							activity.StartActivity(typeof(History));
							return true;
						}
					// Returning false leaves the click for the menu system to handle.
					default:
						return false;
				}
			}
		}

        /// <summary>
        /// Picks the action a MainMenuItemOnMenuItemClickListener performs.
        /// </summary>
        enum MenuItemOnMenuItemClickListenerType
        {
            Settings,
            About,
			Variables,
            History,
			Matrix,
            List,
			Paste
		}
		public override void OnBackPressed()
		{
			base.OnBackPressed();
		}
		protected override void OnCreate(Bundle bundle)
		{
			// Window flags are added before base.OnCreate and SetContentView, so the window is
			// configured before content is attached.
			Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
			Window.AddFlags(WindowManagerFlags.Fullscreen);
			base.OnCreate(bundle);
			this.SetContentView(Resource.Layout.Main);
			this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
			// On Lollipop and later the bar colours come from the theme's ColorPrimary and
			// ColorAccent. Older versions use fixed colours in the else branch.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				var defValue = new TypedValue();
				Theme.ResolveAttribute(Android.Resource.Attribute.ColorPrimary, defValue, true);
				var customBackgroundColor = new Color(defValue.Data);
				Theme.ResolveAttribute(Android.Resource.Attribute.TextColorPrimaryInverse, defValue, true);
				var defCol = Color.White;
				Theme.ResolveAttribute(Android.Resource.Attribute.ColorAccent, defValue, true);
				var customForeColor = new Color(defValue.Data);
				FindViewById<LinearLayout>(Resource.Id.top_layout).SetBackgroundColor(customBackgroundColor);
				FindViewById<TextView>(Resource.Id.textView0).SetTextColor(defCol);
				FindViewById<TextView>(Resource.Id.textView1).SetTextColor(defCol);
				FindViewById<TextView>(Resource.Id.textView2).SetTextColor(customForeColor);
				FindViewById<TextView>(Resource.Id.textView3).SetTextColor(defCol);
				FindViewById<TextView>(Resource.Id.textView4).SetTextColor(customForeColor);
				((Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbar)).SetBackgroundColor(customBackgroundColor);
			}
			else
			{
				var customBackgroundColor = Color.ParseColor("#212121");
				var defCol = Color.White;
				var customForeColor = Color.ParseColor("#009688");
				FindViewById<LinearLayout>(Resource.Id.top_layout).SetBackgroundColor(customBackgroundColor);
				FindViewById<TextView>(Resource.Id.textView0).SetTextColor(defCol);
				FindViewById<TextView>(Resource.Id.textView1).SetTextColor(defCol);
				FindViewById<TextView>(Resource.Id.textView2).SetTextColor(customForeColor);
				FindViewById<TextView>(Resource.Id.textView3).SetTextColor(defCol);
				FindViewById<TextView>(Resource.Id.textView4).SetTextColor(customForeColor);
				((Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbar)).SetBackgroundColor(customBackgroundColor);
			}
			Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbar);

            // The inflated menu supplies positions 0 to 4. About and History are added after it,
            // so those five positions stay at the start. GetItem(4) is assumed to be Paste here,
            // in OnResume and in OnContextMenuClicked.
            toolbar.InflateMenu(Resource.Menu.menu_main);

            var AboutItem = toolbar.Menu.Add(App.loader.GetString(Resource.String.ActionAbout));
            var HistoryIrem = toolbar.Menu.Add(App.loader.GetString(Resource.String.HistoryTitle));

            var VarItem = toolbar.Menu.GetItem(0);
			      var ListItem = toolbar.Menu.GetItem(1);
			var MatrixIitem = toolbar.Menu.GetItem(2);
			var SettingItem = toolbar.Menu.GetItem(3);
			var PasteItem = toolbar.Menu.GetItem(4);

			VarItem.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this, MenuItemOnMenuItemClickListenerType.Variables));
			SettingItem.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this, MenuItemOnMenuItemClickListenerType.Settings));
            AboutItem.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this, MenuItemOnMenuItemClickListenerType.About));
			MatrixIitem.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this, MenuItemOnMenuItemClickListenerType.Matrix));
            ListItem.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this, MenuItemOnMenuItemClickListenerType.List));
            HistoryIrem.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener (this, MenuItemOnMenuItemClickListenerType.History));
			PasteItem.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this, MenuItemOnMenuItemClickListenerType.Paste));

			// Wires the keyboard and creates the first input block once the layout exists.
			SetUpControls();

			MyMath.Calculate.funk_sort = MyMath.Calculate.funk.OrderByDescending(x => x.Length).ToList();
		}
		protected override void OnResume()
		{
			// Rebuilds the bar labels on each resume, so format and angle changes made on the
			// settings screen show up on return.
			SetUpAppbar();
			AppRater apprater = new AppRater(this);
			apprater.setDaysBeforePrompt(1);
			apprater.setLaunchesBeforePrompt(3);
			apprater.show();
			var x = App.Store.Settings.first;
			// Restarts the timer of the active block, which OnPause stops.
			GetLastAdvancedTextBox().IsTimerWork = true;
			var PasteItem = ((Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbar)).Menu.GetItem(4);
			// Paste is dimmed (alpha 130 of 255) and disabled while the shared buffer is null or
			// empty.
			if (((App)App.getApp()).CopyPasteBuffer == null || ((App)App.getApp()).CopyPasteBuffer == "")
			{
				PasteItem.Icon.Alpha = 130;
				PasteItem.SetEnabled(false);
			}
			else
			{
				PasteItem.Icon.Alpha = 255;
				PasteItem.SetEnabled(true);
			}
			base.OnResume();
		}
		protected override void OnPause()
		{
			GetLastAdvancedTextBox().IsTimerWork = false;
			base.OnPause();
		}

		/// <summary>
		/// Fills the bar labels. Each secondary label is 70% of the title's pixel size, e.g. a 60
		/// px title gives 42 px labels.
		/// </summary>
		void SetUpAppbar()
		{
			TextView textView = this.FindViewById<TextView>(Resource.Id.textView0);
			textView.Text = App.loader.GetString(Resource.String.app_name);
			TextView formatLabel = this.FindViewById<TextView>(Resource.Id.textView1);
			formatLabel.SetTypeface(null, TypefaceStyle.Bold);
			formatLabel.Text = App.loader.GetString(Resource.String.FORMAT_Text).ToUpper() + ": ";
			formatLabel.SetTextSize(ComplexUnitType.Px, textView.TextSize * 0.7f);
			TextView modeLabel = this.FindViewById<TextView>(Resource.Id.textView3);
			modeLabel.Text = "  " + App.loader.GetString(Resource.String.MODE_Text).ToUpper() + ": ";
			modeLabel.SetTextSize(ComplexUnitType.Px, textView.TextSize * 0.7f);
			modeLabel.SetTypeface(null, TypefaceStyle.Bold);

			TextView textView2 = this.FindViewById<TextView>(Resource.Id.textView2);
			textView2.SetTextSize(ComplexUnitType.Px, textView.TextSize * 0.7f);
			textView2.SetTypeface(null, TypefaceStyle.Bold);

			// Shows the current number mode. A mode outside these five cases leaves the text
			// unchanged.
			switch (App.Store.Settings.ModeType)
			{
				case HistType.NORM:
					textView2.Text = App.loader.GetString(Resource.String.NORM).ToUpper();
					break;
				case HistType.DEC:
					textView2.Text = App.loader.GetString(Resource.String.DEC).ToUpper();

					break;
				case HistType.HEX:
					textView2.Text = App.loader.GetString(Resource.String.HEX).ToUpper();
					break;
				case HistType.BIN:
					textView2.Text = App.loader.GetString(Resource.String.BIN).ToUpper();
					break;
				case HistType.OCT:
					textView2.Text = App.loader.GetString(Resource.String.OCT).ToUpper();
					break;
			}

			TextView textView4 = this.FindViewById<TextView>(Resource.Id.textView4);
			textView4.Text = "  " + App.loader.GetString(Resource.String.MODE_Text).ToUpper();
			textView4.SetTextSize(ComplexUnitType.Px, textView.TextSize * 0.7f);
			textView4.SetTypeface(null, TypefaceStyle.Bold);
			// The mode label text set just above stays only when the angle is none of Deg, Rad or
			// Grad.
			switch (App.Store.Settings.angle)
			{
				case AngleType.Deg:
					textView4.Text = App.loader.GetString(Resource.String.DEG).ToUpper();
					break;
				case AngleType.Rad:
					textView4.Text = App.loader.GetString(Resource.String.RAD).ToUpper();
					break;
				case AngleType.Grad:
					textView4.Text = App.loader.GetString(Resource.String.GRAD).ToUpper();
					break;
			}
		}

		/// <summary>
		/// Sets theme colours, finds the text stack and keyboard, and subscribes every keyboard
		/// event. OnCreate calls it once, so handlers are attached a single time.
		/// </summary>
		void SetUpControls()
		{
			ModesOfCalc = new List<HistType>();
			if (App.Store.Settings.Theme == ThemeMode.Light)
				this.FindViewById<LinearLayout>(Resource.Id.MainMainLayout).SetBackgroundColor(Android.Graphics.Color.White);
			else
				this.FindViewById<LinearLayout>(Resource.Id.MainMainLayout).SetBackgroundColor(Android.Graphics.Color.Black);
			MainTextBlock = this.FindViewById<LinearLayout>(Resource.Id.TextBlockX);
			KeyBoard = this.FindViewById<MyKeyboard>(Resource.Id.keyBoard);

			ScrollViewerofTextBlock = this.FindViewById<ScrollView>(Resource.Id.scrollViewerFormulaInput);
			if (App.Store.Settings.Theme == ThemeMode.Light)
				MainTextBlock.SetBackgroundColor(Android.Graphics.Color.White);
			else
				MainTextBlock.SetBackgroundColor(Android.Graphics.Color.Black);

			// Creates the first input block only when the stack is empty, so blocks already
			// present are kept.
			if (MainTextBlock.ChildCount == 0)
			{
				var r = new AdvancedTextBox(this);
				r.Content = main_str;
				TextBlockSetUp(r);
				r.IsTimerWork = true;
				MainTextBlock.AddView(r);
			}

			curr_index = -1;

			// Every keyboard handler acts on GetLastAdvancedTextBox, which relies on the last
			// child of the stack being the input block.
			KeyBoard.Input += new MyEventHandler(KeyBoard_Input);
			KeyBoard.Delete += delegate (object a, EventArgs b)
									{
										GetLastAdvancedTextBox().Delete(App.Store.Settings.ModeType);
									};
			KeyBoard.Left += delegate (object a, EventArgs b)
							   {
								   GetLastAdvancedTextBox().Left();
							   };

			KeyBoard.Right += delegate (object a, EventArgs b)
								{
									GetLastAdvancedTextBox().Right();
								};
			KeyBoard.Up += new EventHandler(KeyBoard_Up);
			KeyBoard.Down += new EventHandler(KeyBoard_Down);
			KeyBoard.Exe += new EventHandler(KeyBoard_Exe);
			KeyBoard.AC += new EventHandler(KeyBoard_AC);
			this.FindViewById<LinearLayout>(Resource.Id.MainMainLayout).LayoutChange += MainActivity_LayoutChange;
			var tv = new TypedValue();
			Theme.ResolveAttribute(Android.Resource.Attribute.ActionBarSize, tv, true);
			// Converts the theme's action bar height into pixels for sizing the buttons below.
			var actionBarHeight = TypedValue.ComplexToDimensionPixelSize(tv.Data, Resources.DisplayMetrics);

			Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbar);
			toolbar.LayoutParameters = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
			toolbar.SetTitleTextColor((int)Android.Graphics.Color.White);

			LinearLayout ll1 = new LinearLayout(this);
			ll1.Orientation = Orientation.Vertical;

			Button btn1 = new Button(this);
			btn1.Text = "𝑥";
			btn1.SetBackgroundColor(Color.Transparent);
			btn1.TextSize = 35;
			btn1.Click += delegate {
				StartActivity(typeof(Variables));
			};
			// Each button is one action bar height wide and half as tall, with the text raised by
			// a negative top padding of 20%. For example, 56 px gives 56 by 28 px with padding
			// -11.
			btn1.LayoutParameters = new ViewGroup.LayoutParams(actionBarHeight, (int)(actionBarHeight * 0.5));
			btn1.SetMinimumWidth(10);
			btn1.SetPadding(0, -(int)(actionBarHeight * 0.2), 0, 0);
			Typeface myTypeface1 = Typeface.CreateFromAsset(Assets, "Fonts/FreeSerif.ttf");
			btn1.SetTypeface(myTypeface1, TypefaceStyle.Normal);
			ll1.AddView(btn1);

			TextView textView1 = new TextView(this);
			textView1.Text = App.loader.GetString(Resource.String.vars);
			// Text size is 20% of a default TextView's size, truncated to an int.
			textView1.TextSize = (int)(new TextView(this).TextSize * 0.2);
			textView1.TextAlignment = TextAlignment.Center;
			textView1.Gravity = GravityFlags.Center;

			Button btn2 = new Button(this);
			btn2.Text = "h";
			btn2.SetBackgroundColor(Color.Transparent);
			btn2.TextSize = 35;
			btn2.Click += delegate {
				StartActivity(typeof(History));
			};
			btn2.LayoutParameters = new ViewGroup.LayoutParams(actionBarHeight, (int)(actionBarHeight * 0.5));
			btn2.SetMinimumWidth(10);
			btn2.SetPadding(0, -(int)(actionBarHeight * 0.2), 0, 0);
			Typeface myTypeface2 = Typeface.CreateFromAsset(Assets, "Fonts/FreeSerif.ttf");
			btn2.SetTypeface(myTypeface1, TypefaceStyle.Normal);
		}

		/// <summary>
		/// Resets the screen to one empty input block and forgets the list of evaluated modes.
		/// </summary>
		void KeyBoard_AC(object sender, EventArgs e)
		{
			ModesOfCalc.Clear();
			main_str = " ";
			MainTextBlock.RemoveAllViews();
			AdvancedTextBox r = new AdvancedTextBox(this);
			TextBlockSetUp(r);
			r.Content = " ";
			r.IsTimerWork = true;
			main_str = " ";
			MainTextBlock.AddView(r);
		}

		/// <summary>
		/// Returns the newest block. The result is null when the stack is empty or its last child
		/// is not an AdvancedTextBox.
		/// </summary>
		AdvancedTextBox GetLastAdvancedTextBox()
		{
			return MainTextBlock.GetChildAt(MainTextBlock.ChildCount - 1) as AdvancedTextBox;
		}

		/// <summary>
		/// Marks the input block as not editable while the calculation runs, so repeated Exe
		/// presses and KeyBoard_Input return early. Every exit path after that point sets it back
		/// to editable.
		/// </summary>
		async void KeyBoard_Exe(object sender, EventArgs e)
		{
			if (GetLastAdvancedTextBox().IsEditable == false)
				return;
			main_str = GetLastAdvancedTextBox().Content;
			// NORM mode accepts any result type. The else-if branch below handles the integer-base
			// modes, which need a non-negative whole number.
			if (App.Store.Settings.ModeType == HistType.NORM)
			{
				if (main_str == " ")
					return;
				Char[] charSeparators = new Char[] { ':', '↲' };

				var separatorsFound = new System.Collections.Generic.List<char>();
				string[] line = main_str.Split(charSeparators);

				for (var o = 0; o < main_str.Length; o++)
				{
					if (main_str[o] == ':' || main_str[o] == '↲')
						separatorsFound.Add(main_str[o]);
				}
				// Sends the raw expression as an analytics event before evaluation.
				Dictionary<string, string> properties = new Dictionary<string, string>();
				properties.Add("equ", main_str);
				Microsoft.Azure.Mobile.Analytics.Analytics.TrackEvent("EXE_AND", properties);
                HockeyApp.MetricsManager.TrackEvent("EXE_AND");
				GetLastAdvancedTextBox().IsEditable = false;
				// Calc runs on a thread pool task. The store is saved after it finishes, whatever
				// the result is.
				var calc_res = await Calculate();
				await App.Store.SaveData(); 
				AtomOper[] history = calc_res.Item2;
				Mth res = calc_res.Item1;
				// Errors whose text contains " fix " have their title replaced by the generic math
				// error string.
				if (res is Err && ((Err)res).error.Contains(" fix "))
				{
					SendLog(((Err)res).title);
					((Err)res).title = App.loader.GetString(Resource.String.math_error);
				}
				// A null result means the expression could not be evaluated. A dialog is shown and
				// the block becomes editable again without adding anything.
				if (res == null)
				{
					AlertDialog.Builder alert = new AlertDialog.Builder(this);
					alert.SetTitle(App.loader.GetString(Resource.String.error));
					alert.SetMessage(App.loader.GetString(Resource.String.cant_find));
					alert.SetPositiveButton(App.loader.GetString(Resource.String.OK), delegate (object senderAlert, DialogClickEventArgs args) { });

					alert.Create().Show();
					GetLastAdvancedTextBox().IsEditable = true;
					return;
				}
				// Other errors appear as a short toast at the top. A failure to show the toast is
				// ignored.
				if (res is Err)
				{
					try
					{
						var toast = Toast.MakeText(this, ((Err)res).error, ToastLength.Short);
						toast.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal, 0, 0);
						toast.Show();
					}
					catch { }
					GetLastAdvancedTextBox().IsEditable = true;
					return;
				}
				else
				{
					// On success the browsing index is reset and the input block's timer is
					// stopped, so it stays as a finished line above the result.
					GetLastAdvancedTextBox().IsEditable = true;
					ModesOfCalc.Add(HistType.NORM);
					curr_index = -1;
					GetLastAdvancedTextBox().IsTimerWork = false;
					GetLastAdvancedTextBox().Update(App.Store.Settings.ModeType);
					if (res is Cmplx)
					{
						// The "G" format length comes from settings, e.g. NumLenght 10 gives
						// "G10". Matrix and list results are stored under a fixed label instead of
						// their values.
						App.Store.History.AddItem(new history_item(main_str, ((Cmplx)res).ToString("G" + App.Store.Settings.NumLenght.ToString()), res, DateTime.Now.ToString("g"), App.Store.Settings.ModeType));
					}
					else if (res is Mtrx)
					{
						App.Store.History.AddItem(new history_item(main_str, "matrix", res, DateTime.Now.ToString("g"), App.Store.Settings.ModeType));
					}
                    else if(res is Lst)
                    {
                        App.Store.History.AddItem(new history_item(main_str, "list", res, DateTime.Now.ToString("g"), App.Store.Settings.ModeType));
                    }
				};
				AdvancedTextBox newblock = new AdvancedTextBox(this);
				TextBlockSetUp(newblock);
				newblock.IsResult = true;
				newblock.result = res;
				newblock.history = history;
					// The result block keeps the result object and its operation history next to
					// the short printed text.
					newblock.Content = res.ToString(App.Store.Settings.NumLenght, PrintType.Short);
				if (res is Mtrx)
				{
					// A matrix result opens Matrix_set_up with key VARS_NAMES.Length. A list
					// result opens the same screen with key -100.
					Intent next = new Intent(this, typeof(Matrix_set_up));
					Bundle extras = new Bundle();
					extras.PutInt("key", App.VARS_NAMES.Length);
					next.PutExtras(extras);
					StartActivity(next);
				}
                if (res is Lst)
                {
                    Intent next = new Intent(this, typeof(Matrix_set_up));
                    Bundle extras = new Bundle();
                    extras.PutInt("key", -100);
                    next.PutExtras(extras);
                    this.StartActivity(next);
                }
                newblock.IsTimerWork = false;
				MainTextBlock.AddView(newblock);

				AdvancedTextBox r = new AdvancedTextBox(this);
				TextBlockSetUp(r);
				r.Content = " ";
				main_str = " ";
				r.IsTimerWork = true;
				MainTextBlock.AddView(r);
				// The scroll is posted so it runs after the two new blocks are laid out.
				ScrollViewerofTextBlock.Post(new Runnable(() => ScrollViewerofTextBlock.FullScroll(FocusSearchDirection.Down)));
				timer = 0;
			}
			else if (App.Store.Settings.ModeType == HistType.HEX || App.Store.Settings.ModeType == HistType.DEC || App.Store.Settings.ModeType == HistType.OCT || App.Store.Settings.ModeType == HistType.BIN)
			{
				// Integer-base branch. It rejects errors, results with a denominator other than 1,
				// and negative values.
				if (main_str == " ")
					return;
				GetLastAdvancedTextBox().IsEditable = false;
				var calc_res = await Calculate();
				AtomOper[] history = calc_res.Item2;
				Mth res = calc_res.Item1;
				// Here errors are shown in a dialog using the error's own title and message.
				if (res is Err)
				{
					AlertDialog.Builder alert = new AlertDialog.Builder(this);
					alert.SetTitle((res as Err).title);
					alert.SetMessage((res as Err).error);
					alert.SetPositiveButton(App.loader.GetString(Resource.String.OK), delegate (object senderAlert, DialogClickEventArgs args)
					{
					});

					alert.Create().Show();
					GetLastAdvancedTextBox().IsEditable = true;
					return;
				}
				// The real part is held as a fraction string. It is whole only when the
				// denominator is 1, e.g. "255/1". No result, a matrix or a list is not whole.
				if (!(res is Cmplx) || !((Cmplx)res).re.EndsWith("/1"))
				{
					AlertDialog.Builder alert = new AlertDialog.Builder(this);
					alert.SetTitle(App.loader.GetString(Resource.String.error));
					alert.SetMessage(App.loader.GetString(Resource.String.whole_num));
					alert.SetPositiveButton(App.loader.GetString(Resource.String.OK), delegate (object senderAlert, DialogClickEventArgs args) { });

					alert.Create().Show();
					GetLastAdvancedTextBox().IsEditable = true;
					return;
				}
				// Negative whole numbers are rejected, so the base conversions below see only
				// values of zero or more.
				if (((Cmplx)res).real() < 0)
				{
					AlertDialog.Builder alert = new AlertDialog.Builder(this);
					alert.SetTitle(App.loader.GetString(Resource.String.error));
					alert.SetMessage("This type of calculation support only calculation with positive answer");
					alert.SetPositiveButton(App.loader.GetString(Resource.String.OK), delegate (object senderAlert, DialogClickEventArgs args) { });

					alert.Create().Show();
					GetLastAdvancedTextBox().IsEditable = true;
					return;
				}
				ModesOfCalc.Add(App.Store.Settings.ModeType);
				curr_index = -1;
				GetLastAdvancedTextBox().IsEditable = true;
				// Puts the evaluated text back into the input block before it is frozen.
				GetLastAdvancedTextBox().Content = main_str;
				GetLastAdvancedTextBox().IsTimerWork = false;
				GetLastAdvancedTextBox().Update(App.Store.Settings.ModeType);
				if (res is Cmplx)
				{
					if (App.Store.Settings.ModeType == HistType.NORM)
						App.Store.History.AddItem(new history_item(main_str, ((Cmplx)res).ToString("G" + App.Store.Settings.NumLenght.ToString()), res, DateTime.Now.ToString("g"), App.Store.Settings.ModeType));

					else
					{
						try
						{
							// Dropping the last two characters removes the "/1" suffix. For
							// example, "255/1" becomes "255", giving BIN 11111111, OCT 377, DEC
							// 255 and HEX ff. A value outside the Int32 range throws, and then no
							// history entry is added.
							string t = ((Cmplx)res).re;
							t = t.Substring(0, t.Length - 2);
							string resultText = "BIN: " + System.Convert.ToString(System.Convert.ToInt32(t), 2);
							resultText += "\nOCT: " + System.Convert.ToString(System.Convert.ToInt32(t), 8);
							resultText += "\nDEC: " + System.Convert.ToString(System.Convert.ToInt32(t), 10);
							resultText += "\nHEX: " + System.Convert.ToString(System.Convert.ToInt32(t), 16);
							App.Store.History.AddItem(new history_item(main_str, resultText, res, DateTime.Now.ToString("g"), App.Store.Settings.ModeType));
						}
						catch { }
					}
				}
				else if (res is Mtrx)
				{
					App.Store.History.AddItem(new history_item(main_str, "matrix", res, DateTime.Now.ToString("g"), App.Store.Settings.ModeType));
				}
                else if(res is Lst)
                {
                    App.Store.History.AddItem(new history_item(main_str, "list", res, DateTime.Now.ToString("g"), App.Store.Settings.ModeType));
                }

				AdvancedTextBox newblock = new AdvancedTextBox(this);
				TextBlockSetUp(newblock);
				newblock.IsResult = true;
				newblock.IsTimerWork = false;
				if (App.Store.Settings.ModeType == HistType.NORM)
				{
					if (res is Cmplx)
						newblock.Content = ((Cmplx)res).ToString("G" + App.Store.Settings.NumLenght.ToString());
					if (res is Mtrx)
						newblock.Content = "matrix";
                    if (res is Lst)
                        newblock.Content = "list";
                }
				else
				{
					// Same conversion for the result block, with HEX upper-cased ("FF") and a font
					// size of 24. A value outside the Int32 range shows the "Too big!" dialog
					// instead.
					try
					{
						string t = ((Cmplx)res).re;
						t = t.Substring(0, t.Length - 2);
						newblock.Content = "BIN: " + System.Convert.ToString(System.Convert.ToInt32(t), 2);
						newblock.Content += "\nOCT: " + System.Convert.ToString(System.Convert.ToInt32(t), 8);
						newblock.Content += "\nDEC: " + System.Convert.ToString(System.Convert.ToInt32(t), 10);
						newblock.Content += "\nHEX: " + System.Convert.ToString(System.Convert.ToInt32(t), 16).ToUpper();
						newblock.FontSize = 24;
					}
					catch
					{
						AlertDialog.Builder alert = new AlertDialog.Builder(this);
						alert.SetTitle(App.loader.GetString(Resource.String.math_error));
						alert.SetMessage("Too big!");
						alert.SetPositiveButton(App.loader.GetString(Resource.String.OK), delegate (object senderAlert, DialogClickEventArgs args) { });
						alert.Create().Show();
					}
				}
				// As in the NORM branch, the result block and a fresh input block are appended,
				// but the scroll runs at once rather than posted.
				MainTextBlock.AddView(newblock);

				AdvancedTextBox r = new AdvancedTextBox(this);
				TextBlockSetUp(r);
				r.Content = " ";
				main_str = " ";
				r.IsTimerWork = true;
				MainTextBlock.AddView(r);
				ScrollViewerofTextBlock.FullScroll(FocusSearchDirection.Down);
				timer = 0;
			}
		}
		/// <summary>
		/// Reads main_str when the task runs, so callers must set it first.
		/// </summary>
		private Task<Tuple<Mth, AtomOper[]>> Calculate()
		{
			return Task.Run(() => MyMath.Calculate.Calc(main_str, true));
		}
		void SendLog(string title)
		{
		}

		/// <summary>
		/// Steps to lower history indices, skipping entries from other modes. Nothing happens at
		/// index 0 or -1. For example, with modes [NORM, HEX, NORM], index 2 and mode NORM, the
		/// walk skips 1 and shows 0.
		/// </summary>
		void KeyBoard_Down(object sender, EventArgs e)
		{
			ScrollViewerofTextBlock.FullScroll(FocusSearchDirection.Down);
			if ((curr_index == -1) && CalcHistoryItems(App.Store.Settings.ModeType) == 0)
				return;
			if (curr_index > 0)
			{
				if (App.Store.History.Count == 0)
					return;

				var prev_index = curr_index;
				// Moves back towards newer entries, past entries from other modes. If the walk runs
				// past the newest, the previous index is restored, so the newest match stays selected.
				curr_index--;
				// The break at -1 stops the loop before History[-1] would be read.
				while (App.Store.History[curr_index].mode != App.Store.Settings.ModeType)
				{
					curr_index--;
					if (curr_index == -1)
						break;
				}
				if (curr_index == -1)
					curr_index = prev_index;

				// Loads the chosen entry into the input block and moves the cursor to its end.
				main_str = App.Store.History[curr_index].equ;
				GetLastAdvancedTextBox().Content = main_str;
				GetLastAdvancedTextBox().ToEnd();
				ScrollViewerofTextBlock.FullScroll(FocusSearchDirection.Down);
			}
		}

		/// <summary>
		/// Counts history entries recorded under mode t. Up and Down use it to return early when no
		/// entry matches.
		/// </summary>
		int CalcHistoryItems(HistType t)
		{
			int res = 0;
			for (int i = 0; i < App.Store.History.Count; i++)
			{
				if (App.Store.History[i].mode == t)
					res++;
			}
			return res;
		}

		/// <summary>
		/// Steps to higher history indices, skipping entries from other modes, and stays put at the
		/// last index. For example, from -1 with modes [HEX, NORM] and mode NORM, the walk skips 0
		/// and shows 1.
		/// </summary>
		void KeyBoard_Up(object sender, EventArgs e)
		{
			ScrollViewerofTextBlock.FullScroll(FocusSearchDirection.Down);
			// When browsing starts from -1, this guard ensures a matching entry exists, so the
			// walk cannot end with -1 restored and used as an index.
			if ((curr_index == -1) && CalcHistoryItems(App.Store.Settings.ModeType) == 0)
				return;
			if (curr_index < App.Store.History.Count)
			{
				if (App.Store.History.Count == 0)
					return;

				var prev_index = curr_index;
				if (curr_index != App.Store.History.Count - 1)
				{
					curr_index++;
					while (App.Store.History[curr_index].mode != App.Store.Settings.ModeType)
					{
						curr_index++;
						if (curr_index == App.Store.History.Count)
							break;
					}
				}
				// Walking past the end restores the previous index, so the last matching entry
				// stays shown.
				if (curr_index == App.Store.History.Count)
					curr_index = prev_index;

				main_str = App.Store.History[curr_index].equ;
				GetLastAdvancedTextBox().Content = main_str;
				GetLastAdvancedTextBox().ToEnd();
				ScrollViewerofTextBlock.FullScroll(FocusSearchDirection.Down);
			}
		}

		/// <summary>
		/// Ignores input while an evaluation is running.
		/// </summary>
		void KeyBoard_Input(object source, MyEventArgs e)
		{
			if (GetLastAdvancedTextBox().IsEditable == false)
				return;
			if (MyMath.Calculate.funk2.Any(e.GetText().Contains) ||
				   MyMath.Calculate.funk3.Any(e.GetText().Contains))
				if (e.GetType() != InputType.Pico && e.GetType() != InputType.Letter && e.GetType() != InputType.FuncUp)
				{
					e.GetType();
				}
			ScrollViewerofTextBlock.FullScroll(FocusSearchDirection.Down);

			{
				var symbol = e.GetText();
				// An operator typed into an empty block (content length 1, the single space) is
				// preceded by "ans", so "+" starts the expression "ans+".
				if (symbol == "×" || symbol == "/" || symbol == "+" || symbol == "-" || symbol == "^" || symbol == "➜")
				{
					if (((MainTextBlock.GetChildAt(MainTextBlock.ChildCount - 1) as AdvancedTextBox).Content.Length == 1))
						InsertSymbol("ans");
				}
				
				InsertSymbol(symbol);
				if (symbol == "↲")
					ScrollViewerofTextBlock.FullScroll(FocusSearchDirection.Down);
			}
		}
		/// <summary>
		/// Applies the shared look and the current mode to a new block and hooks its copy and SMS
		/// context actions. Every block added to the stack goes through here.
		/// </summary>
		void TextBlockSetUp(AdvancedTextBox t)
		{
			LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
			layoutParams.SetMargins(10, 5, 10, 5);

			t.LayoutParameters = layoutParams;
			if (App.Store.Settings.Theme == ThemeMode.Light)
				t.SetTextColor(Android.Graphics.Color.Black);
			else
				t.SetTextColor(Android.Graphics.Color.White);

			t.FontSize = (float)App.Store.Settings.GetSettingsFontSize();
			RegisterForContextMenu(t);
			t.ContextMenuCopy += OnContextMenuClicked;
			t.ContextMenuSMS += ClicSendSMS;
			t.Mode = App.Store.Settings.ModeType;

			t.FontFamily = "/Fonts/InconsolataNew.ttf#Inconsolata";
		}
		void ClicSendSMS(object sender, string t)
		{
			SendSMS(t);
		}

		/// <summary>
		/// Stores the copied text in the app-wide buffer used by Paste, then enables or dims the
		/// Paste item to match.
		/// </summary>
		private void OnContextMenuClicked(object sender, string t)
		{
			((App)App.getApp()).CopyPasteBuffer = t;
			var PasteItem = ((Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbar)).Menu.GetItem(4);
			if (((App)App.getApp()).CopyPasteBuffer == null || ((App)App.getApp()).CopyPasteBuffer == "")
			{
				PasteItem.Icon.Alpha = 130;
				PasteItem.SetEnabled(false);
			}
			else
			{
				PasteItem.Icon.Alpha = 255;
				PasteItem.SetEnabled(true);
			}
		}

		/// <summary>
		/// Sizes the keyboard on each layout change. Its width is twice the display width and its
		/// height is 65% of it, e.g. 1080 px gives 2160 by 702.
		/// </summary>
		void MainActivity_LayoutChange(object sender, Android.Views.View.LayoutChangeEventArgs e)
		{
			var display = this.WindowManager.DefaultDisplay;
			var width = display.Width;

			KeyBoard.LayoutParameters.Width = (int)(2f * display.Width);
			KeyBoard.LayoutParameters.Height = (int)(display.Width * 0.65f);
		}

		/// <summary>
		/// Any insertion ends history browsing, so the next Up starts again from index 0.
		/// </summary>
		private void InsertSymbol(string str)
		{
			curr_index = -1;
			(MainTextBlock.GetChildAt(MainTextBlock.ChildCount - 1) as AdvancedTextBox).InsertText(str, App.Store.Settings.ModeType);
		}
	}

}

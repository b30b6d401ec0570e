/*
 * Shows the stored lists as a spreadsheet-like grid and lets the user browse and edit their
 * numbers with a custom keyboard. Column 0 is the read-only "ans" list, and every other column is
 * a stored list. The body grid scrolls both ways, and its scroll views drive the header row and
 * the row-number column so they stay lined up. `CurrList` and `CurrItem` mark the selected cell,
 * which is highlighted gray. The page is in Navigate mode, where arrows move the selection, or in
 * Edit mode, where typed text is evaluated on a worker task when Exe is pressed and written back
 * into the list. Toolbar menu listeners call back into the public list operations, and each one
 * ends by refreshing the column through `UpdateList`.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using System.Linq;
using WelbeRel;
using Android.Graphics;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using System.Threading.Tasks;
using Android.Support.V7.App;

namespace ElriRix
{
	/// <summary>
	/// Activity holding the list grid, a text box for the selected value, a toolbar and a
	/// matrix-style keyboard, stacked in that order inside the layout's `RelLayout`.
	/// </summary>
	[Android.App.Activity (Label = "ListsPage",Theme="@style/MyTheme.BaseMtrLst")]			
		public class ListsPage : MyActivity
		{
			MyKeyboard KeyBoard;
			AdvancedTextBox MainTextBlock;
			/// <summary>
			/// Outer 3x3 grid: header in row 0, column 2; a vertical separator down column 1; a
			/// horizontal separator in row 1; row numbers in row 2, column 0; the scrolling body in
			/// row 2, column 2.
			/// </summary>
			ListGridLayout MainGrid;
			MatHorizontalScrollView HeaderScrollView;
			MatScrollView VerticalMainScrollView;
			ScrollView RowScrollView;
			/// <summary>
			/// Cell grid, filled column by column, so the cell for list c, row r is child
			/// c*RowCount + r.
			/// </summary>
			GridLayout ListsGrid;
			View FirstVerticalLine;
			MatHorizontalScrollView HorizontalMainScrollView;
			LinearLayout RowLinearLayout;
			global::Android.Support.V7.Widget.Toolbar _Toolbar;
			/// <summary>
			/// Snapshot of the typed expression that `Calculate` evaluates on the worker thread.
			/// </summary>
			string main_str = "";
			/// <summary>
			/// Navigate moves the selection with the arrows; Edit routes arrows and Delete to the
			/// text box.
			/// </summary>
			Mode CurrMode;
			/// <summary>
			/// Index of the selected column; 0 is the "ans" list, as resolved by `GetList`.
			/// </summary>
			int CurrList
			{
				get{return _CurrList;}
				set{
					if(ListsGrid != null)
						SetCellColor(Color.Transparent);
					_CurrList = value;
					if(ListsGrid != null)
						SetCellColor(Color.Gray);
					// Each column is 72dp wide (70dp text plus a 2dp line). It scrolls only when
					// the cell's left edge is left of the view or its right edge is past it; e.g.
					// at density 2, list 5 starts at 720px, so a ScrollX of 800 triggers a scroll.
					if(HorizontalMainScrollView != null && (HorizontalMainScrollView.ScrollX > (int)pxFromDp(72)*value || HorizontalMainScrollView.ScrollX + HorizontalMainScrollView.Width < (int)pxFromDp(72)*(value+1)))
						HorizontalMainScrollView.ScrollTo((int)pxFromDp(72)*value,HorizontalMainScrollView.ScrollX);
				}
			}
			/// <summary>
			/// Row of the selected cell; a value equal to the list's length is the empty append
			/// slot after the last item.
			/// </summary>
			int CurrItem
			{
				get{return _CurrItem;}
				set{
					if(ListsGrid != null)
						SetCellColor(Color.Transparent);
					_CurrItem = value;
					if(ListsGrid != null)
						SetCellColor(Color.Gray);
					// Rows are 30dp high, so row n spans 30n to 30(n+1) dp; it scrolls only when
					// that span is not fully visible.
					if(VerticalMainScrollView != null && (VerticalMainScrollView.ScrollY > (int)pxFromDp(30)*value || VerticalMainScrollView.ScrollY + VerticalMainScrollView.Height < (int)pxFromDp(30)*(value+1)))
						VerticalMainScrollView.ScrollTo(VerticalMainScrollView.ScrollY,(int)pxFromDp(30)*value);
				}
			}
			/// <summary>
			/// Backing fields. `SetCellColor` reads these directly so the setters can clear the old
			/// cell before changing them.
			/// </summary>
			int _CurrList = 0;
			int _CurrItem = 0;
			/// <summary>
			/// Pixel sizes cached by `SizeChangedEvent` once the outer grid has been measured.
			/// </summary>
			int HeaderHeight;
			int MainGridHeight;
			/// <summary>
			/// Builds the whole view tree in code, wires up scroll syncing, the menu and the
			/// keyboard, then shows the first item.
			/// </summary>
			protected override void OnCreate(Android.OS.Bundle savedInstanceState)
			{   
				// Window flags are added before `base.OnCreate` and before the content view is
				// set.
				Window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);
				Window.AddFlags(WindowManagerFlags.Fullscreen);

				base.OnCreate(savedInstanceState);

				// Create your application here
				SetContentView(Resource.Layout.ListControl);
				RequestedOrientation = ScreenOrientation.Portrait;
				Title = App.loader.GetString(Resource.String.ListPage).ToLower();

				var layout = (this.FindViewById(Resource.Id.RelLayout) as LinearLayout);

				MainGrid = new ListGridLayout (this);
				// Zero height with weight 1 lets the outer grid take whatever height the text box,
				// toolbar and keyboard leave over.
				MainGrid.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,0)
				{
					LeftMargin= 10,
					Weight = 1,
				};
				MainGrid.ColumnCount = 3;
				MainGrid.RowCount = 3;

				// The header scroll view's size change is what triggers the resize pass in
				// `SizeChangedEvent`.
				HeaderScrollView = new MatHorizontalScrollView(this);
				HeaderScrollView.LayoutParameters = new GridLayout.LayoutParams()
				{
					Height = LinearLayout.LayoutParams.WrapContent,
					Width = LinearLayout.LayoutParams.MatchParent,
					RowSpec = GridLayout.InvokeSpec(0),
					ColumnSpec = GridLayout.InvokeSpec(2),
				};
				HeaderScrollView.SizeChangedEvent += SizeChangedEvent;

				var HeaderLinearLayout = new LinearLayout (this);

				// One header per name in `App.VARS_NAMES` plus a leading "ans" header, matching
				// the column order from `GetList`.
				for(int i = 0; i<App.VARS_NAMES.Length+1;i++)
				{
					var mylinear = new LinearLayout (this);
					var headText = new TextView (this){
						TextSize = 12,
						};
					if(i == 0)
						headText.Text = "List ans";
					else
						headText.Text = "List " + App.VARS_NAMES[i-1];
					// Header cells use the same 70dp x 30dp size and 2dp line as body cells, so
					// the columns line up.
					headText.LayoutParameters = new LinearLayout.LayoutParams((int)pxFromDp(70), (int)pxFromDp(30));
					headText.Gravity = GravityFlags.Center;
					headText.TextAlignment = TextAlignment.Center;
					headText.SetTextColor(Color.Black);

					var verticalView = new View(this);
					verticalView.LayoutParameters = new LinearLayout.LayoutParams((int)pxFromDp(2), (int)pxFromDp(30));
					verticalView.SetBackgroundColor(Color.Black);

					mylinear.AddView(headText);
					mylinear.AddView(verticalView);
					HeaderLinearLayout.AddView(mylinear);
				}

				// Spans rows 0–2 of column 1, separating the row numbers from the body.
				FirstVerticalLine = new View(this);
				FirstVerticalLine.LayoutParameters = new GridLayout.LayoutParams()
				{
					Width = (int)pxFromDp(2), 
					Height = LinearLayout.LayoutParams.MatchParent,
					RowSpec = GridLayout.InvokeSpec(0,3), 
					ColumnSpec = GridLayout.InvokeSpec(1) 
				};
				FirstVerticalLine.SetBackgroundColor(Color.Black);

				var SecondHorizontalLine = new View (this);
				SecondHorizontalLine.LayoutParameters = new GridLayout.LayoutParams ()
				{
					Width = LinearLayout.LayoutParams.MatchParent, 
					Height = (int)pxFromDp(2),
					RowSpec = GridLayout.InvokeSpec(1), 
					ColumnSpec = GridLayout.InvokeSpec(2) 
				};
				SecondHorizontalLine.SetBackgroundColor(Color.Black);

				HeaderScrollView.AddView(HeaderLinearLayout);

				RowScrollView = new ScrollView (this);
				RowScrollView.LayoutParameters = new GridLayout.LayoutParams()
				{
					Height = LinearLayout.LayoutParams.MatchParent,
					Width = LinearLayout.LayoutParams.WrapContent,
					RowSpec = GridLayout.InvokeSpec(2),
					ColumnSpec = GridLayout.InvokeSpec(0),
				};

				RowLinearLayout = new LinearLayout (this);
				RowLinearLayout.Orientation = Orientation.Vertical;
				// One label for each row of the grid below: the longest list plus one, at least 20.
				for(int i = 0; i < Math.Max(App.Store.Data.lists.Max(list => list.length) + 1, 20);i++)
				{
					var linearRow = new LinearLayout (this);
					var rowText = new TextView (this){
						TextSize = 12,
						Text = (i+1).ToString()+" ",
					};
					rowText.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,(int)pxFromDp(30))
					{
						Gravity = GravityFlags.Right,
					};
					rowText.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
					rowText.TextAlignment = TextAlignment.Center;
					rowText.SetTextColor(Color.Black);
					RowLinearLayout.AddView(rowText);
				}

				RowScrollView.AddView(RowLinearLayout);

				// The body nests a horizontal scroll view inside a vertical one so the cell grid
				// can scroll both ways.
				VerticalMainScrollView = new MatScrollView(this)
				{
					LayoutParameters = new GridLayout.LayoutParams()
					{
						Height = LinearLayout.LayoutParams.MatchParent,
						Width = LinearLayout.LayoutParams.MatchParent,
						RowSpec = GridLayout.InvokeSpec(2),
						ColumnSpec = GridLayout.InvokeSpec(2),
					}
				};
				// Vertical body scrolling is copied to the row-number column so the labels follow
				// the rows.
				VerticalMainScrollView.Scrolling += (object a, ScrollEventArgs b) => {
					if(RowScrollView != null)
						RowScrollView.ScrollTo(b.x,b.y);
				};

				HorizontalMainScrollView = new MatHorizontalScrollView (this);
				// Horizontal body scrolling is copied to the header so the column titles follow
				// the columns.
				HorizontalMainScrollView.Scrolling += (object a, ScrollEventArgs b) => {
					if(HeaderScrollView != null)
						HeaderScrollView.ScrollTo(b.x,b.y);
				};

				VerticalMainScrollView.AddView(HorizontalMainScrollView);

				ListsGrid = new GridLayout (this);
				ListsGrid.LayoutParameters = new FrameLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent,LinearLayout.LayoutParams.WrapContent);

				// Same row count as the label loop: longest list plus one append row, but never
				// fewer than 20 rows.
				var CountRows = App.Store.Data.lists.OrderByDescending(list => list.length).First().length;
				// The arrow handlers wrap the selection between columns 0 and 26, matching these
				// 27 columns.
				ListsGrid.ColumnCount = 27;
				ListsGrid.RowCount = CountRows + 1 >= 20 ? CountRows +1 : 20;
				// The outer loop runs over columns, so each column's cells are contiguous;
				// `SetCellColor`, `SetCellText` and `UpdateList` index children on that layout.
				for(int i =0; i < ListsGrid.ColumnCount; i++)
				{
					for(int j = 0; j < ListsGrid.RowCount; j++)
					{
						ListsGrid.AddView(CreateListItem(i,j));
					}
				}
				HorizontalMainScrollView.AddView(ListsGrid);

				// Grid placement comes from each child's row and column specs, not from the order
				// they are added.
				MainGrid.AddView(VerticalMainScrollView);
				MainGrid.AddView(SecondHorizontalLine);
				MainGrid.AddView(RowScrollView);
				MainGrid.AddView(FirstVerticalLine);
				MainGrid.AddView(HeaderScrollView);

				// The text box starts in result mode showing "0"; `SetMainTextBlockValue` below
				// replaces this with the selected item.
				MainTextBlock = new AdvancedTextBox(this){
					Mode = (WelbeRel.HistType.NORM),
					result = new Cmplx(),
					IsResult = true,
					Content = "0", 
				};
				var lparams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
				lparams.SetMargins(10,5,10,5);
				MainTextBlock.LayoutParameters = lparams;

				_Toolbar = new Android.Support.V7.Widget.Toolbar(this);
				_Toolbar.LayoutParameters = new ViewGroup.LayoutParams( ViewGroup.LayoutParams.MatchParent,ViewGroup.LayoutParams.WrapContent);
				Color color;
				// On Lollipop and later the toolbar takes the theme's colorPrimary; older versions
				// use a fixed color.
				if(Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
				{
					TypedValue typedValue = new TypedValue();
					Theme.ResolveAttribute(Android.Resource.Attribute.ColorPrimary, typedValue, true);
					color = new Android.Graphics.Color(typedValue.Data);
				}
				else
				{
					color = Android.Graphics.Color.ParseColor("#212121");
				}
				_Toolbar.SetBackgroundColor(color);
				this._Toolbar.InflateMenu (Resource.Menu.lists_menu);
				// Settings and About are added after inflating `lists_menu`, and items 0–4 are
				// then taken as sort, insert, delete, clear and paste.
				var settingsmenu = _Toolbar.Menu.Add(App.loader.GetString(Resource.String.SettingsString));
				var aboutMenu = _Toolbar.Menu.Add(App.loader.GetString(Resource.String.AboutString));
				var sortMenu = _Toolbar.Menu.GetItem(0);
				var insertItemMenu = _Toolbar.Menu.GetItem(1);
				var deleteItemMenu = _Toolbar.Menu.GetItem(2);
				var clearListMenu = _Toolbar.Menu.GetItem(3);
				var pasteMenu = _Toolbar.Menu.GetItem(4);
				settingsmenu.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this,MenuItemOnMenuItemClickListenerType.Settings));
				aboutMenu.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this,MenuItemOnMenuItemClickListenerType.About));
				sortMenu.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this,MenuItemOnMenuItemClickListenerType.Sort));
				insertItemMenu.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this,MenuItemOnMenuItemClickListenerType.InsertItem));
				deleteItemMenu.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this,MenuItemOnMenuItemClickListenerType.DeleteItem));
				clearListMenu.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this,MenuItemOnMenuItemClickListenerType.ClearList));
				pasteMenu.SetOnMenuItemClickListener(new MainMenuItemOnMenuItemClickListener(this,MenuItemOnMenuItemClickListenerType.Paste));

				KeyBoard = new MyKeyboard (this,WelbeRel.MyKeyboardType.Matrix);
				// On every layout change the keyboard is sized from the display width, e.g. a
				// 1080px-wide display gives 2160 x 702 px.
				layout.LayoutChange += (object a,  View.LayoutChangeEventArgs c) => 
				{
					var dispaly = this.WindowManager.DefaultDisplay;
					var width = dispaly.Width; 
					KeyBoard.LayoutParameters.Width = (int)(width*2f);  
					KeyBoard.LayoutParameters.Height = ((int)(width*0.65f));
				};
				KeyBoard.Right += KeyBoard_Right;
				KeyBoard.Left += KeyBoard_Left;
				KeyBoard.Up += KeyBoard_Up;
				KeyBoard.Down += KeyBoard_Down;
				KeyBoard.Input += KeyBoard_Input;
				KeyBoard.Exe += KeyBoard_Exe;
				KeyBoard.Delete += KeyBoard_Delete;

				layout.AddView(MainGrid);
				layout.AddView(MainTextBlock);
				layout.AddView(_Toolbar);
				layout.AddView(KeyBoard);

				// Switches to Navigate mode and shows item 0 of the "ans" list.
				SetMainTextBlockValue();

				this.RegisterForContextMenu(MainTextBlock);
				MainTextBlock.ContextMenuCopy += OnContextMenuClicked;
				MainTextBlock.ContextMenuSMS += ClicSendSMS;
			}
			/// <summary>
			/// Fits the body and the row column to the space below the header, and the header and
			/// body to the width right of the separators; it does nothing until both heights are
			/// nonzero.
			/// </summary>
			void SizeChangedEvent(object a, int w, int h)
			{
				if(MainGrid.Height > 0 && HeaderScrollView.Height > 0)
				{
					MainGridHeight = MainGrid.Height;
					HeaderHeight =  HeaderScrollView.Height;
					// E.g. an outer grid 900px high with a 60px header gives the body and the row
					// column 840px each.
					VerticalMainScrollView.LayoutParameters.Height = MainGridHeight - HeaderHeight;
					VerticalMainScrollView.LayoutParameters.Width = MainGrid.Width - FirstVerticalLine.Width - RowScrollView.Width;
					HeaderScrollView.LayoutParameters.Width = MainGrid.Width - FirstVerticalLine.Width - RowScrollView.Width;
					RowScrollView.LayoutParameters.Height = MainGridHeight - HeaderHeight;

					// New layout params take effect only after a layout pass, so each view queues
					// a `RequestLayout` on its message queue.
					VerticalMainScrollView.Post(new Java.Lang.Runnable(()=>{
						VerticalMainScrollView.RequestLayout();
					}));
					HeaderScrollView.Post(new Java.Lang.Runnable(()=>{
						HeaderScrollView.RequestLayout();
					}));
					RowScrollView.Post(new Java.Lang.Runnable(()=>{
						RowScrollView.RequestLayout();
					}));

				}
			}
			/// <summary>
			/// Delete only edits text in Edit mode; there is no Navigate-mode action.
			/// </summary>
			void KeyBoard_Delete(object sender, EventArgs e)
			{
				if(CurrMode == Mode.Edit)
					MainTextBlock.Delete((HistType.NORM));
			}
			/// <summary>
			/// Moves down, stopping at the append slot (index equal to the list's length).
			/// </summary>
			void KeyBoard_Down(object sender, EventArgs e)
			{
				if(CurrMode == Mode.Navigate)
				{
					if(CurrItem < GetList(CurrList).length)
						CurrItem++;
					SetMainTextBlockValue();
				}
			}

			void KeyBoard_Input(object source, MyEventArgs e)
			{
				InsertSymbol (e.GetText ());
			}

			/// <summary>
			/// Evaluates the typed expression off the UI thread and stores a scalar result in the
			/// selected cell, then moves down one row.
			/// </summary>
			async void KeyBoard_Exe(object sender, EventArgs e)
			{
				// A content of " " is the blank state that `InsertSymbol` sets when editing
				// starts, so pressing Exe before typing does nothing.
				if(MainTextBlock.Content != " " && CurrMode == Mode.Edit)
				{
					// Editing is blocked while the worker task runs so `main_str` and the text box
					// cannot change mid-calculation.
					MainTextBlock.IsEditable = false;
					main_str = MainTextBlock.Content;
					Mth r = await Calculate();
					MainTextBlock.IsEditable = true;
					// Error results are shown as a toast; matrix and list results are refused,
					// since a cell holds one value.
					if(!(r is Err))
					{
						if( r is Mtrx || r is Lst)
						{
							var toast = Toast.MakeText(this,"Don't use matrix or list as list element!", ToastLength.Short);
							toast.SetGravity (GravityFlags.Top | GravityFlags.CenterHorizontal,0,0);
							toast.Show ();
						}
						else
						{
							// Writing to the append slot adds a new item; any other row overwrites
							// the existing item.
							if(GetList(CurrList).length == CurrItem)
							{
								// When the append slot is the last grid row, one row is added so a
								// new append slot exists below it.
								if(ListsGrid.RowCount == CurrItem + 1)
								{
									ListsGrid.RowCount++;
									for(int i = 0; i < ListsGrid.ColumnCount; i++)
									{
										// With the new row count R, column i's new cell goes at
										// R*i + R-1, the end of its block. E.g. growing from 20 to
										// 21 rows inserts at 20, 41, 62 and so on, keeping the
										// column-by-column indexing.
										ListsGrid.AddView(CreateListItem(i,CurrItem+1),ListsGrid.RowCount*i+CurrItem+1);
									}
									var rowLinear = new LinearLayout (this);
									var rowText = new TextView (this){TextSize = 12, Text = ListsGrid.RowCount.ToString()+" "};
									rowText.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,(int)pxFromDp(30))
									{
										Gravity = GravityFlags.Right,
									};
									rowText.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
									rowText.TextAlignment = TextAlignment.Center;
									rowText.SetTextColor(Color.Black);
									RowLinearLayout.AddView(rowText);
									// Scrolls to the bottom after the new row has been laid out.
									VerticalMainScrollView.Post(new Java.Lang.Runnable(()=>{
										VerticalMainScrollView.FullScroll(FocusSearchDirection.Down);
									}));
								}
								// The cell text is set before `CurrItem++` because `SetCellText`
								// writes to the currently selected cell.
								GetList(CurrList).Add(r as Cmplx);
								SetCellText(MatrixControl.ToStr(r as Cmplx, 7));
								CurrItem++;
								SetMainTextBlockValue();
							}
							else
							{
								GetList(CurrList)[CurrItem] = r as Cmplx;
								SetCellText(MatrixControl.ToStr(r as Cmplx, 7));
								CurrItem++;
								SetMainTextBlockValue();
							}
						}
					}
					else
					{
						var toast = Toast.MakeText(this,(r as Err).error, ToastLength.Short);
						toast.SetGravity (GravityFlags.Top | GravityFlags.CenterHorizontal,0,0);
						toast.Show ();
					}
				}
			}

			/// <summary>
			/// Moves up, stopping at row 0.
			/// </summary>
			void KeyBoard_Up(object sender, EventArgs e)
			{
				if(CurrMode == Mode.Navigate)
				{
					if(CurrItem > 0)
						CurrItem--;
					SetMainTextBlockValue();
				}
			}

			/// <summary>
			/// Left in Navigate mode moves to the previous column, wrapping from 0 to 26; in Edit
			/// mode it moves the text cursor.
			/// </summary>
			void KeyBoard_Left(object sender, EventArgs e)
			{
				if(CurrMode == Mode.Navigate)
				{
					if(CurrList >= 0)
					{
						if(CurrList > 0)
							CurrList--;
						else
							CurrList = 26;
						// If the new column is shorter, the row is clamped to that column's append
						// slot.
						if(GetList(CurrList).length < CurrItem)
							CurrItem = GetList(CurrList).length;
						SetMainTextBlockValue();
					}
				}
				else
				{
					MainTextBlock.Left ();
				}
			}

			/// <summary>
			/// Right moves to the next column, wrapping from 26 back to 0, and clamps the row like
			/// Left.
			/// </summary>
			void KeyBoard_Right(object sender, EventArgs e)
			{
				if(CurrMode == Mode.Navigate)
				{
					if(CurrList <= 26)
					{
						if(CurrList < 26)
							CurrList++;
						else
							CurrList = 0;
						if(GetList(CurrList).length < CurrItem)
							CurrItem = GetList(CurrList).length;
						SetMainTextBlockValue();
					}
				}
				else
				{
					MainTextBlock.Right ();
				}
			}

			/// <summary>
			/// Maps a column to its data: column 0 is the last entry of `App.Store.Data.lists`
			/// ("ans"), and column i &gt; 0 is entry i-1.
			/// </summary>
			Lst GetList(int i)
			{
				if(i == 0)
					return App.Store.Data.lists[App.Store.Data.lists.Count-1];
				else
					return App.Store.Data.lists[i-1];
			}

			/// <summary>
			/// Runs the calculator on a thread-pool task over the `main_str` snapshot and returns
			/// the first tuple item as the result.
			/// </summary>
			Task<Mth> Calculate ()
			{
				return Task<Mth>.Run (()=> 
				{
					return MyMath.Calculate.Calc(main_str,false).Item1;
				}
				);
			}

			/// <summary>
			/// Adds keyboard input to the text box; the "ans" column is read-only, so there it
			/// shows a toast instead.
			/// </summary>
			void InsertSymbol(string symbol)
			{
				if(CurrListIsAns())
				{
					var toast = Toast.MakeText(this,App.loader.GetString(Resource.String.currElementAns), ToastLength.Short);
					toast.SetGravity (GravityFlags.Top | GravityFlags.CenterHorizontal,0,0);
					toast.Show ();
				}
				else
				{
					// The first keystroke in Navigate mode clears the box to " " and moves to Edit
					// mode, so typing replaces the shown value.
					if(CurrMode == Mode.Navigate)
					{
						CurrMode = Mode.Edit;
						MainTextBlock.Content = " ";
						MainTextBlock.CursorPos = 0;
					}
					MainTextBlock.IsResult = false;
					MainTextBlock.InsertText (symbol,App.Store.Settings.ModeType);
					MainTextBlock.IsTimerWork = true;
				}
			}

			bool CurrListIsAns()
			{
				return CurrList == 0;
			}

			/// <summary>
			/// Converts dp to pixels with the display density, e.g. 70dp at density 2.0 gives
			/// 140px.
			/// </summary>
			float pxFromDp(float dp)
			{
				return dp * this.Resources.DisplayMetrics.Density; 
			}
			/// <summary>
			/// Colors the selected cell's container using column-by-column indexing; e.g. with 20
			/// rows, list 3, item 4 is child 64.
			/// </summary>
			void SetCellColor(Color color)
			{
				(ListsGrid.GetChildAt(_CurrList*ListsGrid.RowCount + _CurrItem) as ViewGroup).SetBackgroundColor(color);
			}
			/// <summary>
			/// Writes to the text view inside the selected cell's container and lets
			/// `MatrixControl` update its display.
			/// </summary>
			void SetCellText(String text)
			{
				var _textView = (ListsGrid.GetChildAt(_CurrList*ListsGrid.RowCount + _CurrItem) as ViewGroup).GetChildAt(0);
				if(_textView is TextView)
				{
					(_textView as TextView).Text = text;
					MatrixControl.UpdateTextBlockMatrix(_textView as TextView, text);
				}
			}
			/// <summary>
			/// Builds one cell (column i, row j): a 70dp x 30dp text view followed by a 2dp black
			/// line, filled with the item's text if row j exists.
			/// </summary>
			LinearLayout CreateListItem(int i, int j)
			{
				var _LinearLayout = new LinearLayout (this){LayoutParameters = new GridLayout.LayoutParams()
					{
						Height = LinearLayout.LayoutParams.WrapContent, 
						Width = LinearLayout.LayoutParams.WrapContent, 
						ColumnSpec = GridLayout.InvokeSpec(i), 
						RowSpec = GridLayout.InvokeSpec(j) 
					}
				};
				// Cell (0,0) starts highlighted because the selection starts at list 0, item 0.
				if(i == 0 && j == 0)
					_LinearLayout.SetBackgroundColor(Color.Gray);
				var _TextView = new GridTextView (this)
				{
					row = j,
					column = i,
					TextSize = 12,
					LayoutParameters = new LinearLayout.LayoutParams((int)pxFromDp(70),(int)pxFromDp(30)),
				};
				// Rows at or past the list's length stay blank.
				if(j < GetList(i).length)
				{
					_TextView.Text = MatrixControl.ToStr(GetList(i)[j], 7);
					MatrixControl.UpdateTextBlockMatrix(_TextView, MatrixControl.ToStr(GetList(i)[j], 7));
				}

				_TextView.SetTextColor(Color.Black);
				_TextView.Gravity = GravityFlags.Center;
				_TextView.Click += (object a, EventArgs b)=> 
				{
					// A tap selects the cell only if it holds an item or is the append slot; taps
					// further down are ignored.
					if(GetList(_TextView.column).length >= _TextView.row)
					{
						SetCellColor(Color.Transparent);
						CurrList = _TextView.column;
						CurrItem = _TextView.row;
						SetCellColor(Color.Gray);
						SetMainTextBlockValue();
					}
				};
				// The typeface is loaded from the app assets each time a cell is created.
				var typeface = Typeface.CreateFromAsset (Assets, "Fonts/InconsolataNew.ttf");
				_TextView.SetTypeface(typeface,TypefaceStyle.Normal);

				_LinearLayout.AddView(_TextView);

				var _verticalView = new View(this)
				{
					LayoutParameters = new LinearLayout.LayoutParams((int)pxFromDp(2),(int)pxFromDp(30))
					{
						Gravity = GravityFlags.Right,
					}
				};
				_verticalView.SetBackgroundColor(Color.Black);
				_LinearLayout.AddView(_verticalView);

				return _LinearLayout;
			}
			/// <summary>
			/// Returns to Navigate mode and shows the selected item, or "0" at the append slot.
			/// </summary>
			void SetMainTextBlockValue()
			{
				CurrMode = Mode.Navigate;
				MainTextBlock.CursorPos = 0;
				MainTextBlock.IsResult = true;
				MainTextBlock.IsTimerWork = false;
				if(MainTextBlock != null)
				{
					if(GetList(CurrList).length != CurrItem)
					{
						MainTextBlock.Content = GetList(CurrList)[CurrItem].ToString(App.Store.Settings.NumLenght);
					}
					else
						MainTextBlock.Content = "0";
				}
			}
			/// <summary>
			/// Called by the Paste menu. It works like `InsertSymbol`, but also resets `main_str`
			/// and keeps the cursor position.
			/// </summary>
			public void PasteSymbol(string str)
			{
				if(!CurrListIsAns())
				{
					if(CurrMode == Mode.Navigate)
					{
						CurrMode = Mode.Edit;
						main_str = " ";
						MainTextBlock.Content = " ";
					}
					MainTextBlock.IsResult = false;
					MainTextBlock.InsertText(str,App.Store.Settings.ModeType);
					MainTextBlock.IsTimerWork = true;
				}
				else
				{
					var toast = Toast.MakeText(this,App.loader.GetString(Resource.String.currElementAns), ToastLength.Short);
					toast.SetGravity (GravityFlags.Top | GravityFlags.CenterHorizontal,0,0);
					toast.Show ();
				}
			}
			/// <summary>
			/// Moves the selection to row 0 before clearing, so it lands on the empty list's append
			/// slot.
			/// </summary>
			public void ClearList()
			{
				if(!CurrListIsAns())
				{
					CurrItem = 0;
					GetList(CurrList).Clear();
					UpdateList(CurrList);
				}
			}

			/// <summary>
			/// Deletes only a real item, not the append slot; later items move up one row.
			/// </summary>
			public void DeleteItem()
			{
				if(!CurrListIsAns())
				{
					if(CurrItem < GetList(CurrList).length)
					{
						GetList(CurrList).list.RemoveAt(CurrItem);
						UpdateList(CurrList);
					}
				}
			}

			/// <summary>
			/// Sorts the selected list in place and redraws its column; "ans" is left alone.
			/// </summary>
			public void SortDescendingOrder()
			{
				if(!CurrListIsAns())
				{
					GetList(CurrList).SortDescendingOrder();
					UpdateList(CurrList);
				}
			}

			public void SortAscendingOrder()
			{
				if(!CurrListIsAns())
				{
					GetList(CurrList).SortAscendingOrder();
					UpdateList(CurrList);
				}
			}

			/// <summary>
			/// Inserts a default `Cmplx` before the selected item, pushing later items down; at the
			/// append slot nothing happens.
			/// </summary>
			public void InsertItem()
			{
				if(!CurrListIsAns())
				{
					if(CurrItem < GetList(CurrList).length)
					{
						GetList(CurrList).list.Insert(CurrItem,new Cmplx());
						UpdateList(CurrList);
					}
				}
			}

			/// <summary>
			/// Redraws one column from its list data, growing the grid by one row first if the list
			/// no longer fits with an append row.
			/// </summary>
			void UpdateList(int list)
			{
				// Adds at most one row per call; `InsertItem` grows a list by only one item at a
				// time.
				if(ListsGrid.RowCount < GetList(list).length + 1)
				{
					ListsGrid.RowCount++;
					for(int i = 0; i < ListsGrid.ColumnCount; i++)
					{
						// Uses the same insertion index as `KeyBoard_Exe`, R*i + R-1 with the new
						// row count R.
						ListsGrid.AddView(CreateListItem(i,ListsGrid.RowCount - 1),ListsGrid.RowCount*i+ListsGrid.RowCount - 1);
					}
					var rowLinear = new LinearLayout (this);
					var rowText = new TextView (this){TextSize = 12, Text = ListsGrid.RowCount.ToString()+" "};
					rowText.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,(int)pxFromDp(30))
					{
						Gravity = GravityFlags.Right,
					};
					rowText.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
					rowText.TextAlignment = TextAlignment.Center;
					rowText.SetTextColor(Color.Black);
					RowLinearLayout.AddView(rowText);
				}
				// Rewrites every row of the column, blanking rows past the end so deleted or
				// cleared items disappear.
				for(int i = 0; i < ListsGrid.RowCount;i++)
				{
					if(i < GetList(list).length)
					{
						(((ListsGrid.GetChildAt(ListsGrid.RowCount*list + i) as ViewGroup).GetChildAt(0)) as TextView).Text = MatrixControl.ToStr(GetList(list)[i], 7);
					}
					else
					{
						(((ListsGrid.GetChildAt(ListsGrid.RowCount*list + i) as ViewGroup).GetChildAt(0)) as TextView).Text = " ";
					}
				}
				// Refreshes the text box for the selected row in case its value moved or was
				// removed.
				if(CurrItem < GetList(list).length)
				{
					MainTextBlock.Content = GetList(list)[CurrItem].ToString(App.Store.Settings.NumLenght);
				}
				else
					MainTextBlock.Content = "0";
			}
			/// <summary>
			/// Enables the paste item (menu index 4) only when the shared copy buffer has text, and
			/// dims its icon otherwise.
			/// </summary>
			protected override void OnResume ()
			{
				var item = _Toolbar.Menu.GetItem (4);
				if((App.getApp() as App).CopyPasteBuffer == null || (App.getApp() as App).CopyPasteBuffer == "")
				{
					item.Icon.Alpha = 130;
					item.SetEnabled(false);	
				}
				else
				{
					item.Icon.Alpha = 255;
					item.SetEnabled(true);
				}
				base.OnResume ();
			}
			/// <summary>
			/// Forwards text from the text box's SMS context action to `SendSMS`.
			/// </summary>
			void ClicSendSMS (object sender, string t)
			{
				SendSMS (t);
			}

			/// <summary>
			/// Stores copied text in the app-wide buffer and refreshes the paste item, using the
			/// same rule as `OnResume`.
			/// </summary>
			void OnContextMenuClicked (object sender, string t)
			{
				(App.getApp() as App).CopyPasteBuffer = t;
				var item = _Toolbar.Menu.GetItem (4);
				if((App.getApp() as App).CopyPasteBuffer == null || (App.getApp() as App).CopyPasteBuffer == "")
				{
					item.Icon.Alpha = 130;
					item.SetEnabled(false);	
				}
				else
				{
					item.Icon.Alpha = 255;
					item.SetEnabled(true);
				}
			}

			/// <summary>
			/// One instance per toolbar item; the stored type picks the action, and list actions
			/// are forwarded to the owning `ListsPage`.
			/// </summary>
			class MainMenuItemOnMenuItemClickListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
			{
				Android.App.Activity act;
				MenuItemOnMenuItemClickListenerType type;

				public MainMenuItemOnMenuItemClickListener(Android.App.Activity activity, MenuItemOnMenuItemClickListenerType itemType)
				{
					act = activity;
					type = itemType;
				}
				public bool OnMenuItemClick (IMenuItem item)
				{
					switch(type)
					{
						case MenuItemOnMenuItemClickListenerType.Paste:
							{
								string str = ((App.getApp() as App).CopyPasteBuffer);
								// One trailing space is stripped from the buffer before pasting;
								// the paste item is disabled while the buffer is empty.
								if(str[str.Length-1] == ' ')
									(act as ListsPage).PasteSymbol(str.Substring(0,str.Length-1));
								else
									(act as ListsPage).PasteSymbol(str);
							}
							break;
						// Opens the settings activity.
						case MenuItemOnMenuItemClickListenerType.Settings:
							act.StartActivity (typeof(GeneralOptions));
							return true;
						case MenuItemOnMenuItemClickListenerType.About:									//About Menu item click event
							{
								Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(act);
								Android.Views.View view = act.LayoutInflater.Inflate( Resource.Layout.about_dialog, null, false);
								Android.Widget.TextView textView = view.FindViewById<Android.Widget.TextView>(Resource.Id.textView1);
								// Keeps the about text only up to and including "YYY)" (IndexOf
								// plus its 4 characters), then puts the app version in "X.X" and
								// the package version code in "YYY".
								textView.Text = App.loader.GetString (Resource.String.AboutDialogText).Substring (0, (App.loader.GetString (Resource.String.AboutDialogText).IndexOf("YYY)") + 4)).Replace("X.X",App.Version).Replace("YYY",act.PackageManager.GetPackageInfo(act.PackageName, 0).VersionCode.ToString());
								var ss = textView.TextColors;
								Android.Widget.TextView copyrightText = view.FindViewById<Android.Widget.TextView>(Resource.Id.textView2);
								copyrightText.Text = "Copyright PELSARA © 2008-2017";
								var buttonSend = (view.FindViewById(Resource.Id.buttonSend) as Button);
								buttonSend.Text = App.loader.GetString (Resource.String.Feedback);
								buttonSend.Click += ButtonSend_Click;
								builder.SetIcon(Resource.Drawable.icon);
								builder.SetTitle(Resource.String.app_name);
								builder.SetView(view);
								builder.Create();
								builder.Show();
								return true; 
							}
						case MenuItemOnMenuItemClickListenerType.Sort:
							{
								// The popup is anchored to the `buttonOperation` view; its first
								// choice sorts ascending and its second sorts descending.
								View v = act.FindViewById(Resource.Id.buttonOperation);
								PopupMenu menu = new PopupMenu(act, v);
								menu.Inflate(Resource.Menu.popup_menu);
								menu.MenuItemClick += (s, arg) =>
								{
									if(arg.Item.ItemId == Resource.Id.action_First)
									{
										(act as ListsPage).SortAscendingOrder();
									}
									else if(arg.Item.ItemId == Resource.Id.action_Second)
									{
										(act as ListsPage).SortDescendingOrder();
									}
								};
								menu.Show();
								return true;
							}
						// Insert, delete and clear are forwarded to the page's public methods,
						// which ignore the "ans" column.
						case MenuItemOnMenuItemClickListenerType.InsertItem:
							(act as ListsPage).InsertItem();
							return true;
						case MenuItemOnMenuItemClickListenerType.DeleteItem:
							(act as ListsPage).DeleteItem();
							return true;
						case MenuItemOnMenuItemClickListenerType.ClearList:
							(act as ListsPage).ClearList();
							return true;
					}
					return true;
				}
				/// <summary>
				/// Opens an email chooser for feedback and shows a toast if no app can handle the
				/// intent.
				/// </summary>
				void ButtonSend_Click(object a, EventArgs b)
				{
					Intent intent = new Intent(Intent.ActionSend);
					intent.SetType("text/plain");
					intent.PutExtra(Intent.ExtraEmail, new String[] { "feedback@calculator.example" });
					intent.PutExtra(Intent.ExtraSubject, "Calculator+ feedback");
					intent.PutExtra(Intent.ExtraText, "Add Message here");
					// The later `SetType` replaces "text/plain", so the intent is sent as
					// message/rfc822.
					intent.SetType("message/rfc822");
					try {
						act.StartActivity(Intent.CreateChooser(intent, "Send email using..."));
					}
					catch (ActivityNotFoundException) {
						Toast.MakeText(act, "No email clients installed.", ToastLength.Short).Show();
					}
				}
				/// <summary>
				/// Maps the sort popup choices in the same way as the inline handler in the Sort
				/// case.
				/// </summary>
				void SortMenu_MenuItemClick(Object a, PopupMenu.MenuItemClickEventArgs b)
				{
					if(b.Item.ItemId == Resource.Id.action_First)
					{
						(act as ListsPage).SortAscendingOrder();
					}
					else if(b.Item.ItemId == Resource.Id.action_Second)
					{
						(act as ListsPage).SortDescendingOrder();
					}
				}
			}
		
		/// <summary>
		/// Grid that reports size changes through `SizeChangedEvent`, but only when the new height
		/// is nonzero.
		/// </summary>
		private class ListGridLayout : GridLayout
		{
			public SizeChangedEventHandler SizeChangedEvent;

			public ListGridLayout(Context context) : base(context){}
			protected override void OnSizeChanged (int w, int h, int oldw, int oldh)
			{
				// Zero-height changes, which can occur before measurement, are not reported.
				if(h != 0)
				{					
					 	SizeChangedEvent?.Invoke(this,w,h);
				}
				base.OnSizeChanged (w, h, oldw, oldh);
			}
		}
			/// <summary>
			/// Actions that `MainMenuItemOnMenuItemClickListener` can carry out.
			/// </summary>
			enum MenuItemOnMenuItemClickListenerType
			{
				Settings,
				About,
				ClearList,
				DeleteItem,
				InsertItem,
				Sort,
				Paste,
			}
	}

}

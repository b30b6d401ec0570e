/*
 * Displays a Mtrx as a scrollable grid of text cells with row and column header strips and black
 * bracket lines, keeps one cell selected, and also defines two small activities.
 * MatrixControl.Initialize builds the whole view tree from MainMatrix and the current Type. The
 * main vertical and horizontal scroll views pass their scroll positions to the row-label and
 * column-label scroll views, so the headers move with the grid. The selection is held in CurrRow
 * and CurrColumn: their setters move the gray header highlight and scroll the cell into view,
 * while the navigation methods and cell taps also recolor the grid cell through SetCellColor.
 * GeneralOptions copies the number-length preference into App.Store.Settings when it pauses, and
 * History shows a ListView backed by a HistoryAdapter.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using WelbeRel;
using static WelbeRel.AdvancedTextBox;
using Android.Support.V4.Widget;
using Android.Graphics.Drawables;
using Android.Content.Res;
using System.Collections.Generic;
using Android.Preferences;
using Android.Text;

namespace ElriRix
{	
	public class MatrixControl : GridLayout
	{
		/// <summary>
		/// View nesting: MainScrollView holds MainHorizontalScrollView, which holds GridWithBracket
		/// (MainGrid and the right bracket). Columns_Labels_ScrollView holds Columns_Labels.
		/// Rows_Labels_ScrollView holds Rows_Labels, a horizontal row made of Rows_Labels2,
		/// Vert_Line and SubLines.
		/// </summary>
		MatHorizontalScrollView Columns_Labels_ScrollView;
		MatHorizontalScrollView MainHorizontalScrollView;
		View Vert_Line;
		LinearLayout GridWithBracket;
		LinearLayout Rows_Labels;
		LinearLayout Rows_Labels2;
		RelativeLayout SubLines;
		LinearLayout Columns_Labels;
		ScrollView Rows_Labels_ScrollView;

		/// <summary>
		/// Set by SizeChangedEvent; only ColumnHeaderHeight is used, to split the control's height.
		/// </summary>
		int MainScrollHeight;
		int ColumnHeaderHeight;

		MatScrollView MainScrollView;
		GridLayout MainGrid;

		/// <summary>
		/// Zero-based indices of the selected cell; they also index the row-label and column-label
		/// children.
		/// </summary>
		int _CurrRow;
		int _CurrColumn;

		int CurrRow
		{
			get
			{
				return _CurrRow;
			}
			// value must index an existing row label. While Initialize runs for the first time the
			// view fields are still null, so only _CurrRow is stored.
			set
			{
				// The old index _CurrRow is unhighlighted before the new one is highlighted, so this
				// must run before _CurrRow is assigned at the end of the setter.
				if (Rows_Labels2 != null)
				{
					(Rows_Labels2.GetChildAt(_CurrRow) as TextView).SetBackgroundColor(Color.Transparent);
					(Rows_Labels2.GetChildAt(value) as TextView).SetBackgroundColor(Color.Gray);
				}

				if (MainScrollView != null)
				{										
					// Row value covers pixels 30dp*value up to 30dp*(value+1); if any part is
					// outside the visible band it is scrolled to the top. Example: density 2,
					// value 5 gives 300..360; with ScrollY 0 and Height 200, 200 < 360, so it
					// scrolls to y=300.
					if(MainScrollView.ScrollY > (int)pxFromDp(30) * value || (MainScrollView.ScrollY + MainScrollView.Height) < (int)pxFromDp(30) * (value + 1))
					{
						MainScrollView.ScrollTo(MainScrollView.ScrollX, (int)pxFromDp(30) * value);
					}	
				}

				this._CurrRow = value;
			}
		}

		int CurrColumn
		{
			get
			{
				return _CurrColumn;
			}
			set
			{
				// Same order as CurrRow: clear the old header using _CurrColumn, then highlight value,
				// then store it.
				if (Columns_Labels != null)
				{
					Columns_Labels.GetChildAt(_CurrColumn).SetBackgroundColor(Color.Transparent);
					Columns_Labels.GetChildAt(value).SetBackgroundColor(Color.Gray);
				}

				if(MainHorizontalScrollView != null)
				{
					// Same visibility test for 70 dp columns. Example: density 1, value 4 covers
					// 280..350; with ScrollX 0 and Width 300, 300 < 350, so it scrolls to x=280.
					if (MainHorizontalScrollView.ScrollX > ((int)pxFromDp(70) * value) || (MainHorizontalScrollView.ScrollX + MainHorizontalScrollView.Width) < (int)pxFromDp(70) * (value + 1))
					{
						MainHorizontalScrollView.ScrollTo((int)pxFromDp(70) * value, MainHorizontalScrollView.ScrollY);
					}
				}
				
				this._CurrColumn = value;
			}
		}

		/// <summary>
		/// Initialize sizes every view from this matrix's rows and columns, so assigning a matrix
		/// of another shape later does not change the number of cells.
		/// </summary>
		public Mtrx MainMatrix;

		/// <summary>
		/// Raised after a tap has moved the selection; the sender is the tapped GridTextView.
		/// </summary>
		public event EventHandler ItemTap;
		MatrixType _Type;
		public MatrixType Type
		{
			get
			{
				return _Type;
			}
			set
			{
				// The labels are made for the type in Initialize, so a new type builds the control
				// again. The old row labels go first: Initialize highlights row 0 through them.
				if (this._Type == value)
					return;
				this._Type = value;
				RemoveAllViews();
				Rows_Labels2 = null;
				Initialize();
			}
		}

		/// <summary>
		/// Starts with an empty Mtrx and the default value of _Type; setting Type later rebuilds
		/// the view tree.
		/// </summary>
		public MatrixControl(Context context) : base(context)
		{
			this.MainMatrix = new Mtrx();
			Initialize();
		}

		public MatrixControl(Context context, Mtrx Matr) : base(context)
		{
			this.MainMatrix = Matr;
			Initialize();
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			// Available width is the control width minus the row-label strip, vertical line and
			// ticks. Example: w=600 with widths 4, 80 and 12 gives 504; if the header is 700 wide,
			// the header and the main scroll view are both set to 504 so they scroll.
			if (w - Vert_Line.Width - Rows_Labels.Width - SubLines.Width < Columns_Labels.Width)
			{
				GridLayout.LayoutParams prms = new LayoutParams();

				prms.Height = LayoutParams.WrapContent;
				prms.Width = w - Vert_Line.Width - Rows_Labels.Width - SubLines.Width;
				
				prms.RightMargin = 1;
				prms.TopMargin = 1;
				prms.SetGravity(GravityFlags.Center);

				// Same cell of the outer grid (column 3, row 0) and margins as prms2 in
				// Initialize; only the width changes.
				prms.ColumnSpec = GridLayout.InvokeSpec(3);
				prms.RowSpec = GridLayout.InvokeSpec(0);

				Columns_Labels_ScrollView.LayoutParameters = prms;

				MainScrollView.LayoutParameters.Width = w - Vert_Line.Width - Rows_Labels.Width - SubLines.Width;
			}			

			base.OnSizeChanged(w, h, oldw, oldh);
		}

		/// <summary>
		/// Only Columns_Labels_ScrollView subscribes, in Initialize. Once both the header height
		/// and the control height are known, the grid and the row labels get the remaining height,
		/// e.g. 900 - 60 = 840.
		/// </summary>
		private void SizeChangedEvent(object sender, int w, int h)
		{
			if (sender == MainScrollView)
			{
				MainScrollHeight = h;
			}
			else
				if (sender == Columns_Labels_ScrollView)
			{
				ColumnHeaderHeight = h;
			}

			if (ColumnHeaderHeight > 0 && Height > 0)
			{
				MainScrollView.LayoutParameters.Height = Height - ColumnHeaderHeight;
				Rows_Labels_ScrollView.LayoutParameters.Height = Height - ColumnHeaderHeight;
			}
		}


		/// <summary>
		/// Rewrites the text of the existing cells only. Child index i*ColumnCount+j follows the
		/// row-major order in which Initialize added the cells; for example, with 3 columns, cell
		/// (1,2) is child 5.
		/// </summary>
		public void DrawMatrix()
		{
			for (int i = 0; i < MainMatrix.rows; i++)
			{
				for (int j = 0; j < MainMatrix.columns; j++)
				{
					UpdateTextBlockMatrix(MainGrid.GetChildAt(i * MainGrid.ColumnCount + j) as TextView, ToStr(MainMatrix.CmplxMass[i][j], 7));  
				}
			}
		}

		/// <summary>
		/// Outer GridLayout: the row labels sit at column 0, row 1; the column header at column 3,
		/// row 0; the main grid at column 3, row 1.
		/// </summary>
		void Initialize()
		{
			// Resets the selection before any views are created, so on the first call the setters
			// only store 0.
			CurrRow = 0;
			CurrColumn = 0;

			ColumnCount = 4;
			RowCount = 2;


			Rows_Labels_ScrollView = new ScrollView(Context);

			Columns_Labels_ScrollView = new MatHorizontalScrollView(Context);
			Columns_Labels_ScrollView.SizeChangedEvent += SizeChangedEvent;

			MainScrollView = new MatScrollView(Context);

			// Keeps the row labels vertically in step with the grid.
			MainScrollView.Scrolling += (a, b) =>
			{
				if (Rows_Labels_ScrollView != null)
				{
					Rows_Labels_ScrollView.ScrollTo(b.x, b.y);
				}
			};

			MainHorizontalScrollView = new MatHorizontalScrollView(Context);

			// Keeps the column header horizontally in step with the grid.
			MainHorizontalScrollView.Scrolling += (a, b) =>
			{
				if(Columns_Labels_ScrollView != null)
				{
					Columns_Labels_ScrollView.ScrollTo(b.x, b.y);
				}
			};

			// Create a new LayoutParams instance for GridLayout in ScrollView
			GridLayout.LayoutParams prms1 = new LayoutParams();
			prms1.Height = LayoutParams.WrapContent;
			prms1.Width = LayoutParams.MatchParent;
			prms1.RightMargin = 1;
			prms1.TopMargin = 1;			
			prms1.SetGravity(GravityFlags.Center);

			prms1.ColumnSpec = GridLayout.InvokeSpec(3);
			// Weight 1 on row 1 lets the main area take the height left below the header.
			prms1.RowSpec = GridLayout.InvokeSpec(1, 1f);

			MainScrollView.LayoutParameters = prms1;


			// MainMatrix must be set before Initialize runs; the single-argument constructor
			// gives it an empty matrix.
			MainGrid = new GridLayout(Context)
			{
				LayoutParameters = new ViewGroup.LayoutParams((int)pxFromDp(70) * MainMatrix.columns,  (int)pxFromDp(30) * MainMatrix.rows),
				ColumnCount = MainMatrix.columns,
				RowCount = MainMatrix.rows
			};


			// A vertical scroll view that wraps a horizontal one gives scrolling on both axes.
			MainScrollView.AddView(MainHorizontalScrollView);

			GridWithBracket = new LinearLayout(Context);
			GridWithBracket.Orientation = Orientation.Horizontal;

			GridWithBracket.AddView(MainGrid);

			MainHorizontalScrollView.AddView(GridWithBracket);

			Columns_Labels = new LinearLayout(Context);

			Columns_Labels.Orientation = Orientation.Horizontal;
			// Create a new LayoutParams instance for GridLayout in ScrollView
			GridLayout.LayoutParams prms2= new LayoutParams();
			prms2.Height = LayoutParams.WrapContent;
			// 900 dp to start; OnSizeChanged replaces it when the control is narrower than the
			// header strip.
			prms2.Width = (int)pxFromDp(30)* 30;
			prms2.RightMargin = 1;
			prms2.TopMargin = 1;
			prms2.SetGravity(GravityFlags.Center);

			prms2.ColumnSpec = GridLayout.InvokeSpec(3);
			prms2.RowSpec = GridLayout.InvokeSpec(0);

			Columns_Labels_ScrollView.LayoutParameters = prms2;

			Columns_Labels_ScrollView.AddView(Columns_Labels);

			Vert_Line = new View(Context);
			Vert_Line.SetBackgroundColor(Color.Black);

			// Create a new LayoutParams instance for GridLayout in ScrollView
			GridLayout.LayoutParams prms4 = new LayoutParams();
			// 30 dp times rows, the full grid height, shared by SubLines, RelativeLayout1 and
			// View5.
			prms4.Height = (int)pxFromDp(30) * MainMatrix.rows;
			prms4.Width = (int)pxFromDp(2);
			prms4.TopMargin = 1;
			prms4.SetGravity(GravityFlags.Center);

			prms4.ColumnSpec = GridLayout.InvokeSpec(1);
			prms4.RowSpec = GridLayout.InvokeSpec(1);

			Vert_Line.LayoutParameters = prms4;

			Rows_Labels = new LinearLayout(Context);

			Rows_Labels.Orientation = Orientation.Horizontal;

			GridLayout.LayoutParams prms6 = new LayoutParams();
			prms6.Height = LayoutParams.WrapContent;
			prms6.Width = LayoutParams.WrapContent;
			prms6.TopMargin = 1;
			prms6.SetGravity(GravityFlags.Right | GravityFlags.CenterVertical);

			prms6.ColumnSpec = GridLayout.InvokeSpec(0);
			prms6.RowSpec = GridLayout.InvokeSpec(1);

			Rows_Labels_ScrollView.LayoutParameters = prms6;

			Rows_Labels2 = new LinearLayout(Context);
			Rows_Labels2.Orientation = Orientation.Vertical;

			Rows_Labels.AddView(Rows_Labels2);

			Rows_Labels_ScrollView.AddView(Rows_Labels);

			// 6 dp strip with 2 dp black ticks at its top and bottom; together with Vert_Line it
			// draws the left bracket beside the row labels.
			SubLines = new RelativeLayout(Context);

			GridLayout.LayoutParams prms8 = new LayoutParams();
			prms8.Height = (int)pxFromDp(30) * MainMatrix.rows;
			prms8.Width = (int)pxFromDp(6);
			prms8.RightMargin = 1;
			prms8.TopMargin = 1;
			prms8.SetGravity(GravityFlags.Right | GravityFlags.CenterVertical);

			prms8.ColumnSpec = GridLayout.InvokeSpec(2);
			prms8.RowSpec = GridLayout.InvokeSpec(1);

			SubLines.LayoutParameters = prms8;

			View View3 = new View(Context);
			View3.SetBackgroundColor(Color.Black);


			RelativeLayout.LayoutParams prms9 = new RelativeLayout.LayoutParams((int)pxFromDp(6), (int)pxFromDp(2));
			prms9.AddRule(LayoutRules.AlignParentLeft);
			View3.LayoutParameters = prms9;

			SubLines.AddView(View3);

			View View4 = new View(Context);
			View4.SetBackgroundColor(Color.Black);

			RelativeLayout.LayoutParams prms10 = new RelativeLayout.LayoutParams((int)pxFromDp(6), (int)pxFromDp(2));
			prms10.AddRule(LayoutRules.AlignParentBottom);
			View4.LayoutParameters = prms10;


			SubLines.AddView(View4);

			// Mirror of SubLines; with View5 after it, it draws the right bracket after the grid.
			RelativeLayout RelativeLayout1 = new RelativeLayout(Context);

			RelativeLayout1.LayoutParameters = new LinearLayout.LayoutParams((int)pxFromDp(6), (int)pxFromDp(30) * MainMatrix.rows);

			View View1 = new View(Context);
			View1.SetBackgroundColor(Color.Black);

			RelativeLayout.LayoutParams prms1112 = new RelativeLayout.LayoutParams((int)pxFromDp(6), (int)pxFromDp(2));
			prms1112.AddRule(LayoutRules.AlignParentLeft);
			View1.LayoutParameters = prms1112;

			RelativeLayout1.AddView(View1);

			View View2 = new View(Context);
			View2.SetBackgroundColor(Color.Black);

			RelativeLayout.LayoutParams prms1314 = new RelativeLayout.LayoutParams((int)pxFromDp(6), (int)pxFromDp(2));
			prms1314.AddRule(LayoutRules.AlignParentBottom);
			View2.LayoutParameters = prms1314;

			RelativeLayout1.AddView(View2);

			View View5 = new View(Context);
			View5.LayoutParameters = new LinearLayout.LayoutParams((int)pxFromDp(2), (int)pxFromDp(30) * MainMatrix.rows);
			View5.SetBackgroundColor(Color.Black);




			AddView(MainScrollView);
			AddView(Columns_Labels_ScrollView);

			Rows_Labels.AddView(Vert_Line);
			Rows_Labels.AddView(SubLines);

			AddView(Rows_Labels_ScrollView);

			GridWithBracket.AddView(RelativeLayout1);
			GridWithBracket.AddView(View5);

			// One header per column: a label over a 60 dp underline. Example for LinearEquation
			// with 4 columns: aₘ₁, aₘ₂, aₘ₃, bₘ. PolyEquation counts from a₀. The Replace chain
			// changes each digit into its subscript form, so 12 becomes ₁₂.
			for (int i = 0; i < MainMatrix.columns; i++)
			{
				LinearLayout TextContainer = new LinearLayout(Context) { Orientation = Orientation.Vertical };

				TextView Block = new TextView(Context)
				{
					TextSize = 12,
					Gravity = GravityFlags.CenterHorizontal | GravityFlags.CenterVertical,
				};


				switch (Type)
				{
					case MatrixType.Matrix:
						{
							Block.Text = (i + 1).ToString();
						}
						break;
					case MatrixType.LinearEquation:
						{						
							if (i != MainMatrix.columns - 1)
							{
								Block.Text = "aₘ" + (i + 1).ToString().Replace("1", "₁").Replace("2", "₂").Replace("3", "₃").Replace("4", "₄").Replace("5", "₅").Replace("6", "₆").Replace("7", "₇").Replace("8", "₈").Replace("9", "₉").Replace("0", "₀");
							}
							else
							{
								Block.Text = "bₘ";
							}
						}
						break;
					case MatrixType.PolyEquation:
						{
							Block.Text = "a" + (i).ToString().Replace("1", "₁").Replace("2", "₂").Replace("3", "₃").Replace("4", "₄").Replace("5", "₅").Replace("6", "₆").Replace("7", "₇").Replace("8", "₈").Replace("9", "₉").Replace("0", "₀");
						}
						break;
					case MatrixType.ListAns:
						break;
					default:
						break;
				}

				GridLayout.LayoutParams prms = new LayoutParams();
				prms.Height = LayoutParams.WrapContent;
				prms.Width = (int)pxFromDp(70);
				prms.RightMargin = 0;
				prms.TopMargin = 0;
				prms.SetGravity(GravityFlags.Center);

				Block.LayoutParameters = prms;
				Block.Gravity = GravityFlags.Center;
				Block.TextAlignment = Android.Views.TextAlignment.Center;
				Block.SetTextColor(Color.Black);


				View Line = new View(Context);
				Line.LayoutParameters = new LinearLayout.LayoutParams((int)pxFromDp(60), (int)pxFromDp(2)){ Gravity = GravityFlags.Center };

				Line.SetBackgroundColor(Color.Black);


				TextContainer.AddView(Block);
				LinearLayout.LayoutParams prms3 = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
				prms3.RightMargin = 1;
				TextContainer.LayoutParameters = prms3;
				// No underline for LinearEquationResult or ListAns.
				if (this.Type != MatrixType.LinearEquationResult && this.Type != MatrixType.ListAns)
				{
					TextContainer.AddView(Line);
				}
				// Matches CurrColumn = 0. The setter recolors these containers, because child
				// index i is column i.
				if (i == 0) { TextContainer.SetBackgroundColor(Color.Gray); }
				Columns_Labels.AddView(TextContainer);
			}

			// Spacer of 6 + 2 dp, the width of RelativeLayout1 plus View5, so the header strip is
			// as wide as the grid and its bracket. It sits after the last column, so CurrColumn
			// never reaches it.
			Columns_Labels.AddView(new View(Context) { LayoutParameters = new LinearLayout.LayoutParams((int)pxFromDp(6) + (int)pxFromDp(2), 1) } );

			// Each label is 30 dp tall, like a cell, so the labels line up with the grid rows.
			// Matrix adds a trailing space; LinearEquation shows only the number; the other types
			// leave the label empty.
			for (int i = 0; i < MainMatrix.rows; i++)
			{
				TextView Block = new TextView(Context) { TextSize = 12, LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, (int)pxFromDp(30)),Gravity = GravityFlags.Fill };

				Block.SetTextColor(Color.Black);
				Block.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;

				if(i == 0)
				{
					Block.SetBackgroundColor(Color.Gray);
				}


				switch (Type)
				{
					case MatrixType.Matrix:
						Block.Text = (i + 1).ToString() + " ";
						break;
					case MatrixType.LinearEquation:
						Block.Text = (i + 1).ToString();
						break;
					case MatrixType.LinearEquationResult:
						break;
					case MatrixType.PolyEquation:
						break;
					case MatrixType.ListAns:
						break;
					default:
						break;
				}

				Rows_Labels2.AddView(Block);
			}

			for (int i = 0; i < MainMatrix.rows; i++)
			{
				for (int j = 0; j < MainMatrix.columns; j++)
				{
					// GridTextView keeps its own row and column, so the tap handler knows its cell
					// without searching the grid.
					GridTextView Block = new GridTextView(Context)
					{
						Text = ToStr(MainMatrix.matr(i, j), 7).Replace(',', '.'),
						TextSize = 12,
						Gravity = GravityFlags.CenterVertical | GravityFlags.CenterHorizontal,
					};					

					Block.column = j;
					Block.row = i;

					Typeface typeface = Typeface.CreateFromAsset(Context.Assets, "Fonts/InconsolataNew.ttf");
					Block.SetTypeface(typeface, TypefaceStyle.Normal);

					// The old cell is cleared before the indices change, because SetCellColor
					// reads CurrRow and CurrColumn. The setters then move the header highlight and
					// scroll, and the new cell is grayed before ItemTap fires.
					Block.Click += (a, d) => 
					{
						SetCellColor(Color.Transparent);
						CurrRow = Block.row;
						CurrColumn = Block.column;
						SetCellColor(Color.Gray);

						if (ItemTap != null)
							ItemTap(a, d);
					};

					// CurrRow and CurrColumn are both 0 here, so only cell (0, 0) starts highlighted,
					// matching the first header labels.
					if (i == CurrRow && j == CurrColumn)
					{
						Block.SetBackgroundColor(Color.Gray);
					}

					Block.SetTextColor(Color.Black);
					// Replaces the plain text set above with the colored, formatted version.
					UpdateTextBlockMatrix(Block, Block.Text);


					GridLayout.LayoutParams prms = new LayoutParams();
					prms.Height = (int)pxFromDp(30);
					prms.Width = (int)pxFromDp(70);
					prms.RightMargin = 1;
					prms.TopMargin = 0;
					prms.SetGravity(GravityFlags.Center);

					prms.ColumnSpec = GridLayout.InvokeSpec(j);
					prms.RowSpec = GridLayout.InvokeSpec(i);

					Block.LayoutParameters = prms;
					MainGrid.AddView(Block);
				}
			}	     
		}

		public Cmplx GetCurrValue()
		{
			return MainMatrix.matr(CurrRow, CurrColumn);
		}

		public bool IsLastColumn()
		{
			return CurrColumn == MainMatrix.columns - 1;
		}

		public bool IsLastRow()
		{
			return CurrRow == MainMatrix.rows - 1;
		}

		/// <summary>
		/// Cuts long numbers: when the formatted text is longer than n+1 characters, it keeps the
		/// first n and appends "&gt;". Example with n=7: an 11-character string becomes 7
		/// characters plus "&gt;". A string of exactly 8 characters is kept whole.
		/// </summary>
		public static string ToStr(Cmplx a, int n = 7)
		{
			if (a.ToString(App.Store.Settings.NumLenght, PrintType.Full).Length > n + 1)
				return a.ToString(App.Store.Settings.NumLenght, PrintType.Full).Substring(0, n) + ">";
			else
				return a.ToString(App.Store.Settings.NumLenght, PrintType.Full);
		}

		/// <summary>
		/// Example: at density 1.5, 70 dp is 105 px and 30 dp is 45 px. Callers cast to int before
		/// multiplying by counts.
		/// </summary>
		private float pxFromDp(float dp)
		{
			return dp * Context.Resources.DisplayMetrics.Density;
		}

		/// <summary>
		/// Builds one run per character. Text is black on the light theme and white otherwise; '+'
		/// and '-' are red; 'E' is green and shown as 'ᴇ'; ',' becomes '.'. The runs' string forms
		/// are joined and parsed with Html.FromHtml.
		/// </summary>
		public static void UpdateTextBlockMatrix(TextView t,string text)
		{
			var Document = new List<Inlines>();

			for (int i = 0; i < text.Length; i++)
			{
				AdvancedTextBox.Run run = new AdvancedTextBox.Run();


				if (App.Store.Settings.Theme == ThemeMode.Light)
				{
					run.Foreground = Android.Graphics.Color.Black;
				}
				else
				{
					run.Foreground = Android.Graphics.Color.White;
				}

				run.Text = text[i].ToString().Replace(',', '.').Replace('E', 'ᴇ');
				if (text[i] == '+' || text[i] == '-')
					run.Foreground = new Color(222, 0, 0, 255);
				if (text[i] == 'E')
					run.Foreground = new Color(0, 150, 0, 255);
				run.Text = text[i].ToString().Replace(',', '.').Replace('E', 'ᴇ');

				Document.Add(run);
			}

			t.TextFormatted = Html.FromHtml(InlinesToString(Document));
		}

		/// <summary>
		/// Returns an empty string for an empty list.
		/// </summary>
		static string InlinesToString(List<Inlines> inlines)
		{
			string answer = "";

			for (int i = 0; i < inlines.Count; i++)
			{
				answer += inlines[i].ToString();
			}

			return answer;
		}

		/// <summary>
		/// Uses the same row-major child index as DrawMatrix, so CurrRow and CurrColumn must already
		/// point at a created cell.
		/// </summary>
		private void SetCellColor(Color color)
		{
			MainGrid.GetChildAt(CurrRow * MainGrid.ColumnCount + CurrColumn).SetBackgroundColor(color);
		}

		/// <summary>
		/// Stops at the last column and does not wrap. The same uncolor, move, recolor order is
		/// used by Left, Top, Down and ToFirst.
		/// </summary>
		public void Right()
		{
			if (CurrColumn != MainGrid.ColumnCount - 1)
			{

				SetCellColor(Color.Transparent);
				CurrColumn = CurrColumn + 1;

				SetCellColor(Color.Gray);
			}
		}

		public void Left()
		{
			if (CurrColumn != 0)
			{
				SetCellColor(Color.Transparent);
				CurrColumn = CurrColumn - 1;
				SetCellColor(Color.Gray);

				Rect rect = new Rect();
				MainHorizontalScrollView.GetHitRect(rect);
			}
		}

		public void Top()
		{
			if (CurrRow != 0)
			{
				SetCellColor(Color.Transparent);
				CurrRow = CurrRow - 1;
				SetCellColor(Color.Gray);
			}
		}

		/// <summary>
		/// Bounded by MainGrid.RowCount, which Initialize set to MainMatrix.rows.
		/// </summary>
		public void Down()
		{
			if (CurrRow != MainGrid.RowCount - 1)
			{
				SetCellColor(Color.Transparent);
				CurrRow = CurrRow + 1;
				SetCellColor(Color.Gray);
			}
		}

		/// <summary>
		/// Jumps to column 0 and keeps the row.
		/// </summary>
		public void ToFirst()
		{
			if(CurrColumn != 0)
			{
				SetCellColor(Color.Transparent);
				CurrColumn = 0;
				SetCellColor(Color.Gray);
			}
		}

		/// <summary>
		/// Writes the value into the matrix, then redraws only the selected cell, at child index
		/// CurrRow*ColumnCount+CurrColumn.
		/// </summary>
		public void SetCurrValue(Cmplx t)
		{
			MainMatrix.SetItemValue(CurrRow, CurrColumn, t);

			UpdateTextBlockMatrix(MainGrid.GetChildAt(CurrRow * MainGrid.ColumnCount + CurrColumn) as TextView, ToStr(t, 7));
		}
	}

	[Activity(Theme = "@android:style/Theme.Material.Light.DarkActionBar", Label = "GeneralOptions")]
	public partial class GeneralOptions : PreferenceActivity, ISharedPreferencesOnSharedPreferenceChangeListener
	{
		ISharedPreferences sp;

		/// <summary>
		/// The preference is stored as a string: if it is missing, "0" gives 0; if it is not an
		/// integer, the setting falls back to 10. sp must be assigned before the activity pauses.
		/// </summary>
		protected override void OnPause()
		{
			int NumLenght;

			if (!int.TryParse(sp.GetString("NumLenght", "0"), out NumLenght))
			{
				NumLenght = 10;
			}
			App.Store.Settings.NumLenght = NumLenght;

			PreferenceManager.GetDefaultSharedPreferences(this).UnregisterOnSharedPreferenceChangeListener(this);
			base.OnPause();

		}
	}

	[Activity(Theme = "@style/MyTheme.All", Label = "History")]
		public class History : AppCompatActivity
	{
		ElriRix.Controls.HistoryAdapter histAdapter;

		/// <summary>
		/// The ListView is built in code and used as the whole content view.
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			histAdapter = new ElriRix.Controls.HistoryAdapter(this);
			SetContentView(new ListView(this) { Adapter = histAdapter });
		}
	}
}

using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Animation;
using Android.Views;
using Android.OS;
using Android.Util;
using ElriRix.MyMath;
using ElriRix;
using System.Collections.Generic;
using System.Linq;

namespace WelbeRel
{
	/// <summary>
	/// Клавиатура для калькулятора
	/// </summary>
	class MyKeyboard : RelativeLayout
	{
		/// <summary>
		/// Raised with the long-pressed key as sender and null arguments, before BlackRect is shown
		/// and the pop-ups are built.
		/// </summary>
		public event EventHandler ButtonsPopUp;

		/// <summary>
		/// Receives every text insertion: MyEventArgs carries the string after AddBrackets, an
		/// InputType naming the gesture or corner (Click, FuncUp, FuncDown, Letter, Pico) and the
		/// sender.
		/// </summary>
		public event MyEventHandler Input;

		/// <summary>
		/// Raised by a tap on BEXE through _Exe, passing along the tap's own sender and arguments.
		/// </summary>
		public event EventHandler Exe;

		/// <summary>
		/// Raised with null arguments by a BDEL tap and by each BDEL long-click callback, after
		/// letter mode is switched back if it was on.
		/// </summary>
		public event EventHandler Delete;

		/// <summary>
		/// Raised with null arguments by BRIGHT on tap and on each long-click callback; letter mode
		/// is left as it is.
		/// </summary>
		public event EventHandler Right;

		/// <summary>
		/// Raised the same way as Right, by BLEFT.
		/// </summary>
		public event EventHandler Left;

		/// <summary>
		/// Raised by a BUP tap, after leaving letter mode when IsMat is set.
		/// </summary>
		public event EventHandler Up;

		/// <summary>
		/// Raised by a BDOWN tap, after leaving letter mode when IsMat is set.
		/// </summary>
		public event EventHandler Down;

		/// <summary>
		/// Raised by the DragRightDown gesture on BDEL, passing along that gesture's sender and
		/// arguments rather than this keyboard.
		/// </summary>
		public event EventHandler AC;

		/// <summary>
		/// true если мы в цифровой клавиатуре,
		/// false - клавиатура функций
		/// </summary>
		private bool IsNum = true;

		/// <summary>
		/// Список клавиш основной клавиатуры
		/// </summary>
		private List<CalcButton> MainKeyPart = new List<CalcButton>();

		/// <summary>
		/// Список клавиш функций спец. переменных
		/// </summary>
		private List<CalcButton> SpecKeyPart = new List<CalcButton>();

		/// <summary>
		/// Список клавиш функций
		/// </summary>
		private List<CalcButton> FuncKeyPart = new List<CalcButton>();

		/// <summary>
		/// Список клавиш матричных функций
		/// </summary>
		private List<CalcButton> MatrKeyPart = new List<CalcButton>();

		/// <summary>
		/// Список клавиш списочных функций
		/// </summary>
		private List<CalcButton> ListKeyPart = new List<CalcButton>();

		/// <summary>
		/// Позиции на которых находятся кнопки основных клавиш
		/// </summary>
		private List<MyKeyboard.GridPos> MainKeyPartPos = new List<GridPos>();

		/// <summary>
		/// Позиции на которых находятся кнопки специальных клавиш
		/// </summary>
		private List<GridPos> SpecKeyPartPos = new List<GridPos>();

		/// <summary>
		/// Позиции на которых находятся кнопки функциональных клавиш
		/// </summary>
		private List<GridPos> FuncKeyPartPos = new List<GridPos>();

		/// <summary>
		/// Позиции на которых находятся кнопки матричных клавиш
		/// </summary>
		private List<GridPos> MatrKeyPartPos = new List<GridPos>();

		/// <summary>
		/// Позиции на которых находятся кнопки списочных клавиш
		/// </summary>
		private List<GridPos> ListKeyPartPos = new List<GridPos>();

		/// <summary>
		/// Основная структура клавиатуры (table)
		/// </summary>
		private LinearLayout MainLayout;

		/// <summary>
		/// Главный Grid
		/// </summary>
		private GridLayout MainGrid;

		/// <summary>
		/// Функциональный Grid
		/// </summary>
		private GridLayout FuncGrid;

		/// <summary>
		/// Кнопки функций спец. переменных
		/// </summary>
		private GridLayout SpecGrid;

		/// <summary>
		/// Кнопки функций Matr
		/// </summary>
		private GridLayout MatrGrid;

		/// <summary>
		/// Кнопки функций List
		/// </summary>
		private GridLayout ListGrid;

		/// <summary>
		/// Полупрозрачный чёрный прямоугольник, для поп-апов клавиш
		/// </summary>
		private LinearLayout BlackRect;

		/// <summary>
		/// true - если мы в матричном клавиатуре,
		/// false - если клавиатура обычная
		/// </summary>
		private bool IsMat;

		/// <summary>
		/// Цвет по умолчанию
		/// </summary>
		private Color DefColor;

		/// <summary>
		/// Set by the constructor before Initialize runs; any value other than Calculator gives
		/// BAC, B2LST and B2MTR empty labels and leaves them without click handlers.
		/// </summary>
		private MyKeyboardType KeyboardType;

		/// <summary>
		/// Структуры для сохранения позиций кнопок
		/// </summary>
		private struct GridPos
		{
			/// <summary>
			/// Row inside the key's own grid; for panel keys this is the row within SpecGrid,
			/// MatrGrid or ListGrid, not within FuncGrid.
			/// </summary>
			public int row;
			public int col;
			/// <summary>
			/// Copied from DefColor at creation and handed to each pop-up built for this key.
			/// </summary>
			public Color color;
		}

		/// <summary>
		/// Класс для поп-апов клавиш
		/// </summary>
		private class Buttoms
		{
			/// <summary>
			/// Label shown on the pop-up, and the text sent through Input when the pop-up is
			/// picked.
			/// </summary>
			public string Text;
			/// <summary>
			/// Which corner of the key the pop-up stands for; it also becomes the InputType
			/// reported through Input.
			/// </summary>
			public InputType Type;
			/// <summary>
			/// The key's alternate text for that corner, copied to the pop-up's _Text by the switch
			/// in ShowPopUpButtons.
			/// </summary>
			public string _Text;
		}

		/// <summary>
		/// Возможные состояния второго уровня функциональной клавиатуры Function
		/// </summary>
		private enum Keyboard2Type
		{
			/// <summary>
			/// Each value makes one panel visible in SetKeyboard2Type and marks its switch key with
			/// a filled dot.
			/// </summary>
			Spec = 0,
			Matr = 1,
			List = 2
		}

		/// <summary>
		/// Возможные состояния клавиатуры Function и Numbers
		/// </summary>
		private enum KeyboardMargin
		{
			/// <summary>
			/// Numbers puts MainLayout's left margin at 0 and Functions at minus half its width, as
			/// animated in SwitchKeyboard.
			/// </summary>
			Numbers = 0,
			Functions = 1
		}

		/// <summary>
		/// Read by most input handlers: input that arrives while on the function side first slides
		/// back to Numbers.
		/// </summary>
		private KeyboardMargin CurrentKeyboardState = KeyboardMargin.Numbers;
		/// <summary>
		/// Starts on the special-function panel; Initialize applies it through SetKeyboard2Type.
		/// </summary>
		private Keyboard2Type CurrentKeyboard2State = Keyboard2Type.Spec;

		/// <summary>
		/// Defaults to the Calculator layout; every constructor sets KeyboardType before Initialize
		/// because Initialize reads it to choose the BAC key and the function-row switch keys.
		/// </summary>
		public MyKeyboard(Context context) : base(context)
		{
			KeyboardType = MyKeyboardType.Calculator;
			Initialize();
		}

		/// <summary>
		/// Lets the caller choose the layout; a non-Calculator type blanks BAC, B2LST and B2MTR.
		/// </summary>
		public MyKeyboard(Context context, MyKeyboardType _KeyboardType) : base(context)
		{
			KeyboardType = _KeyboardType;
			Initialize();
		}

		/// <summary>
		/// Used when the view is created with XML attributes, as in layout inflation; the layout is
		/// Calculator.
		/// </summary>
		public MyKeyboard(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
		{
			KeyboardType = MyKeyboardType.Calculator;
			Initialize();
		}

		public MyKeyboard(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			KeyboardType = MyKeyboardType.Calculator;
			Initialize();
		}

		/// <summary>
		/// Создание кнопки в клавиатуре
		/// </summary>
		/// <param name="_Name">имя</param>
		/// <param name="_row">строка</param>
		/// <param name="_col">колонка</param>
		/// <param name="_MainText">главный текст кнокпи</param>
		/// <param name="_TextFuncDown">текст фунции при свайпе вниз</param>
		/// <param name="_TextFuncUp">текст фунции при свайпе вверх</param>
		/// <param name="_LetterText">Буква</param>
		/// <param name="_EngText">Пико-буква</param>
		/// <param name="mainFontSize">Размер главного шрифта</param>
		/// <param name="LongRepeate">true - если кнопка будет срабатывать при долгом клике, false - если срабатывает при коротком клике</param>
		/// <param name="BG">Задний фон</param>
		/// <param name="MainFontFamily">Путь до файла шрифта в 'Assets'</param>
		/// <param name="FuncUpFontFamily">Путь до файла шрифта в 'Assets'</param>
		private CalcButton CreateButton(string _Name, int _row, int _col, string _MainText, string _TextFuncDown = null, string _TextFuncUp = null,
			string _LetterText = null, string _EngText = null, float mainFontSize = 26, bool LongRepeate = false, Color? BG = null,
			string MainFontFamily = null, string FuncUpFontFamily = null, PositionType position = PositionType.Centered, List<GridPos> ListPos = null,
			Color? LetterColor = null, Color? PicoColor = null
		)
		{
			// A null ListPos files the position under the main keyboard. The list chosen here must
			// be the one whose key list receives the button, in the same order, because
			// ShowPopUpButtons reads the position at the key's index in its list.
			if (null == ListPos)
			{
				ListPos = MainKeyPartPos;
			}

			Color DColor = DefColor;
			// Every key starts with DefColor, so pop-up colours follow the theme colour resolved
			// in Initialize.
			GridPos pos = new GridPos
			{
				row = _row,
				col = _col,
				color = DColor
			};
			ListPos.Add(pos);

			// Corner fonts are fixed at 12 whatever the main font size, which defaults to 26.
			CalcButton NewButton = new CalcButton(Context, DColor)
			{
				Name = _Name,
				MainText = _MainText,
				TextFuncDown = _TextFuncDown,
				TextFuncUp = _TextFuncUp,
				LetterText = _LetterText,
				EngText = _EngText,
				MainFontSize = mainFontSize,
				FuncUpFontSize = 12f,
				FuncDownFontSize = 12f,
				LetterFontSize = 12f,
				EngFontSize = 12f,
				LongRepeateble = LongRepeate,
				Position = position
			};

			// Colour and font overrides are applied only when given, so CalcButton's own defaults
			// stand otherwise.
			if (LetterColor != null)
			{
				NewButton.LetterColor = LetterColor;
			}

			if (PicoColor != null)
			{
				NewButton.PicoColor = PicoColor;
			}

			if (MainFontFamily != null)
			{
				NewButton.MainFontFamily = MainFontFamily;
			}

			if (FuncUpFontFamily != null)
			{
				NewButton.FuncUpFontFamily = FuncUpFontFamily;
			}

			// OnSizeChanged later overwrites Width and Height with sizes computed from the
			// keyboard's size. The 1-pixel right and top margins leave the gaps between keys that
			// those size formulas subtract.
			GridLayout.LayoutParams LPButton = new GridLayout.LayoutParams
			{
				Height = ViewGroup.LayoutParams.MatchParent,
				Width = ViewGroup.LayoutParams.WrapContent,
				RightMargin = 1,
				TopMargin = 1
			};
			LPButton.SetGravity(GravityFlags.Center);
			// Each key occupies exactly one cell at (_row, _col) of the grid it is added to.
			LPButton.ColumnSpec = GridLayout.InvokeSpec(_col);
			LPButton.RowSpec = GridLayout.InvokeSpec(_row);
			NewButton.LayoutParameters = LPButton;

			return NewButton;
		}

		/// <summary>
		/// Walks from v up through every ancestor, setting clip-children and clip-to-padding on
		/// each ViewGroup met; the recursion stops at the first view with no parent, which is left
		/// unchanged. ShowPopUpButtons passes false so pop-ups moved above the keyboard by a
		/// negative top margin can draw outside it, and the dismissal paths pass true to restore
		/// clipping.
		/// </summary>
		public void disableClipOnParents(View v, bool clip)
		{
			if (v.Parent == null)
			{
				return;
			}

			if (v is ViewGroup)
			{
				((ViewGroup)v).SetClipChildren(clip);
				((ViewGroup)v).SetClipToPadding(clip);
			}

			if (v.Parent is View)
			{
				this.disableClipOnParents((View)v.Parent, clip);
			}
		}

		/// <summary>
		/// Builds all grids and keys, stacks them into this view, then wires handlers by key name;
		/// the order of the AddView calls near the end fixes the child indices the pop-up code
		/// relies on.
		/// </summary>
		private void Initialize()
		{
			// MainLayout lays MainGrid and FuncGrid side by side; OnSizeChanged gives each half
			// the keyboard width, and SwitchKeyboard slides MainLayout by its left margin.
			MainLayout = new LinearLayout(Context);
			MainLayout.Orientation = Android.Widget.Orientation.Horizontal;
			MainGrid = new GridLayout(Context);
			FuncGrid = new GridLayout(Context);
			SpecGrid = new GridLayout(Context);
			MatrGrid = new GridLayout(Context);
			ListGrid = new GridLayout(Context);
			// These LinearLayout parameters are replaced by GridLayout parameters further down,
			// before the three panels are added to FuncGrid.
			SpecGrid.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
			MatrGrid.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
			ListGrid.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
			this.BlackRect = new LinearLayout(Context);
			// This view does not clip its children, which pop-ups placed outside its bounds need.
			this.SetClipToPadding(false);
			this.SetClipChildren(false);

			// On API 21 and later the default key colour is the theme's colorPrimary; older
			// versions fall back to a fixed colour.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				TypedValue typedValue = new TypedValue();
				Context.Theme.ResolveAttribute(Android.Resource.Attribute.ColorPrimary, typedValue, true);
				DefColor = new Color(typedValue.Data);
			}
			else
			{
				DefColor = Color.ParseColor("#212121");
			}

			// Key sizes in OnSizeChanged divide by these counts. FuncGrid has five rows: row 0
			// holds the four switch keys and rows 1–4 are shared by the three 4×4 panels.
			MainGrid.ColumnCount = 5;
			MainGrid.RowCount = 5;
			FuncGrid.ColumnCount = 4;
			FuncGrid.RowCount = 5;
			SpecGrid.ColumnCount = 4;
			SpecGrid.RowCount = 4;
			MatrGrid.ColumnCount = 4;
			MatrGrid.RowCount = 4;
			ListGrid.ColumnCount = 4;
			ListGrid.RowCount = 4;

			// Black with alpha 150 of 255, shown behind the pop-ups and hidden until a long press.
			BlackRect.SetBackgroundColor(new Color(0, 0, 0, 150));
			BlackRect.Visibility = ViewStates.Invisible;
			// Tapping the dimmed area dismisses the pop-ups. Children sit as MainLayout at 0,
			// BlackRect at 1 and pop-ups after, so the loop deletes from the end and stops at
			// BlackRect, the first LinearLayout met; with three pop-ups ChildCount is 5 and
			// indices 4, 3 and 2 are removed.
			BlackRect.Click += (object a, EventArgs b) =>
			{
				for (int i = ChildCount - 1; i > 0; i--)
				{
					if (GetChildAt(i) is LinearLayout)
					{
						break;
					}

					RemoveViewAt(i);
				}

				BlackRect.Visibility = ViewStates.Invisible;
				// Restores the clipping turned off when the pop-ups appeared.
				disableClipOnParents(this, true);
			};

			//Переключение на функции
			MainKeyPart.Add(CreateButton("BFUN", 0, 0, "MORE", BG: Color.BlueViolet, mainFontSize: 20f));
			//Цифры
			MainKeyPart.Add(CreateButton("B7", 1, 0, "7", _TextFuncDown: "lg", _TextFuncUp: "ln", _LetterText: "A", _EngText: "ᴘ", position: PositionType.Left));
			// Digits fill columns 0–2 of rows 1–4, with BT at row 4 column 1. TextFuncUp feeds
			// DragRightUp, TextFuncDown DragRightDown, LetterText DragLeftUp and EngText
			// DragLeftDown; LetterText is also what SwitchOverLetterKeyboard swaps into the main
			// label. BFUN, added just before, is MainKeyPart[0].
			MainKeyPart.Add(CreateButton("B4", 2, 0, "4", _TextFuncDown: "acos", _TextFuncUp: "cos", _LetterText: "D", _EngText: "ᴍ", position: PositionType.Left));
			MainKeyPart.Add(CreateButton("B1", 3, 0, "1", _TextFuncDown: "ash", _TextFuncUp: "sh", _LetterText: "G", _EngText: "μ", position: PositionType.Left));
			// B0 has no EngText, so its long press shows three pop-ups instead of four.
			MainKeyPart.Add(CreateButton("B0", 4, 0, "0", _TextFuncDown: "π", _TextFuncUp: "e", _LetterText: "J", position: PositionType.LeftBottom));
			MainKeyPart.Add(CreateButton("B8", 1, 1, "8", _TextFuncDown: "√", _TextFuncUp: "exp", _LetterText: "B", _EngText: "ᴛ"));
			MainKeyPart.Add(CreateButton("B5", 2, 1, "5", _TextFuncDown: "atan", _TextFuncUp: "tan", _LetterText: "E", _EngText: "ᴋ"));
			MainKeyPart.Add(CreateButton("B2", 3, 1, "2", _TextFuncDown: "ach", _TextFuncUp: "ch", _LetterText: "H", _EngText: "n"));
			// BT's FuncUp glyph uses a bundled Inconsolata font; its inserted corner texts are set
			// again during wiring.
			MainKeyPart.Add(CreateButton("BT", 4, 1, ".", _TextFuncDown: ",", _TextFuncUp: "ĩ", _LetterText: "K", _EngText: "f", FuncUpFontFamily: "Fonts/InconsolataNew.ttf", position: PositionType.Bottom));
			MainKeyPart.Add(CreateButton("B9", 1, 2, "9", _TextFuncDown: "asin", _TextFuncUp: "sin", _LetterText: "C", _EngText: "ɢ"));
			MainKeyPart.Add(CreateButton("B6", 2, 2, "6", _TextFuncDown: "acot", _TextFuncUp: "cot", _LetterText: "F", _EngText: "m"));
			MainKeyPart.Add(CreateButton("B3", 3, 2, "3", _TextFuncDown: "ath", _TextFuncUp: "th", _LetterText: "I", _EngText: "р"));
			//Стрелки
			MainKeyPart.Add(CreateButton("BLEFT", 4, 2, "←", BG: Color.DarkSlateGray, LongRepeate: true, mainFontSize: 36f));
			// BLEFT and BRIGHT sit at columns 2 and 4 of the bottom row with BDOWN between them
			// and BUP above it; the arrow keys have no corner texts.
			MainKeyPart.Add(CreateButton("BRIGHT", 4, 4, "→", BG: Color.DarkSlateGray, LongRepeate: true, mainFontSize: 36f));
			MainKeyPart.Add(CreateButton("BUP", 3, 3, "↑", BG: Color.DarkSlateGray, mainFontSize: 36f));
			MainKeyPart.Add(CreateButton("BDOWN", 4, 3, "↓", BG: Color.DarkSlateGray, mainFontSize: 36f));
			//Управляющие клавиши
			if (this.KeyboardType != MyKeyboardType.Calculator)
			{
				// Non-Calculator layouts get a blank BAC, and the wiring switch gives it no
				// handlers.
				MainKeyPart.Add(CreateButton("BAC", 0, 3, "", BG: Color.DarkCyan));
			}
			else
			{
				// In the Calculator layout the DragRightDown gesture on BAC inserts "~".
				MainKeyPart.Add(CreateButton("BAC", 0, 3, "➜", _TextFuncDown: "~", BG: Color.DarkCyan));
			}
			// BEXE keeps "ans" as its letter because SwitchOverLetterKeyboard skips this key by
			// name.
			MainKeyPart.Add(CreateButton("BEXE", 3, 4, "=", _TextFuncDown: "↲", _TextFuncUp: ":", _LetterText: "ans", mainFontSize: 32f, BG: Color.DarkGreen, position: PositionType.Right));
			// The main glyph comes from a bundled icon font; the "AC" corner corresponds to the AC
			// event wired below.
			MainKeyPart.Add(CreateButton("BDEL", 0, 4, "ກ", _TextFuncDown: "AC", LongRepeate: true, BG: Color.DarkCyan, MainFontFamily: "Fonts/calculatorplus.ttf", position: PositionType.Right));
			//Операции
			MainKeyPart.Add(CreateButton("BMULT", 1, 3, "×", mainFontSize: 32f, BG: Color.DarkMagenta));
			MainKeyPart.Add(CreateButton("BPLUS", 2, 3, "+", mainFontSize: 32f, BG: Color.DarkMagenta));
			// The minus key shows "−" but inserts ASCII "-", set in the wiring switch; division
			// likewise inserts "/" for "÷".
			MainKeyPart.Add(CreateButton("BMINUS", 2, 4, "−", mainFontSize: 32f, BG: Color.DarkMagenta));
			// BDROB shows "(...)" and inserts "()", set during wiring.
			MainKeyPart.Add(CreateButton("BDROB", 0, 2, "(...)", _TextFuncDown: ")", _TextFuncUp: "(", BG: Color.DarkMagenta, MainFontFamily: "sans-serif"));
			// BSTEP shows "𝑥ʸ" but inserts "^"; its corner inserts are replaced with "ᴇ" and
			// "10^()" during wiring.
			MainKeyPart.Add(CreateButton("BSTEP", 0, 1, "𝑥ʸ", _TextFuncDown: "10ⁿ", _TextFuncUp: "EXP", BG: Color.DarkMagenta));
			MainKeyPart.Add(CreateButton("BDEV", 1, 4, "÷", mainFontSize: 32f, BG: Color.DarkMagenta));

			//Спец клавиши
			SpecKeyPart.Add(CreateButton("B2RE", 0, 1, "re", _TextFuncDown: "sign", _TextFuncUp: "frac", _LetterText: "M", mainFontSize: 20f, ListPos: SpecKeyPartPos));
			// Special keys record into SpecKeyPartPos with rows 0–3 inside SpecGrid;
			// ShowPopUpButtons adds 1 to the row because SpecGrid starts at row 1 of FuncGrid.
			SpecKeyPart.Add(CreateButton("B2JB", 3, 1, "jb", _TextFuncDown: "ib", _TextFuncUp: "kb", _LetterText: "Y", mainFontSize: 20f, position: PositionType.Bottom, ListPos: SpecKeyPartPos));
			// B2CONJ and B2VZNAK are the only special keys with EngText, and the only ones later
			// wired for DragLeftDown; their extra corners use the FuncDown colour from the
			// keyboard settings.
			SpecKeyPart.Add(CreateButton("B2CONJ", 0, 0, "conj", _TextFuncDown: "abs", _TextFuncUp: "int", _LetterText: "L", _EngText: "rand", mainFontSize: 20f, ListPos: SpecKeyPartPos, position: PositionType.Left, PicoColor: ElriRix.App.KeyboardSettings.FuncDownColor));
			SpecKeyPart.Add(CreateButton("B2ERF", 1, 2, "erf", _TextFuncDown: "acsch", _TextFuncUp: "asech", _LetterText: "R", mainFontSize: 20f, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2SI", 2, 3, "si", _TextFuncDown: "yb", _TextFuncUp: "ci", _LetterText: "W", mainFontSize: 20f, position: PositionType.Right, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2CHEB", 3, 2, "cheb", _TextFuncDown: "ke", _TextFuncUp: "ee", _LetterText: "Z", mainFontSize: 20f, position: PositionType.Bottom, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2CN", 1, 3, "cn", _TextFuncDown: "sn", _TextFuncUp: "dn", _LetterText: "S", mainFontSize: 20f, position: PositionType.Right, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2ARG", 0, 3, "arg", _TextFuncDown: "β", _TextFuncUp: "Γ", _LetterText: "O", mainFontSize: 20f, position: PositionType.Right, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2PSI", 2, 0, "psi", _TextFuncDown: "sf", _TextFuncUp: "cf", _LetterText: "T", mainFontSize: 20f, position: PositionType.Left, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2LI", 2, 1, "li", _TextFuncDown: "lag", _TextFuncUp: "leg", _LetterText: "U", mainFontSize: 20f, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2DAW", 2, 2, "daw", _TextFuncDown: "bi", _TextFuncUp: "ai", _LetterText: "V", mainFontSize: 20f, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2CSC", 1, 1, "csc", _TextFuncDown: "csch", _TextFuncUp: "acsc", _LetterText: "Q", mainFontSize: 20f, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2HI", 3, 0, "hi", _TextFuncDown: "chi", _TextFuncUp: "shi", _LetterText: "X", mainFontSize: 20f, position: PositionType.LeftBottom, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2IM", 0, 2, "im", _TextFuncDown: "θ", _TextFuncUp: "log", _LetterText: "N", mainFontSize: 20f, ListPos: SpecKeyPartPos));
			SpecKeyPart.Add(CreateButton("B2SEC", 1, 0, "sec", _TextFuncDown: "sech", _TextFuncUp: "asec", _LetterText: "P", mainFontSize: 20f, position: PositionType.Left, ListPos: SpecKeyPartPos));
			// B2VZNAK has no TextFuncDown, so its pop-up holds three entries.
			SpecKeyPart.Add(CreateButton("B2VZNAK", 3, 3, "!", _TextFuncUp: "nPr"
				, _LetterText: "nCr", _EngText: "mod", mainFontSize: 20f, ListPos: SpecKeyPartPos
				, position: PositionType.RightBottom
				, PicoColor: ElriRix.App.KeyboardSettings.FuncDownColor
				, LetterColor: ElriRix.App.KeyboardSettings.FuncDownColor
			));

			//Матричные клавиши
			MatrKeyPart.Add(CreateButton("MATMAT", 0, 0, "Mat", _LetterText: "L", mainFontSize: 20f, ListPos: MatrKeyPartPos, position: PositionType.Left));
			// MATBRK inserts "[,]" on tap, set during wiring, while its right swipes give "[" and
			// "]".
			MatrKeyPart.Add(CreateButton("MATBRK", 0, 1, "[.,.]", _TextFuncDown: "]", _TextFuncUp: "[", _LetterText: "M", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			MatrKeyPart.Add(CreateButton("MATROW", 0, 2, "rows", _LetterText: "N", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			MatrKeyPart.Add(CreateButton("MATCOL", 0, 3, "cols", _LetterText: "O", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			MatrKeyPart.Add(CreateButton("MATINV", 1, 0, "inv", _LetterText: "P", mainFontSize: 20f, ListPos: MatrKeyPartPos, position: PositionType.Left));
			MatrKeyPart.Add(CreateButton("MATTRN", 1, 1, "trn", _LetterText: "Q", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			MatrKeyPart.Add(CreateButton("MATDET", 1, 2, "det", _LetterText: "R", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			MatrKeyPart.Add(CreateButton("MATPER", 1, 3, "per", _LetterText: "S", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			MatrKeyPart.Add(CreateButton("MATRNK", 2, 0, "rank", _LetterText: "T", mainFontSize: 20f, ListPos: MatrKeyPartPos, position: PositionType.Left));
			MatrKeyPart.Add(CreateButton("MATTRC", 2, 1, "tr", _LetterText: "U", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			MatrKeyPart.Add(CreateButton("MATNRM", 2, 2, "norm", _LetterText: "V", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			MatrKeyPart.Add(CreateButton("MATDIA", 2, 3, "diag", _LetterText: "W", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			MatrKeyPart.Add(CreateButton("MATEVL", 3, 0, "eigVl", _LetterText: "X", mainFontSize: 20f, ListPos: MatrKeyPartPos, position: PositionType.Left));
			MatrKeyPart.Add(CreateButton("MATEVC", 3, 1, "eigVc", _LetterText: "Y", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			MatrKeyPart.Add(CreateButton("MATLU", 3, 2, "LU", _LetterText: "Z", mainFontSize: 20f, ListPos: MatrKeyPartPos));
			// MATQR passes no ListPos, so its position goes to MainKeyPartPos; it is last in
			// MatrKeyPart and gets no long-click pop-up, so MatrKeyPartPos still matches the first
			// fifteen matrix keys index by index.
			MatrKeyPart.Add(CreateButton("MATQR", 3, 3, "QR", mainFontSize: 20f));

			//Список клавиш
			ListKeyPart.Add(CreateButton("LSTLST", 0, 0, "List", _LetterText: "L", mainFontSize: 20f, position: PositionType.Left, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTBRK", 0, 1, "{.,.}", _TextFuncDown: "}", _TextFuncUp: "{", _LetterText: "M", mainFontSize: 20f, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTSRT", 0, 2, "[...]", _TextFuncDown: "]", _TextFuncUp: "[", _LetterText: "N", mainFontSize: 20f, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTDIM", 0, 3, "dim", _LetterText: "O", mainFontSize: 20f, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTMIN", 1, 0, "min", _LetterText: "P", mainFontSize: 20f, position: PositionType.Left, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTMAX", 1, 1, "max", _LetterText: "Q", mainFontSize: 20f, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTSUM", 1, 2, "Σ", _LetterText: "R", mainFontSize: 20f, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTPRD", 1, 3, "Π", _LetterText: "S", mainFontSize: 20f, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTMEN", 2, 0, "mean", _LetterText: "T", mainFontSize: 20f, position: PositionType.Left, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTMED", 2, 1, "med", _LetterText: "U", mainFontSize: 20f, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTSRA", 2, 2, "sortA", _LetterText: "V", mainFontSize: 20f, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTSRD", 2, 3, "sortD", _LetterText: "W", mainFontSize: 20f, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTSTD", 3, 0, "std", _LetterText: "X", mainFontSize: 20f, position: PositionType.Left, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTVAR", 3, 1, "var", _LetterText: "Y", mainFontSize: 20f, ListPos: ListKeyPartPos));
			ListKeyPart.Add(CreateButton("LSTQR1", 3, 2, "Q1", _LetterText: "Z", mainFontSize: 20f, ListPos: ListKeyPartPos));
			// LSTQR3 has no corner texts and is left out of the long-click and letter-swipe
			// wiring.
			ListKeyPart.Add(CreateButton("LSTQR3", 3, 3, "Q3", mainFontSize: 20f, ListPos: ListKeyPartPos));

			//Функциональные клавиши
			FuncKeyPart.Add(CreateButton("B2NUM", 0, 0, "1234", mainFontSize: 20f, ListPos: FuncKeyPartPos));
			// The "⭕" corner is overwritten by SetKeyboard2Type with a filled or empty dot marking
			// the active panel.
			FuncKeyPart.Add(CreateButton("B2FUN", 0, 1, "Г,β,θ", _TextFuncUp: "⭕", mainFontSize: 20f, ListPos: FuncKeyPartPos, MainFontFamily: "Fonts/InconsolataNew.ttf"));
			if (this.KeyboardType != MyKeyboardType.Calculator)
			{
				// Outside the Calculator type the list and matrix switches are blank and get no
				// click handler, so only the special panel can be reached.
				FuncKeyPart.Add(CreateButton("B2LST", 0, 2, "", mainFontSize: 20f, ListPos: FuncKeyPartPos));
				FuncKeyPart.Add(CreateButton("B2MTR", 0, 3, "", mainFontSize: 20f, ListPos: FuncKeyPartPos));
			}
			else
			{
				// Both glyphs come from bundled icon fonts.
				FuncKeyPart.Add(CreateButton("B2LST", 0, 2, "\ue809", _TextFuncUp: "⭕", mainFontSize: 20f, MainFontFamily: "Fonts/listsfont.ttf", ListPos: FuncKeyPartPos));
				FuncKeyPart.Add(CreateButton("B2MTR", 0, 3, "\ue802", _TextFuncUp: "⭕", mainFontSize: 20f, MainFontFamily: "Fonts/calculatorplus.ttf", ListPos: FuncKeyPartPos));
			}
			// Needs all four FuncKeyPart entries, so it runs only after they are added.
			this.SetKeyboard2Type();

			// Keys go in with the cell specs set by CreateButton, so the add order does not decide
			// their placement in the grid.
			for (int i = 0; i < MainKeyPart.Count; i++)
			{
				MainGrid.AddView(MainKeyPart[i]);
			}

			for (int i = 0; i < FuncKeyPart.Count; i++)
			{
				FuncGrid.AddView(FuncKeyPart[i]);
			}

			for (int i = 0; i < this.SpecKeyPart.Count; i++)
			{
				this.SpecGrid.AddView(this.SpecKeyPart[i]);
			}

			for (int i = 0; i < this.MatrKeyPart.Count; i++)
			{
				this.MatrGrid.AddView(this.MatrKeyPart[i]);
			}

			for (int i = 0; i < this.ListKeyPart.Count; i++)
			{
				this.ListGrid.AddView(this.ListKeyPart[i]);
			}

			// Each panel sits at FuncGrid column 0 spanning 4 columns and row 1 spanning 4 rows,
			// so all three cover the same rows 1–4 and only visibility tells them apart.
			GridLayout.LayoutParams LPSpecGrid = new GridLayout.LayoutParams
			{
				Height = ViewGroup.LayoutParams.MatchParent,
				Width = ViewGroup.LayoutParams.WrapContent,
				RightMargin = 1,
				TopMargin = 1
			};
			LPSpecGrid.SetGravity(GravityFlags.Center);
			LPSpecGrid.ColumnSpec = GridLayout.InvokeSpec(0, 4);
			LPSpecGrid.RowSpec = GridLayout.InvokeSpec(1, 4);
			this.SpecGrid.LayoutParameters = LPSpecGrid;

			GridLayout.LayoutParams LPMatrGrid = new GridLayout.LayoutParams
			{
				Height = ViewGroup.LayoutParams.MatchParent,
				Width = ViewGroup.LayoutParams.WrapContent,
				RightMargin = 1,
				TopMargin = 1
			};
			LPMatrGrid.SetGravity(GravityFlags.Center);
			LPMatrGrid.ColumnSpec = GridLayout.InvokeSpec(0, 4);
			LPMatrGrid.RowSpec = GridLayout.InvokeSpec(1, 4);
			this.MatrGrid.LayoutParameters = LPMatrGrid;

			GridLayout.LayoutParams LPListGrid = new GridLayout.LayoutParams
			{
				Height = ViewGroup.LayoutParams.MatchParent,
				Width = ViewGroup.LayoutParams.WrapContent,
				RightMargin = 1,
				TopMargin = 1
			};
			LPListGrid.SetGravity(GravityFlags.Center);
			LPListGrid.ColumnSpec = GridLayout.InvokeSpec(0, 4);
			LPListGrid.RowSpec = GridLayout.InvokeSpec(1, 4);
			this.ListGrid.LayoutParameters = LPListGrid;

			// This order sets child indices: MainLayout is child 0 and BlackRect child 1 of this
			// view, and pop-ups added later follow; the removal loops stop at BlackRect because it
			// is the first LinearLayout counting from the end.
			FuncGrid.AddView(SpecGrid);
			FuncGrid.AddView(MatrGrid);
			FuncGrid.AddView(this.ListGrid);
			MainLayout.AddView(MainGrid);
			MainLayout.AddView(FuncGrid);
			this.AddView(MainLayout);
			this.AddView(BlackRect);
			// Wires every main key: digits by a name test, the rest by name in the switch.
			for (int i = 0; i < MainKeyPart.Count; i++)
			{
				// Matches "B" plus one digit, so B0–B9 get tap, long press and all four swipes; BT
				// fails the digit test and is wired in the switch instead.
				if (MainKeyPart[i].Name.StartsWith("B") && MainKeyPart[i].Name.Length == 2 && Char.IsDigit(MainKeyPart[i].Name[1]))
				{
					MainKeyPart[i].Click += this.CalcButton_Click;
					MainKeyPart[i].LongClick += ShowPopUpButtons;
					MainKeyPart[i].DragLeftDown += DragLeftDown;
					MainKeyPart[i].DragLeftUp += DragLeftUp;
					MainKeyPart[i].DragRightDown += DragRightDown;
					MainKeyPart[i].DragRightUp += DragRightUp;
				}

				switch (MainKeyPart[i].Name)
				{
					case "BDROB":
						MainKeyPart[i].Click += this.CalcButton_Click;
						MainKeyPart[i].DragRightDown += this.DragRightDown;
						MainKeyPart[i].DragRightUp += this.DragRightUp;
						MainKeyPart[i].LongClick += ShowPopUpButtons;
						// Underscore texts are what gets inserted and the plain ones are the
						// labels: this key shows "(...)" but a tap inserts "()".
						MainKeyPart[i]._TextMain = "()";
						MainKeyPart[i]._TextFuncUp = "(";
						MainKeyPart[i]._TextFuncDown = ")";
						break;

					case "BEXE":
						// BEXE gets no DragLeftDown since it has no EngText; its DragLeftUp
						// inserts the letter corner "ans" unless _TextLetter is set.
						MainKeyPart[i].Click += this._Exe;
						MainKeyPart[i].LongClick += ShowPopUpButtons;
						MainKeyPart[i]._TextFuncDown = "↲";
						MainKeyPart[i]._TextFuncUp = ":";
						MainKeyPart[i].DragLeftUp += DragLeftUp;
						MainKeyPart[i].DragRightDown += DragRightDown;
						MainKeyPart[i].DragRightUp += DragRightUp;
						break;

					case "BT":
						MainKeyPart[i].Click += this.CalcButton_Click;
						MainKeyPart[i].LongClick += ShowPopUpButtons;
						MainKeyPart[i]._TextFuncDown = ",";
						MainKeyPart[i]._TextFuncUp = "ĩ";
						MainKeyPart[i].DragLeftDown += this.DragLeftDown;
						MainKeyPart[i].DragLeftUp += this.DragLeftUp;
						MainKeyPart[i].DragRightDown += this.DragRightDown;
						MainKeyPart[i].DragRightUp += this.DragRightUp;
						break;

					case "BAC":
						// Skipped entirely for non-Calculator layouts.
						if (this.KeyboardType != MyKeyboardType.Calculator)
							break;
						MainKeyPart[i].Click += this.CalcButton_Click;
						MainKeyPart[i].LongClick += ShowPopUpButtons;
						MainKeyPart[i]._TextFuncDown = "~";
						MainKeyPart[i].DragRightDown += this.DragRightDown;
						MainKeyPart[i].DragRightUp += this.DragRightUp;
						break;

					case "BSTEP":
						MainKeyPart[i].Click += this.CalcButton_Click;
						MainKeyPart[i].LongClick += ShowPopUpButtons;
						// A tap inserts "^", DragRightUp "ᴇ" and DragRightDown "10^()".
						MainKeyPart[i]._TextFuncUp = "ᴇ";
						MainKeyPart[i]._TextFuncDown = "10^()";
						MainKeyPart[i]._TextMain = "^";
						MainKeyPart[i].DragRightDown += DragRightDown;
						MainKeyPart[i].DragRightUp += DragRightUp;
						break;

					case "BDEL":
						// Tap and each long-click callback both delete, leaving letter mode first
						// when it is on.
						MainKeyPart[i].Click += (object a, EventArgs b) =>
						{
							if (this.IsMat)
							{
								this.SwitchOverLetterKeyboard();
							}

							this.Delete?.Invoke(this, null);
						};
						MainKeyPart[i].LongClick += (object a, LongClickEventArgs b) =>
						{
							if (this.IsMat)
							{
								this.SwitchOverLetterKeyboard();
							}

							this.Delete?.Invoke(this, null);
						};
						MainKeyPart[i].LongRepeateble = true;
						// The DragRightDown gesture clears through AC instead of deleting.
						MainKeyPart[i].DragRightDown += (object a, EventArgs b) =>
						{
							if (this.IsMat)
							{
								this.SwitchOverLetterKeyboard();
							}

							this.AC?.Invoke(a, b);
						};
						break;

					case "BRIGHT":
						// Arrow keys do not touch letter mode, unlike BUP, BDOWN and BDEL.
						MainKeyPart[i].Click += (object a, EventArgs b) =>
						{
							this.Right?.Invoke(this, null);
						};
						MainKeyPart[i].LongClick += (object a, LongClickEventArgs b) =>
						{
							this.Right?.Invoke(this, null);
						};
						MainKeyPart[i].LongRepeateble = true;
						break;

					case "BLEFT":
						MainKeyPart[i].Click += (object a, EventArgs b) =>
						{
							this.Left?.Invoke(this, null);
						};
						MainKeyPart[i].LongClick += (object a, LongClickEventArgs b) =>
						{
							this.Left?.Invoke(this, null);
						};
						MainKeyPart[i].LongRepeateble = true;
						break;

					case "BPLUS":
						// Operator keys get only a tap handler, with no long press or swipes.
						MainKeyPart[i].Click += CalcButton_Click;
						MainKeyPart[i]._TextMain = "+";
						break;

					case "BMINUS":
						MainKeyPart[i].Click += CalcButton_Click;
						// Inserted as ASCII "-" though the label is "−".
						MainKeyPart[i]._TextMain = "-";
						break;

					case "BMULT":
						MainKeyPart[i].Click += CalcButton_Click;
						MainKeyPart[i]._TextMain = "×";
						break;

					case "BDEV":
						MainKeyPart[i].Click += CalcButton_Click;
						// Inserted as "/" though the label is "÷".
						MainKeyPart[i]._TextMain = "/";
						break;

					case "BUP":
						MainKeyPart[i].Click += (object a, EventArgs b) =>
						{
							if (this.IsMat)
							  {
							    this.SwitchOverLetterKeyboard();
							  }

							this.Up?.Invoke(this, null);
						};
						break;

					case "BDOWN":
						MainKeyPart[i].Click += (object a, EventArgs b) =>
						{
							if (this.IsMat)
							{
								this.SwitchOverLetterKeyboard();
							}

							this.Down?.Invoke(this, null);
						};
						break;

					case "BFUN":
						MainKeyPart[i].Click += (object a, EventArgs b) =>
						{
							// Slides to the function side; nothing else changes.
							this.SwitchKeyboard(KeyboardMargin.Functions);
						};
						break;
				}
			}

			// Every special key gets tap, long press, both right swipes and DragLeftUp; only the
			// two with EngText also get DragLeftDown.
			for (int i = 0; i < this.SpecKeyPart.Count; i++)
			{
				this.SpecKeyPart[i].LongClick += ShowPopUpButtons;
				this.SpecKeyPart[i].DragRightDown += DragRightDown;
				this.SpecKeyPart[i].DragRightUp += DragRightUp;
				this.SpecKeyPart[i].Click += this.CalcButton_Click;
				SpecKeyPart[i].DragLeftUp += DragLeftUp;
				if (this.SpecKeyPart[i].Name == "B2CONJ" || this.SpecKeyPart[i].Name == "B2VZNAK")
				{
					this.SpecKeyPart[i].DragLeftDown += DragLeftDown;
				}
			}

			for (int i = 0; i < this.ListKeyPart.Count; i++)
			{
				// LSTQR3 is left out of the long press and the letter swipe.
				if (ListKeyPart[i].Name != "LSTQR3")
				{
					this.ListKeyPart[i].LongClick += ShowPopUpButtons;
					this.ListKeyPart[i].DragLeftUp += this.DragLeftUp;
				}

				this.ListKeyPart[i].Click += this.CalcButton_Click;

				// Only the two bracket keys respond to right swipes.
				if (this.ListKeyPart[i].Name == "LSTBRK" || this.ListKeyPart[i].Name == "LSTSRT")
				{
					this.ListKeyPart[i].DragRightDown += this.DragRightDown;
					this.ListKeyPart[i].DragRightUp += this.DragRightUp;
				}

				if (this.ListKeyPart[i].Name == "LSTBRK")
				{
					// A tap inserts "{,}" and the right swipes give "{" and "}".
					this.ListKeyPart[i]._TextFuncUp = "{";
					this.ListKeyPart[i]._TextFuncDown = "}";
					this.ListKeyPart[i]._TextMain = "{,}";
				}

				if (this.ListKeyPart[i].Name == "LSTSRT")
				{
					// LSTSRT inserts "[]" on tap.
					this.ListKeyPart[i]._TextMain = "[]";
				}
			}

			for (int i = 0; i < this.MatrKeyPart.Count; i++)
			{
				// MATQR gets a tap handler only.
				if (this.MatrKeyPart[i].Name != "MATQR")
				{
					this.MatrKeyPart[i].LongClick += ShowPopUpButtons;
					this.MatrKeyPart[i].DragLeftUp = this.DragLeftUp;
				}
				this.MatrKeyPart[i].Click += this.CalcButton_Click;
				if (this.MatrKeyPart[i].Name == "MATBRK")
				{
					this.MatrKeyPart[i].DragRightDown += this.DragRightDown;
					this.MatrKeyPart[i].DragRightUp += this.DragRightUp;
					this.MatrKeyPart[i]._TextMain = "[,]";
				}


				if (this.MatrKeyPart[i].Name == "MATLU")
				{
					// LU and QR insert a full call template; AddBrackets passes it through unless
					// it matches a function name, and because the text contains "Mat()",
					// CalcButton_Click then turns letter mode on.
					this.MatrKeyPart[i]._TextMain = "LU(Mat(),1)";
				}
				if (this.MatrKeyPart[i].Name == "MATQR")
				{
					this.MatrKeyPart[i]._TextMain = "QR(Mat(),1)";
				}
			}

			for (int i = 0; i < this.FuncKeyPart.Count; i++)
			{
				switch (this.FuncKeyPart[i].Name)
				{
					case "B2NUM":
						FuncKeyPart[i].Click += (object a, EventArgs b) =>
						{
							this.SwitchKeyboard(KeyboardMargin.Numbers);
						};
						break;
					case "B2FUN":
						FuncKeyPart[i].Click += (object a, EventArgs b) =>
						{
							// Shows the special panel; CurrentKeyboardState is left unchanged.
							this.CurrentKeyboard2State = Keyboard2Type.Spec;
							this.SetKeyboard2Type();
						};
						break;
					case "B2MTR":
						if (this.KeyboardType != MyKeyboardType.Calculator)
							break;
						FuncKeyPart[i].Click += (object a, EventArgs b) =>
						{
							// The keyboard is already on the function side, so the state is set
							// without sliding.
							this.CurrentKeyboardState = KeyboardMargin.Functions;
							this.CurrentKeyboard2State = Keyboard2Type.Matr;
							this.SetKeyboard2Type();
						};
						break;
					case "B2LST":
						if (this.KeyboardType != MyKeyboardType.Calculator)
							break;
						FuncKeyPart[i].Click += (object a, EventArgs b) =>
						{
							this.CurrentKeyboardState = KeyboardMargin.Functions;
							this.CurrentKeyboard2State = Keyboard2Type.List;
							this.SetKeyboard2Type();
						};
						break;
				}
			}

			this.SetKeyboard2Type();
		}

		/// <summary>
		/// Настрока 2-го уровня функциональной клавиатуры
		/// </summary>
		private void SetKeyboard2Type()
		{
			// Index 1 is B2FUN, 2 is B2LST and 3 is B2MTR, so Matr fills the dot at index 3 and
			// List the one at index 2. Panels are set Invisible rather than Gone, so each keeps
			// its cells in FuncGrid.
			switch (this.CurrentKeyboard2State)
			{
				case Keyboard2Type.Spec:
					this.FuncKeyPart[1].TextFuncUp = "●";
					this.FuncKeyPart[2].TextFuncUp = "○";
					this.FuncKeyPart[3].TextFuncUp = "○";

					this.SpecGrid.Visibility = ViewStates.Visible;
					this.MatrGrid.Visibility = ViewStates.Invisible;
					this.ListGrid.Visibility = ViewStates.Invisible;
					break;
				case Keyboard2Type.Matr:
					this.FuncKeyPart[1].TextFuncUp = "○";
					this.FuncKeyPart[2].TextFuncUp = "○";
					this.FuncKeyPart[3].TextFuncUp = "●";

					this.SpecGrid.Visibility = ViewStates.Invisible;
					this.MatrGrid.Visibility = ViewStates.Visible;
					this.ListGrid.Visibility = ViewStates.Invisible;
					break;
				case Keyboard2Type.List:
					this.FuncKeyPart[1].TextFuncUp = "○";
					this.FuncKeyPart[2].TextFuncUp = "●";
					this.FuncKeyPart[3].TextFuncUp = "○";

					this.SpecGrid.Visibility = ViewStates.Invisible;
					this.MatrGrid.Visibility = ViewStates.Invisible;
					this.ListGrid.Visibility = ViewStates.Visible;
					break;
			}
		}

		/// <summary>
		/// Смена текущей клавиатуры на другую
		/// </summary>
		/// <param name="margin">Следующая клавиатура</param>
		private void SwitchKeyboard(KeyboardMargin margin)
		{
			// The state is recorded before the animation starts, so handlers that check it right
			// after see the target side.
			this.CurrentKeyboardState = margin;
			// Uses MainLayout's measured size; before the first layout both are 0 and the
			// animation runs from 0 to 0.
			int W = MainLayout.Width;
			int H = MainLayout.Height;

			// The 30×40 constructor size is overwritten by W and H straight away.
			RelativeLayout.LayoutParams bparams = new RelativeLayout.LayoutParams(30, 40)
			{
				Width = W,
				Height = H
			};
			// Each side starts from the opposite position: with W = 1080, Functions animates the
			// margin from 0 to −540 and Numbers from −540 to 0, so switching mid-animation jumps
			// to the start first.
			if (margin == KeyboardMargin.Functions)
			{
				bparams.LeftMargin = 0;
			}
			else
			{
				bparams.LeftMargin = ((-1) * W) / 2;
			}

			ValueAnimator animator =
				(margin == KeyboardMargin.Functions)
				? ValueAnimator.OfInt(bparams.LeftMargin, ((-1) * W) / 2)
				: ValueAnimator.OfInt(bparams.LeftMargin, 0);

			if (animator != null)
			{
				// Each frame writes the margin into the same bparams, re-applies it, then asks the
				// parent to redraw and lay out again.
				animator.Update += (object c, ValueAnimator.AnimatorUpdateEventArgs d) =>
				{
					bparams.LeftMargin = (int)animator.AnimatedValue;
					this.MainLayout.LayoutParameters = bparams;
					this.MainLayout.RequestLayout();
					(this.Parent as View).Invalidate();
					(this.Parent as View).RequestLayout();
				};
				// 250 ms, the same duration the pop-up animations use.
				animator.SetDuration(250);
				animator.Start();
				this.RequestLayout();
			}
		}

		/// <summary>
		/// Изменение ширины столбцов и высота строк в клавиатурах
		/// </summary>
		/// <param name="w">Ширина</param>
		/// <param name="h">Высота</param>
		/// <param name="oldw">Старая ширина</param>
		/// <param name="oldh">Старая высота</param>
		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);

			// Each grid gets half the width. With w = 1080 and h = 600, main keys become
			// 1080/2/5−1 = 107 wide and 600/5−1 = 119 high, and function-row keys 540/4−1 = 134 by
			// 119; the −1 makes room for the 1-pixel margins set in CreateButton.
			this.MainGrid.LayoutParameters.Width = w / 2;
			this.FuncGrid.LayoutParameters.Width = w / 2;

			for (int i = 0; i < this.MainKeyPart.Count; i++)
			{
				(this.MainKeyPart[i].LayoutParameters as GridLayout.LayoutParams).Width = this.Width / 2 / this.MainGrid.ColumnCount - 1;
				(this.MainKeyPart[i].LayoutParameters as GridLayout.LayoutParams).Height = this.Height / this.MainGrid.RowCount - 1;
			}

			// Panel keys share four of FuncGrid's five rows, so their height uses four fifths of
			// the keyboard: with h = 600, (int)(4·600/5)/4−1 = 119, and width 540/4−1 = 134.
			for (int i = 0; i < this.SpecKeyPart.Count; i++)
			{
				(this.SpecKeyPart[i].LayoutParameters as GridLayout.LayoutParams).Width = this.Width / 2 / this.SpecGrid.ColumnCount - 1;
				(this.SpecKeyPart[i].LayoutParameters as GridLayout.LayoutParams).Height = (int)(4.0f * this.Height / 5.0f) / this.SpecGrid.RowCount - 1;
			}

			for (int i = 0; i < this.MatrKeyPart.Count; i++)
			{
				(this.MatrKeyPart[i].LayoutParameters as GridLayout.LayoutParams).Width = this.Width / 2 / this.MatrGrid.ColumnCount - 1;
				(this.MatrKeyPart[i].LayoutParameters as GridLayout.LayoutParams).Height = (int)(4.0f * this.Height / 5.0f) / this.MatrGrid.RowCount - 1;
			}

			for (int i = 0; i < this.ListKeyPart.Count; i++)
			{
				(this.ListKeyPart[i].LayoutParameters as GridLayout.LayoutParams).Width = this.Width / 2 / this.ListGrid.ColumnCount - 1;
				(this.ListKeyPart[i].LayoutParameters as GridLayout.LayoutParams).Height = (int)(4.0f * this.Height / 5.0f) / this.ListGrid.RowCount - 1;
			}

			for (int i = 0; i < this.FuncKeyPart.Count; i++)
			{
				(this.FuncKeyPart[i].LayoutParameters as GridLayout.LayoutParams).Width = this.Width / 2 / this.FuncGrid.ColumnCount - 1;
				(this.FuncKeyPart[i].LayoutParameters as GridLayout.LayoutParams).Height = this.Height / this.FuncGrid.RowCount - 1;
			}

			// BlackRect gets at least the keyboard's full size so it covers every key.
			this.BlackRect.SetMinimumWidth(w);
			this.BlackRect.SetMinimumHeight(h);
		}

		/// <summary>
		/// Обработка клика для выполнения кнопки
		/// </summary>
		/// <param name="sender">Объект кнопки</param>
		private void _Exe(object sender, EventArgs e)
		{
			// Exe is raised before letter mode is undone.
			Exe?.Invoke(sender, e);

			if (this.IsMat)
			{
				this.SwitchOverLetterKeyboard();
			}
		}

		/// <summary>
		/// Проверка находится ли координата на view
		/// </summary>
		/// <param name="view">кнопка</param>
		/// <param name="rx">Координата на экране</param>
		/// <param name="ry">Координата на экране</param>
		/// <returns>true - координата в пределах view, false - координата в за пределами view</returns>
		private bool isViewContains(View view, float rx, float ry)
		{
			int[] screenLocation = new int[2];
			int[] windowLocation = new int[2];
			// Compares against the view's position on screen, so rx and ry must be screen
			// coordinates.
			view.GetLocationOnScreen(screenLocation);
			view.GetLocationInWindow(windowLocation);
			int x = screenLocation[0];
			int y = screenLocation[1];
			int w = view.Width;
			int h = view.Height;

			// Edges count as inside: for a view at x = 100 with width 50, rx = 150 is inside and
			// 151 is not.
			if (rx < x || rx > x + w || ry < y || ry > y + h)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Показать поп-ап клавиши
		/// </summary>
		/// <param name="sender">Объект клавиши</param>
		private void ShowPopUpButtons(object sender, View.LongClickEventArgs e)
		{
			// The hosting Context must be a MyActivity, or the casts throw. The three callbacks
			// below are added to the activity and read its ClickX and ClickY; a pick or a
			// dismissal through UpPopup sets them back to null.
			MyActivity CalcActivity = (MyActivity)this.Context;
			((MyActivity)this.Context).IsPopUp = true;
			((MyActivity)this.Context).UpPopup += (object a, EventArgs b) =>
			{
				// On release, scans the pop-ups from the last child back to BlackRect; the first
				// one under ClickX/ClickY is clicked, which runs SimpleCalcButton_Click and
				// removes the pop-ups. Every child above BlackRect is treated as a
				// SimpleCalcButton.
				for (int i = this.ChildCount - 1; i > 0; i--)
				{
					if (this.GetChildAt(i) is LinearLayout)
					{
						break;
					}

					if (this.isViewContains(this.GetChildAt(i), CalcActivity.ClickX, CalcActivity.ClickY))
					{
						if (this.IsMat)
						{
							this.SwitchOverLetterKeyboard();
						}

						(this.GetChildAt(i) as SimpleCalcButton).CallOnClick();
						// Clearing IsPopUp and the three callbacks ends this pop-up session on the
						// activity.
						CalcActivity.IsPopUp = false;
						CalcActivity.UpPopup = null;
						CalcActivity.DownPopup = null;
						CalcActivity.MovePopup = null;
						return;
					}
				}
				CalcActivity.IsPopUp = false;
				CalcActivity.UpPopup = null;
				CalcActivity.DownPopup = null;
				CalcActivity.MovePopup = null;
				// A release outside every pop-up dismisses them through the BlackRect tap handler.
				BlackRect.CallOnClick();
				return;
			};
			((MyActivity)this.Context).DownPopup += (object a, EventArgs b) =>
			  {
				  // On touch down only the topmost pop-up under the finger is marked pressed.
				  for (int i = this.ChildCount - 1; i > 0; i--)
				  {
					  if (this.GetChildAt(i) is LinearLayout)
					  {
						  break;
					  }

					  if (this.isViewContains(this.GetChildAt(i), CalcActivity.ClickX, CalcActivity.ClickY))
					  {
						  (this.GetChildAt(i) as SimpleCalcButton).SetPressedState();
						  return;
					  }
				  }
			  };
			((MyActivity)this.Context).MovePopup += (object a, EventArgs b) =>
			{
				// On move every pop-up is updated: pressed under the finger, not pressed
				// elsewhere.
				for (int i = this.ChildCount - 1; i > 0; i--)
				{
					if (this.GetChildAt(i) is LinearLayout)
					{
						break;
					}

					if (this.isViewContains(this.GetChildAt(i), CalcActivity.ClickX, CalcActivity.ClickY))
					{
						(this.GetChildAt(i) as SimpleCalcButton).SetPressedState();
					}
					else
					{
						(this.GetChildAt(i) as SimpleCalcButton).SetNotPressedState();
					}
				}
			};

			// Lets pop-ups that end above the keyboard draw outside it.
			this.disableClipOnParents(this, false);

			// These stay −1 unless the sender is found in the chosen list; the sender must be
			// there, since _KeyPartPos[key] is read below.
			int row = -1;
			int col = -1;
			int key = -1;

			List<CalcButton> _KeyPart;
			List<GridPos> _KeyPartPos;
			GridLayout _Grid = MainGrid;

			// The panel is picked by name prefix: "B2…" means the special panel, "MAT" matrix,
			// "LST" list, and anything else the main grid.
			if ((sender as CalcButton).Name.StartsWith("B2") && (sender as CalcButton).Name.Length > 2)
			{
				_KeyPart = this.SpecKeyPart;
				_KeyPartPos = this.SpecKeyPartPos;
				_Grid = this.SpecGrid;
			}
			else if ((sender as CalcButton).Name.StartsWith("MAT"))
			{
				_KeyPart = this.MatrKeyPart;
				_KeyPartPos = this.MatrKeyPartPos;
				_Grid = this.MatrGrid;
			}
			else if ((sender as CalcButton).Name.StartsWith("LST"))
			{
				_KeyPart = this.ListKeyPart;
				_KeyPartPos = this.ListKeyPartPos;
				_Grid = this.ListGrid;
			}
			else
			{
				_KeyPart = this.MainKeyPart;
				_KeyPartPos = this.MainKeyPartPos;
				_Grid = this.MainGrid;
			}

			for (int i = 0; i < _KeyPart.Count; i++)
			{
				if (sender == _KeyPart[i])
				{
					// Panel rows shift by 1 because the panels start at FuncGrid row 1: B2SI at
					// SpecGrid row 2, column 3 becomes row 3, column 3.
					if (_KeyPart != MainKeyPart)
					{
						row = _KeyPartPos[i].row + 1;
					}
					else
					{
						row = _KeyPartPos[i].row;
					}
					col = _KeyPartPos[i].col;
					key = i;
				}
			}

			// ButtonsPopUp fires before BlackRect appears.
			this.ButtonsPopUp?.Invoke(sender, null);
			this.BlackRect.Visibility = ViewStates.Visible;

			// W and H add the 1-pixel margin to the key size, so neighbouring pop-ups are spaced
			// like keys.
			double W = (sender as CalcButton).Width + 1; double H = (sender as CalcButton).Height + 1;
			double topMarginOffset = 0;

			// Entries are added in the order Pico, Letter, FuncUp, FuncDown and only for non-null
			// corners, so the count runs 0–4: B7 gives 4, B0 and BEXE 3, BDROB 2, MATMAT 1. The
			// index values in the layout switch below refer to this order.
			List<Buttoms> Buttons = new List<Buttoms>();

			if ((sender is CalcButton) && ((sender as CalcButton).EngText != null))
			{
				Buttons.Add(new Buttoms { Text = (sender as CalcButton).EngText, Type = InputType.Pico, _Text = (sender as CalcButton)._EngText });
			}

			if ((sender is CalcButton) && ((sender as CalcButton).LetterText != null))
			{
				Buttons.Add(new Buttoms { Text = (sender as CalcButton).LetterText, Type = InputType.Letter, _Text = (sender as CalcButton)._TextLetter });
			}

			if ((sender is CalcButton) && ((sender as CalcButton).TextFuncUp != null))
			{
				Buttons.Add(new Buttoms { Text = (sender as CalcButton).TextFuncUp, Type = InputType.FuncUp, _Text = (sender as CalcButton)._TextFuncUp });
			}

			if ((sender is CalcButton) && ((sender as CalcButton).TextFuncDown != null))
			{
				Buttons.Add(new Buttoms { Text = (sender as CalcButton).TextFuncDown, Type = InputType.FuncDown, _Text = (sender as CalcButton)._TextFuncDown });
			}

			var buttons = new List<SimpleCalcButton>();
			for (int i = 0; i < Buttons.Count; i++)
			{
				// Each pop-up takes the key's recorded colour and its corner type.
				SimpleCalcButton popUpButton = new SimpleCalcButton(Context, _KeyPartPos[key].color, Buttons[i].Type);
				popUpButton.SetMinimumWidth((int)W);
				popUpButton.SetMinimumHeight((int)H);
				popUpButton.Click += this.SimpleCalcButton_Click;
				popUpButton._Type = Buttons[i].Type;
				// FuncUp and FuncDown pop-ups always get the key's alternate text; Letter and Pico
				// ones get it only when the visible text is longer than one character, as with
				// "ans".
				switch (Buttons[i].Type)
				{
					case InputType.Letter:
						if (Buttons[i].Text.Length > 1)
							popUpButton._Text = Buttons[i]._Text;
						break;
					case InputType.FuncUp:
						popUpButton._Text = Buttons[i]._Text;
						break;
					case InputType.FuncDown:
						popUpButton._Text = Buttons[i]._Text;
						break;
					case InputType.Pico:
						if (Buttons[i].Text.Length > 1)
						popUpButton._Text = Buttons[i]._Text;
						break;
				}
				// This Text is what SimpleCalcButton_Click sends through Input.
				popUpButton.Text = Buttons[i].Text;

				// Every pop-up starts one row above the key: with row 3 and H = 120 the top margin
				// is 240, and the left margin is col·W.
				RelativeLayout.LayoutParams bparams = new RelativeLayout.LayoutParams(30, 40)
				{
					Width = (int)W,
					Height = (int)H,
					LeftMargin = (int)(col * W)
				};
				bparams.TopMargin = (int)((row - 1 + topMarginOffset) * H);

				ValueAnimator animator = null;
				bool top = false;
				// The count picks the arrangement. Two pop-ups slide half a key apart to sit side
				// by side over the key, or to columns col and col+1 at column 0 and col−1 and col
				// at the last column. Three keep the first in place and move the others one column
				// to each side, or two columns the same way at an edge. Four send the first up one
				// more row, keep the second, and spread the last two to the sides. A single pop-up
				// does not move.
				switch (Buttons.Count)
				{
					// With col = 1 and W = 108 the two pop-ups end at left margins 162 and 54.
					case 2:
						switch (i)
						{
							case 0:
								if (col == 0)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col + 1) * W));
								}
								else if (col == 3 && !this.IsNum)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)(col * W));
								}
								else if (col == _Grid.ColumnCount - 1)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)(col * W));
								}
								else
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col + 0.5) * W));
								}
								break;
							case 1:
								if (col == 0)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)(col * W));
								}
								else if (col == 3 && !this.IsNum)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 1) * W));
								}
								else if (col == _Grid.ColumnCount - 1)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 1) * W));
								}
								else
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 0.5) * W));
								}
								break;
						}
						break;
					case 3:
						switch (i)
						{
							case 1:
								if (col == 0)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col + 2) * W));
								}
								else if (col == 3 && !this.IsNum)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 1) * W));
								}
								else if (col == 4 && this.IsNum)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 1) * W));
								}
								else if (col == _Grid.ColumnCount - 1)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 1) * W));
								}
								else
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col + 1) * W));
								}
								break;
							case 2:
								if (col == 0)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col + 1) * W));
								}
								else if (col == 3 && !this.IsNum)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 2) * W));
								}
								else if (col == 4 && this.IsNum)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 2) * W));
								}
								else if (col == _Grid.ColumnCount - 1)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 2) * W));
								}
								else
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 1) * W));
								}
								break;
						}
						break;
					// For B7 at row 1, column 0 with W = 108 and H = 120, all four start at top 0,
					// left 0; Pico rises to top −120, Letter stays, FuncUp moves to left 216 and
					// FuncDown to 108.
					case 4:
						switch (i)
						{
							case 0:
								if (row == 0 && !this.IsNum)
								{
									animator = ValueAnimator.OfInt(bparams.TopMargin, (int)((row - 1) * H)); top = true;
								}
								else
								{
									animator = ValueAnimator.OfInt(bparams.TopMargin, (int)((row - 2) * H)); top = true;
								}
								break;
							case 2:
								if (col == 0)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col + 2) * W));
								}
								else if (col == 3 && !this.IsNum)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 1) * W));
								}
								else
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col + 1) * W));
								}
								break;
							case 3:
								if (col == 0)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col + 1) * W));
								}
								else if (col == 3 && !this.IsNum)
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 2) * W));
								}
								else
								{
									animator = ValueAnimator.OfInt(bparams.LeftMargin, (int)((col - 1) * W));
								}
								break;
						}
						break;
				}

				if (animator != null)
				{
					// Each pop-up has its own bparams, and the animator writes into that one:
					// TopMargin when top is set, LeftMargin otherwise.
					animator.Update += (object a, ValueAnimator.AnimatorUpdateEventArgs b) =>
					{
						int animatedMargin = (int)animator.AnimatedValue;
						if (top)
						{
							bparams.TopMargin = animatedMargin;
						}
						else
						{
							bparams.LeftMargin = animatedMargin;
						}
						popUpButton.LayoutParameters = bparams;
						popUpButton.RequestLayout();
						(this.Parent as View).Invalidate();
						(this.Parent as View).RequestLayout();
					};
					animator.SetDuration(250);
					animator.Start();
					this.RequestLayout();
				}

				// On API 21 and later each later pop-up gets a higher Z, so it draws above the
				// earlier ones.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
				{
					popUpButton.SetZ(1000 + i);
				}

				buttons.Add(popUpButton);
				// Added after BlackRect, which is where the removal loops expect pop-ups.
				this.AddView(buttons[i], bparams);
			}
		}

		/// <summary>
		/// Клик выбранной кнопки из списка поп-ап кнопок, заполняет окно ввода левой, правой, нижней или верхней функиями кнопки
		/// </summary>
		/// <param name="sender">Объект кнопки</param>
		private void SimpleCalcButton_Click(object sender, EventArgs e)
		{
			// A pick made while on the function side slides back to the number side first.
			if (this.CurrentKeyboardState != KeyboardMargin.Numbers)
			{
				this.SwitchKeyboard(KeyboardMargin.Numbers);
			}

			// Removes every pop-up down to BlackRect, as the BlackRect tap handler does.
			for (int i = this.ChildCount - 1; i > 0; i--)
			{
				if (this.GetChildAt(i) is LinearLayout)
				{
					break;
				}

				this.RemoveViewAt(i);
			}

			this.BlackRect.Visibility = ViewStates.Invisible;
			this.disableClipOnParents(this, true);


			// The pop-up's text goes through AddBrackets and its corner type becomes the
			// InputType; the pop-up itself is the sender.
			this.Input?.Invoke(sender, new MyEventArgs(AddBrackets((sender as SimpleCalcButton).Text, sender as CalcButton), (sender as SimpleCalcButton)._Type, sender));
		}

		/// <summary>
		/// Добавить круглые или квадратные скобки в конец строки, для функциональных кнопок
		/// </summary>
		/// <param name="str">Строка для добавления</param>
		/// <param name="_CalcButton">Объект кнопки</param>
		private string AddBrackets(string str, RelativeLayout _CalcButton)
		{
			// Names in funk2 get two argument slots and names in funk3 get three. Single-argument
			// functions from the matrix or list panel get a Mat() or List() placeholder. Example:
			// "det" from MATDET gives "det(Mat())". A corner with no text gives null.
			if (str == null)
				return null;
			// Matching is exact and case-sensitive, and funk2 is checked before funk3 and funk, so
			// a name in several lists takes the first match.
			if (Calculate.funk2.Any(str.Equals))
				return str + "(,)";
			else
				if (Calculate.funk3.Any(str.Equals))
				return str + "(,,)";
			else
				if (Calculate.funk.Any(str.Equals))
			{
				// The Mat() or List() argument depends on the key that was used; a null or any
				// other view gets a bare "()".
				if (_CalcButton is CalcButton)
				{
					if ((_CalcButton as CalcButton).Name.StartsWith("MAT"))
					{
						return str + "(Mat())";
					}
					else if ((_CalcButton as CalcButton).Name.StartsWith("LST"))
					{
						return str + "(List())";
					}
				}
				return str + "()";
			}
			else
				if (str == "Mat" || str == "List")
			{
				// "Mat" and "List" themselves get an empty call.
				return str + "()";
			}
			else
				return str;
		}

		/// <summary>
		/// Обработка клика центральной кнопки - типо обычный клик
		/// </summary>
		/// <param name="sender">Объект кнопки</param>
		private void CalcButton_Click(object sender, EventArgs e)
		{
			// Keys from the three panels return to the number side before inserting.
			if ((sender as CalcButton).Name.StartsWith("B2") || (sender as CalcButton).Name.StartsWith("MAT") || (sender as CalcButton).Name.StartsWith("LST"))
			{
				if (this.CurrentKeyboardState != KeyboardMargin.Numbers)
				{
					this.SwitchKeyboard(KeyboardMargin.Numbers);
				}
			}

			// The inserted text (_TextMain) takes priority, except in letter mode on a key whose
			// label was swapped to a letter. The visible label is used otherwise.
			string AddedStr = AddBrackets((this.IsMat && (sender as CalcButton).LetterText != null ? null : (sender as CalcButton)._TextMain) ?? (sender as CalcButton).MainText, sender as CalcButton);
			// A tap reports InputType.Click whichever text was chosen.
			this.Input?.Invoke(sender, new MyEventArgs(AddedStr, InputType.Click, sender));

			// Letter mode flips after BAC, after any tap while already in letter mode, and when
			// the inserted text opens a Mat() or List() call. Example: LU inserts "LU(Mat(),1)"
			// and turns letter mode on, so B7 shows "A"; the next tap on B7 inserts "A" and turns
			// letter mode off again.
			if ((sender as CalcButton).Name == "BAC" || this.IsMat || (sender as CalcButton).Name == "MATMAT" || (sender as CalcButton).Name == "LSTLST" || AddedStr.Contains("Mat()") || AddedStr.Contains("List()"))
			{
				if ((sender as CalcButton).Name == "MATMAT" || (sender as CalcButton).Name == "LSTLST")
				{
					// MATMAT and LSTLST pass true; every other key passes false.
					SwitchOverLetterKeyboard(true);
				}
				else
				{
					this.SwitchOverLetterKeyboard(false);
				}
			}
		}

		/// <summary>
		/// Обработка свайпа в право от кнопки, функции - через _TextFuncUp
		/// </summary>
		/// <param name="sender">Объект кнопки</param>
		private void DragRightUp(object sender, EventArgs e)
		{
			if (this.CurrentKeyboardState != KeyboardMargin.Numbers)
			{
				this.SwitchKeyboard(KeyboardMargin.Numbers);
			}
			// The alternate _TextFuncUp wins over the label; a key with neither gives null and no
			// event.
			string AddedStr = AddBrackets((sender as CalcButton)._TextFuncUp ?? (sender as CalcButton).TextFuncUp, sender as CalcButton);
			if (AddedStr == null)
				return;
			this.Input?.Invoke(sender, new MyEventArgs(AddedStr, InputType.FuncUp, sender));
		}

		/// <summary>
		/// Обработка свайпа в лево от кнопки, функции - через _TextFuncDown
		/// </summary>
		/// <param name="sender">Объект кнопки</param>
		private void DragRightDown(object sender, EventArgs e)
		{
			if (this.CurrentKeyboardState != KeyboardMargin.Numbers)
			{
				this.SwitchKeyboard(KeyboardMargin.Numbers);
			}
			// Same rule for the down corner, with _TextFuncDown preferred over TextFuncDown.
			string AddedStr = AddBrackets((sender as CalcButton)._TextFuncDown ?? (sender as CalcButton).TextFuncDown, sender as CalcButton);
			if (AddedStr == null)
				return;
			this.Input?.Invoke(sender, new MyEventArgs(AddedStr, InputType.FuncDown, sender));
		}

		/// <summary>
		/// Обработка свайпа в право от кнопки, буквы
		/// </summary>
		/// <param name="sender">Объект кнопки</param>
		private void DragLeftUp(object sender, EventArgs e)
		{
			if (this.CurrentKeyboardState != KeyboardMargin.Numbers)
			{
				this.SwitchKeyboard(KeyboardMargin.Numbers);
			}
			// In letter mode LetterText holds the key's former main label, so with no _TextLetter
			// this swipe inserts that label, for example "7" on B7.
			string AddedStr = AddBrackets((sender as CalcButton)._TextLetter ?? (sender as CalcButton).LetterText, sender as CalcButton);
			if (AddedStr == null)
				return;
			this.Input?.Invoke(sender, new MyEventArgs(AddedStr, InputType.Letter, sender));
		}

		/// <summary>
		/// Обработка свайпа в право от кнопки, функции - EngText
		/// </summary>
		/// <param name="sender">Объект кнопки</param>
		private void DragLeftDown(object sender, EventArgs e)
		{
			if (this.CurrentKeyboardState != KeyboardMargin.Numbers)
			{
				this.SwitchKeyboard(KeyboardMargin.Numbers);
			}
			// EngText has no alternate text and is sent as shown.
			string AddedStr = AddBrackets((sender as CalcButton).EngText, sender as CalcButton);
			if (AddedStr == null)
				return;
			this.Input?.Invoke(sender, new MyEventArgs(AddedStr, InputType.Pico, sender));
		}

		/// <summary>
		/// Смена буквенной клавиатуры на клавиатуру функций
		/// </summary>
		private void SwitchOverLetterKeyboard(bool list_matrice = false)
		{
			// With list_matrice true, returns without change when MainKeyPart[0], the BFUN key,
			// shows "A".
			if (list_matrice && this.MainKeyPart[0].MainText == "A")
			  return;
			// Swaps MainText and LetterText on every key in the four lists that has a letter,
			// except BEXE; running it twice restores the labels. On B7, "7"/"A" becomes "A"/"7".
			// FuncKeyPart is not touched.
			for (int i = 0; i < this.MainKeyPart.Count; i++)
			{
				if ((this.MainKeyPart[i].LetterText != null) && this.MainKeyPart[i].Name != "BEXE")
				{
					string tmp = this.MainKeyPart[i].LetterText;
					this.MainKeyPart[i].LetterText = this.MainKeyPart[i].MainText;
					this.MainKeyPart[i].MainText = tmp;
				}
			}
			for (int i = 0; i < this.MatrKeyPart.Count; i++)
			{
				if ((this.MatrKeyPart[i].LetterText != null) && this.MatrKeyPart[i].Name != "BEXE")
				{
					string tmp = this.MatrKeyPart[i].LetterText;
					this.MatrKeyPart[i].LetterText = this.MatrKeyPart[i].MainText;
					this.MatrKeyPart[i].MainText = tmp;
				}
			}
			for (int i = 0; i < this.ListKeyPart.Count; i++)
			{
				if ((this.ListKeyPart[i].LetterText != null) && this.ListKeyPart[i].Name != "BEXE")
				{
					string tmp = this.ListKeyPart[i].LetterText;
					this.ListKeyPart[i].LetterText = this.ListKeyPart[i].MainText;
					this.ListKeyPart[i].MainText = tmp;
				}
			}
			for (int i = 0; i < this.SpecKeyPart.Count; i++)
			{
				if ((this.SpecKeyPart[i].LetterText != null) && this.SpecKeyPart[i].Name != "BEXE")
				{
					string tmp = this.SpecKeyPart[i].LetterText;
					this.SpecKeyPart[i].LetterText = this.SpecKeyPart[i].MainText;
					this.SpecKeyPart[i].MainText = tmp;
				}
			}
			// IsMat records which way the labels currently face, and handlers call this method
			// again to swap them back.
			IsMat = !IsMat;
		}
	}
}

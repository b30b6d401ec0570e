using System;
using ElriRix.MyMath;

#if __ANDROID__
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
#endif

#if __ANDROID__

namespace WelbeRel
{
    public delegate void MyEventHandler(Object source, MyEventArgs e);
    public delegate void ContextMenuClick(object sender, string t);
    public delegate void TapHandler(object sender, float x, float y);
    /// <summary>
    /// Enum для типов ответов на сложения, вычитания, умножения.
    /// </summary>
    public enum HistType : int
    {
        WF, NORM, BIN, OCT, DEC, HEX, ERROR
    }
    /// <summary>
    /// Enum для типов положения страниц.
    /// </summary>
    public enum PositionType:int
    {
        Centered, Left, Right, LeftBottom, RightBottom, Bottom
    }
    /// <summary>
    /// Enum для типа клика при появлении страницы.
    /// </summary>
    public enum InputType:int
    {
        Click, DragUp, DragDwon, DragLeft, DragRight, Pico, Letter, FuncUp, FuncDown
    }
    /// <summary>
    /// Enum для скрытия или отображения сетки.
    /// </summary>
    public enum GridMode : int
    {
        Lines
    }
    public enum MyKeyboardType:int
    {
        Calculator, Matrix, Graph, Func, Hex, Bin,
        Dec, Oct
    }
    /// <summary>
    /// Enum для типов кнопок на прикладной клавиатуре.
    /// </summary>
    public enum ButtonColorType : int
    {
        Numbers, Navigation, EXE, MathOperation, MainSwitch,
        FunctionsSwitch, Complex, Functions, Delete, LT, LB, RT, RB
    }

    /// <summary>
    /// Enum для типов клавиатуры - обычная или модерн.
    /// </summary>
    public enum KeyboardType : int
    {
        Classic, Modern, Custom
    }
    /// <summary>
    /// Enum для копирования или отправки.
    /// </summary>
    public enum CopySMS : int
    {
        Copy, SMS
    }


    /// <summary>
    /// Enum для типов углов - УМФ.
    /// </summary>
    public enum AngleType : int
    {
        Rad, Grad, Deg
    }
    /// <summary>
    /// Enum для фильтра
    /// </summary>
    public enum FilterMode : int
    {
        FilterOff, FilterOn
    }
    /// <summary>
    /// Enum для смены темы - космос или светлая
    /// </summary>
    public enum ThemeMode : int
    {
        Light, Dark
    }
    /// <summary>
    /// Enum для смены клавиатуры cas - цифрованя или нормаьная
    /// </summary>
    public enum CASKeyBoardType : int
    {
        qwerty, num
    }
}

#endif

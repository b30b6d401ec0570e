/*
 * Supplies a result holder that pairs a flag with an optional error title and message, a base
 * activity that can take over touch handling for a popup, and a plain list screen whose rows come
 * from MatrixAdapter. When IsPopUp is set, MyActivity keeps its own armed flag: the first Up
 * passes through normally and arms it, and later Down, Move and Up events go to the three popup
 * handlers instead of the views. The Up that fires UpPopup also disarms it.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Android.Animation;
using Android.Runtime;
using Android.Graphics.Drawables.Shapes;
using Java.Lang;
using WelbeRel;

namespace ElriRix
{
  public class boolWithError
  {
    public boolWithError(bool result, string title, string message)
    {
      res = result;
      err_title = title;
      err_message = message;
    }

    /// <summary>
    /// With this constructor the title and message stay null, so code that shows them must check
    /// for null first.
    /// </summary>
    public boolWithError(bool result)
    {
      res = result;
      err_title = null;
      err_message = null;
    }

    public bool res;
    public string err_title;
    public string err_message;
  }

  public class MyActivity : Android.Support.V7.App.AppCompatActivity
  {
    public bool IsPopUp;
    /// <summary>
    /// Armed flag used only while IsPopUp is true. It flips on an Up that passes through and off on
    /// the Up that fires UpPopup.
    /// </summary>
    bool _IsPopUp;

    public EventHandler UpPopup;
    public EventHandler DownPopup;
    public EventHandler MovePopup;

    /// <summary>
    /// Both start at -100, outside screen coordinates, until a Down or Move arrives while armed.
    /// RawX and RawY are screen-relative, not view-relative.
    /// </summary>
    public float ClickX = -100, ClickY = -100;

    public override bool DispatchTouchEvent(MotionEvent ev)
    {
      if (!IsPopUp)
        return base.DispatchTouchEvent(ev);
      // While armed, every Down, Move and Up lands in a handler, not in a view. While unarmed,
      // only Up reaches the views.
      if (ev.Action == MotionEventActions.Up)
      {
        if (_IsPopUp)
        {
          _IsPopUp = false;
          UpPopup?.Invoke(this, null);
        }
        else
        {
          _IsPopUp = true;
          return base.DispatchTouchEvent(ev);
        }
      }
      else if (ev.Action == MotionEventActions.Down)
      {
        if (_IsPopUp)
        {
          ClickX = ev.RawX;
          ClickY = ev.RawY;
          DownPopup?.Invoke(this, null);
        }
      }
      else if (ev.Action == MotionEventActions.Move)
      {
        if (_IsPopUp)
        {
          ClickX = ev.RawX;
          ClickY = ev.RawY;
          MovePopup?.Invoke(this, null);
        }
      }
      // Returning false without calling base keeps these events from reaching child views while
      // popup handling is on.
      return false;
    }

    /// <summary>
    /// Hands a box's text to the phone's messaging app, as the About dialog hands its mail on.
    /// </summary>
    protected void SendSMS(string text)
    {
      Intent sms = new Intent(Intent.ActionSend);
      sms.SetType("text/plain");
      sms.PutExtra(Intent.ExtraText, text);
      try
      {
        // The chooser lets the user pick any app that accepts plain text. If none can take it, the
        // exception becomes a short toast.
        StartActivity(Intent.CreateChooser(sms, "Send SMS using..."));
      }
      catch (ActivityNotFoundException)
      {
        Toast.MakeText(this, "No messaging app installed.", ToastLength.Short).Show();
      }
    }
  }

  [Activity(Label = "MatrixList", Theme = "@style/MyTheme.All")]
  public class MatrixList : Android.Support.V7.App.AppCompatActivity
  {
    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      SetContentView(new ListView(this) { Adapter = new MatrixAdapter(this) });
    }
  }
}
